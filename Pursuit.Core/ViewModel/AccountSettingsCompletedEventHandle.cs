namespace Pursuit.Core.ViewModel
{
    public delegate void AccountSettingsCompletedEventHandle(UserAccountSetupType userAccountSetupType);
}

/*
 * Delegate taking the kind of account set-up that was completed.
 */
namespace Pursuit.Core.ViewModel
{
    public delegate void AccountSettingsCompletedEventHandler(UserAccountSetupType userAccountSetupType);
}

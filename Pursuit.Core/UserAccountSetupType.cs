/*
 * Account setup choices, numbered SignUpNewAccount (0) through PreviouslyConfiguredAccount (4).
 */
namespace Pursuit.Core
{
    public enum UserAccountSetupType
    {
        SignUpNewAccount,
        LogInExistingAccount,
        ProceedWithoutCloudAccount,
        SpecifyExistingDataFile,
        PreviouslyConfiguredAccount
    }
}

namespace Pursuit.Cloud
{
    /// <summary>
    /// THE EXPLICIT NUMBERS FIX EACH STATE'S INT VALUE, SO REORDERING OR INSERTING MEMBERS CANNOT
    /// SHIFT A VALUE ALREADY STORED AS AN INT.
    /// </summary>
    public enum AccountState : int
    {
        LoggedOut = 0,
        PasswordPrompt = 1,
        CreateAccount = 2,
        ConfirmAccount = 3,
        LoggedIn = 4,
    }

    /// <summary>
    /// ONE RESULT TYPE SERVES SIGN-UP, CONFIRMATION, PASSWORD RESET AND LOG-IN, SO CALLERS MUST
    /// TEST FOR THE SUCCESS MEMBER THAT FITS THEIR CALL. BECAUSE SIGNUPSUCCESSFUL IS 0, AN UNSET
    /// AUTHRESULT READS AS A SUCCESSFUL SIGN-UP.
    /// </summary>
    public enum AuthResult : int
    {
        SignUpSuccessful = 0, // USER SIGNS UP TO ACCOUNT (REGISTER)
        SignUpErrorUsernameExists = 1, // SOME OTHER USER IS USING THE SPECIFIED EMAIL ADDRESS
        SignUpErrorPasswordUnacceptable = 2, // THE SPECIFIED PASSWORD IS TOO WEAK
        ConfirmationCodeResendSuccess = 3, // USER RESENT THE CONFIRMATION CODE TO EMAIL
        ConfirmationCodeResendFailure = 4, // TRANSACTION FAILED TO RESEND THE CONFIRMATION CODE
        ConfirmationSuccessful = 5, // USER CONFIRMED THE CONFIRMATION CODE
        UserNotFound = 6, // CONFIRMATION USER NOT FOUND
        ConfirmationErrorCodeDoesntMatch = 7, // THE CONFIRMATION CODE GIVEN DOES NOT MATCH WHAT IS ON RECORD
        ConfirmationErrorCodeExpired = 8, // THE CONFIRMATION CODE GIVEN HAS EXPIRED
        ConfirmationErrorNotUnconfirmed = 9, // THE ACCOUNT IS NOT IN "UNCONFIRMED" STATE
        LogInErrorEmailAddressNotSet = 10, // THE LOGIN EMAIL ADDRESS WAS NOT SET
        LogInErrorPasswordNotSet = 11, // THE LOGIN PASSWORD WAS NOT SET
        PasswordResetRequestSuccessful = 12, // USER RECEIVED A PASSWORD RESET CODE IN HIS EMAIL
        AuthenticationSuccessful = 13, // USER SUCCESSFULLY VALIDATED
        AuthenticationErrorUserNotFound = 14, // USER RECORD NOT FOUND IN CLOUD
        AuthenticationErrorIncorrectUsernameOrPassword = 15, // USER APPROVED BUT PASSWORD IS WRONG
        AuthenticationErrorInvalidParameter = 16, // REQUEST IS INVALIDLY CONSTRUCTED
        AuthenticationErrorNotAuthorized = 17, // ACCOUNT NOT APPROVED
        AuthenticationErrorNullResponseReceived = 18, // A NULL RESPONSE RECEIVED FROM AUTHENTICATION INTERACTION
    }
}

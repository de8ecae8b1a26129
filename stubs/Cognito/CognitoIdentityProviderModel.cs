// Stand-in for the AWS Cognito packages (AWSSDK.CognitoIdentityProvider): the request, model and exception
// types of the user pool that Pursuit.Cloud uses.
using System.Collections.Generic;

using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AttributeType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Fewer fields than the SDK's request, which also has a secret hash, validation data and
    /// client metadata.
    /// </summary>
    public class SignUpRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
    }

    public class ResendConfirmationCodeRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
    }

    public class ConfirmSignUpRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string ConfirmationCode { get; set; }
    }

    public class ForgotPasswordRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
    }

    public class ConfirmForgotPasswordRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string ConfirmationCode { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Only the ID token; the SDK's result also carries the access and refresh tokens, the expiry
    /// and the token type.
    /// </summary>
    public class AuthenticationResultType
    {
        public string IdToken { get; set; }
    }

    public class UsernameExistsException : AmazonServiceException
    {
        public UsernameExistsException(string message) : base(message) { }
    }

    public class InvalidParameterException : AmazonServiceException
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    public class InvalidPasswordException : AmazonServiceException
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    public class CodeMismatchException : AmazonServiceException
    {
        public CodeMismatchException(string message) : base(message) { }
    }

    public class ExpiredCodeException : AmazonServiceException
    {
        public ExpiredCodeException(string message) : base(message) { }
    }

    public class UserNotFoundException : AmazonServiceException
    {
        public UserNotFoundException(string message) : base(message) { }
    }

    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message) : base(message) { }
    }
}

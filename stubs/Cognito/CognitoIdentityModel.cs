// Stand-in for the AWS Cognito packages (AWSSDK.CognitoIdentity): the identity pool's request, response and
// exception types that Pursuit.Cloud uses.
using System.Collections.Generic;

using Amazon.Runtime;

namespace Amazon.CognitoIdentity.Model
{
    public class GetIdRequest
    {
        public string IdentityPoolId { get; set; }
        public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
    }

    public class GetIdResponse
    {
        public string IdentityId { get; set; }
    }

    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message) : base(message) { }
    }
}

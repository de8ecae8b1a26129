// Stand-in for the AWS Cognito packages (Amazon.Extensions.CognitoAuthentication): the user pool user who
// logs in with a password (checked against the machine-wide file kept by CognitoStandInStore).
using System.Threading.Tasks;

using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;

namespace Amazon.Extensions.CognitoAuthentication
{
    /// <summary>
    /// The client id and provider given here are not kept; the library's pool keeps them for the
    /// calls it makes to the service.
    /// </summary>
    public class CognitoUserPool
    {
        internal string PoolID { get; }

        public CognitoUserPool(string poolID, string clientID, AmazonCognitoIdentityProviderClient provider)
        {
            PoolID = poolID;
        }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class AuthFlowResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class CognitoUser
    {
        private readonly string userID;
        private readonly CognitoUserPool pool;
        private string idToken;

        public CognitoUser(string userID, string clientID, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider)
        {
            this.userID = userID;
            this.pool = pool;
        }

        public Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest request)
        {
            return Task.Run(() =>
            {
                idToken = CognitoStandInStore.LogIn(userID, request.Password);
                return new AuthFlowResponse { AuthenticationResult = new AuthenticationResultType { IdToken = idToken } };
            });
        }

        /// <summary>
        /// The identity pool id is ignored here, unlike the library, which builds the credentials
        /// for that pool; idToken stays null until StartWithSrpAuthAsync succeeds.
        /// </summary>
        public CognitoAWSCredentials GetCognitoAWSCredentials(string identityPoolID, RegionEndpoint identityPoolRegion)
        {
            var credentials = new CognitoAWSCredentials(identityPoolRegion);
            credentials.Logins["cognito-idp." + identityPoolRegion.SystemName + ".amazonaws.com/" + pool.PoolID] = idToken;
            return credentials;
        }
    }
}

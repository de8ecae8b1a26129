// Stand-in for the AWS Cognito packages (AWSSDK.CognitoIdentity): the identity pool client and the
// CognitoAWSCredentials handed to the DynamoDB client. Identity ids and login tokens live in the machine-wide
// file kept by CognitoStandInStore.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Amazon.Runtime;
using Amazon.CognitoIdentity.Model;

namespace Amazon.CognitoIdentity
{
    public class AmazonCognitoIdentityClient : System.IDisposable
    {
        private readonly RegionEndpoint region;

        /// <summary>
        /// credentials is ignored; the real client signs its requests with it.
        /// </summary>
        public AmazonCognitoIdentityClient(AWSCredentials credentials, RegionEndpoint region)
        {
            this.region = region;
        }

        public Task<GetIdResponse> GetIdAsync(GetIdRequest request)
        {
            return Task.Run(() =>
            {
                string identityId = null;
                foreach (var login in request.Logins)
                    identityId = CognitoStandInStore.GetIdentityId(login.Value, region);
                if (identityId == null)
                    throw new NotAuthorizedException("Unauthenticated access is not supported for this identity pool.");
                return new GetIdResponse { IdentityId = identityId };
            });
        }

        // The stand-in holds no connection: nothing to release.
        public void Dispose()
        {
        }
    }

    public class CognitoAWSCredentials : AWSCredentials
    {
        // the id tokens this identity logs in with (set by CognitoUser.GetCognitoAWSCredentials)
        internal readonly Dictionary<string, string> Logins = new Dictionary<string, string>();
        private readonly RegionEndpoint region;
        private ImmutableCredentials credentials;

        internal CognitoAWSCredentials(RegionEndpoint region)
        {
            this.region = region;
        }

        public void Clear()
        {
            credentials = null;
        }

        public override ImmutableCredentials GetCredentials()
        {
            // every call checks the login token, as the identity pool would: an expired token ends the session
            foreach (var login in Logins)
                CognitoStandInStore.GetIdentityId(login.Value, region);
            if (Logins.Count == 0)
                throw new NotAuthorizedException("Unauthenticated access is not supported for this identity pool.");
            if (credentials == null)
                credentials = new ImmutableCredentials("STANDINACCESSKEY", "stand-in-secret-key", null);
            return credentials;
        }

        public override Task<ImmutableCredentials> GetCredentialsAsync()
        {
            return Task.Run(() => GetCredentials());
        }
    }
}

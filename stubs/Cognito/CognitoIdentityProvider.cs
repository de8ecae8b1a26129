// Stand-in for the AWS Cognito packages (AWSSDK.CognitoIdentityProvider): the user pool client. Users live in
// the machine-wide file kept by CognitoStandInStore; codes are printed on the console.
using System.Threading.Tasks;

using Amazon.Runtime;
using Amazon.CognitoIdentityProvider.Model;

namespace Amazon.CognitoIdentityProvider
{
    public class AmazonCognitoIdentityProviderConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
    }

    public class AmazonCognitoIdentityProviderClient
    {
        public AmazonCognitoIdentityProviderConfig Config { get; }

        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
            Config = new AmazonCognitoIdentityProviderConfig { RegionEndpoint = region };
        }

        /// <summary>
        /// These calls return a plain Task and take no cancellation token, unlike the SDK, whose
        /// calls return a response object such as SignUpResponse.
        /// </summary>
        public Task SignUpAsync(SignUpRequest request)
        {
            return Task.Run(() => CognitoStandInStore.SignUp(request.Username, request.Password, request.UserAttributes));
        }

        public Task ResendConfirmationCodeAsync(ResendConfirmationCodeRequest request)
        {
            return Task.Run(() => CognitoStandInStore.ResendConfirmationCode(request.Username));
        }

        public Task ConfirmSignUpAsync(ConfirmSignUpRequest request)
        {
            return Task.Run(() => CognitoStandInStore.ConfirmSignUp(request.Username, request.ConfirmationCode));
        }

        public Task ForgotPasswordAsync(ForgotPasswordRequest request)
        {
            return Task.Run(() => CognitoStandInStore.ForgotPassword(request.Username));
        }

        public Task ConfirmForgotPasswordAsync(ConfirmForgotPasswordRequest request)
        {
            return Task.Run(() => CognitoStandInStore.ConfirmForgotPassword(request.Username, request.ConfirmationCode, request.Password));
        }
    }
}

// Stands in for the AWS SDK's Cognito credentials: no call to AWS; the identity comes from
// RefreshIdentityAsync and the credentials are made from it (identity id as access key, its
// token as secret key, no session token).
using System.Threading.Tasks;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials
    {
        private IdentityState _identityState;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public class IdentityState
        {
            public IdentityState(string identityId, string providerName, string token, bool fromCache)
            {
                IdentityId = identityId;
                ProviderName = providerName;
                Token = token;
                FromCache = fromCache;
            }

            public string IdentityId { get; }

            public string ProviderName { get; }

            public string Token { get; }

            public bool FromCache { get; }
        }

        public virtual Task<IdentityState> RefreshIdentityAsync()
        {
            return Task.FromResult<IdentityState>(null);
        }

        public async Task<string> GetIdentityIdAsync()
        {
            if (_identityState == null)
            {
                _identityState = await RefreshIdentityAsync();
            }
            return _identityState.IdentityId;
        }

        public async Task<ImmutableCredentials> GetCredentialsAsync()
        {
            await GetIdentityIdAsync();
            return new ImmutableCredentials(_identityState.IdentityId, _identityState.Token, null);
        }
    }
}

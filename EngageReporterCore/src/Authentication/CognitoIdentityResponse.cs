/*
 * Holds the JSON body returned by the Cognito lookup endpoint. CognitoCustomCredentials reads
 * IdentityId, Provider and Token from it, while Status is deserialized but not read there.
 */
using Engage.Core.Authentication;
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Authentication
{
    public class CognitoIdentityResponse
    {
        [JsonProperty("status")]
        public LoginStatus Status { get; set; }

        [JsonProperty("identityId")]
        public string IdentityId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("provider")]
        public string Provider { get; set; }
    }
}

/*
 * Provides AWS Cognito credentials whose identity comes from an HTTP lookup endpoint. The base
 * class is built from the organisation's Cognito pool id in the EU West 1 region. When the SDK
 * asks RefreshIdentityAsync for an identity, it calls the lookup URL with the stored API key and
 * wraps the returned identity id, provider and token in an IdentityState.
 */
using System;
using System.Threading.Tasks;
using Amazon;
using Amazon.CognitoIdentity;
using Engage.Reporter.Core.Services;
using Flurl.Http;
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Authentication
{
    public class CognitoCustomCredentials : CognitoAWSCredentials
    {
        private static readonly RegionEndpoint CognitoRegion = RegionEndpoint.EUWest1;

        private readonly CurrentReporterUser _user;

        private readonly ISettingsService _settingsService;

        /// <summary>
        /// The base call reads user.Organisation.Cognito.PoolId, so the user must already carry an
        /// organisation with a Cognito object. If it does not, a NullReferenceException is thrown
        /// during construction.
        /// </summary>
        public CognitoCustomCredentials(CurrentReporterUser user, ISettingsService settingsService) : base(user.Organisation.Cognito.PoolId, CognitoRegion)
        {
            _user = user;
            _settingsService = settingsService;
        }

        public override async Task<IdentityState> RefreshIdentityAsync()
        {
            try
            {
                // The URL is CognitoBaseUrl, then "/Lookup/", the organisation id, "/" and the
                // email, which is appended unescaped.
                var url = _settingsService.CognitoBaseUrl + "/Lookup/" + _user.Organisation.Id + "/" + _user.Email;

                Console.WriteLine("Calling Cognito: " + url);
                // Waits for the HTTP task to finish before returning. A request or JSON failure
                // surfaces as an exception and is rethrown by the catch below.
                var response = url.WithHeader("x-api-key", _settingsService.AuthApiKey).GetAsync().ReceiveJson<CognitoIdentityResponse>().Result;
                Console.WriteLine("Calling Cognito finished");
                return new IdentityState(response.IdentityId, response.Provider, response.Token, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

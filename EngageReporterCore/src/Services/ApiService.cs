/*
 * Fetches and updates reporter data from the backend through requests signed with AWS credentials.
 * The constructor obtains Cognito credentials and an identity id for non-demo users.
 * GetAuthorViewAsync, GetArticleTopListAsync and GetPushSettings build a URL under BackendBaseUrl
 * and call SignAndMakeRequest, while UpdatePushSettings sends a PUT through SignAndPutRequest.
 * Both helpers check connectivity, sign the request, send it and unwrap the backend's Response
 * envelope, returning default(T), which is null for these reference types, when the HTTP status or
 * the envelope's status is not 200.
 */
using Adeprimo.Tulo.Engage.Tracker.Sdk.Xamarin.Transport;
using System;
using System.Threading.Tasks;
using Engage.Core.Api;
using Engage.Core.Api.Exceptions;
using Engage.Reporter.Core.Helper;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Text;
using System.Net;

namespace Engage.Reporter.Core.Services
{
    /// <summary>
    /// Handles fetching data from the backend
    /// </summary>
    public class ApiService : IApiService
    {
        private readonly ISettingsService _settingsService;
        private readonly CognitoCustomCredentials _cognitoCustomCredentials;
        private readonly string _identity;
        /// <summary>
        /// For a demo user no credentials or identity are created, so both fields stay null. The
        /// identity id is read through Result, so the constructor waits until it is known.
        /// </summary>
        public ApiService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            
            var currentUser = _settingsService.CurrentUser;
            if (!currentUser.IsDemoUser)
            {
                _cognitoCustomCredentials = new CognitoCustomCredentials(currentUser, _settingsService);
                _identity = _cognitoCustomCredentials.GetIdentityIdAsync().Result;
            }
        }

        /// <summary>
        /// With organisation "o1", reporter "r1" and the default view, this requests BackendBaseUrl
        /// + "/Api/o1/r1/daily".
        /// </summary>
        public async Task<AuthorViewResponse> GetAuthorViewAsync(string organisationId, string reporterId, string viewType = "daily")
        {
            var requestUrl = _settingsService.BackendBaseUrl + "/Api/" + organisationId + "/" + reporterId + "/" + viewType;
            try
            {
                return await SignAndMakeRequest<AuthorViewResponse>(requestUrl);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// The top list uses the fixed "toplist" segment in the place where the view type would go.
        /// </summary>
        public async Task<ArticleTopListResponse> GetArticleTopListAsync(string organisationId, string reporterId)
        {

            String requestUrl = _settingsService.BackendBaseUrl + "/Api/" + organisationId + "/" + reporterId + "/toplist";
            try
            {
                return await SignAndMakeRequest<ArticleTopListResponse>(requestUrl);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// The player id forms the last URL segment, as in "/Api/Push/o1/r1/p1".
        /// </summary>
        public async Task<PushSettingsResponse> GetPushSettings(string organisationId, string reporterId, string playerId)
        {
            try
            {
                var requestUrl = _settingsService.BackendBaseUrl + "/Api/Push/" + organisationId + "/" + reporterId + "/" + playerId;
                return await SignAndMakeRequest<PushSettingsResponse>(requestUrl);
            } catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<PushSettingsResponse> UpdatePushSettings(PushSettings pushSettings)
        {
            try
            {
                // The PUT goes to a URL with no ids; everything sent is in the JSON body.
                var requestUrl = _settingsService.BackendBaseUrl + "/Api/Push/";
                return await SignAndPutRequest<PushSettingsResponse>(requestUrl, pushSettings);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Throws MissingNetworkException unless the device reports internet access, so callers see
        /// a missing network as an exception rather than a null. With useResponseObject true, the
        /// body is read as a Response envelope and converted to T only when the envelope's own
        /// StatusCode is 200; with false, the body is parsed straight as T.
        /// </summary>
        async Task<T> SignAndMakeRequest<T>(string requestUrl, bool useResponseObject = true)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new MissingNetworkException("No network");
            }
            
                
                var credentials = _cognitoCustomCredentials.GetCredentialsAsync().Result;
                var signer = new AWS4RequestSigner(credentials.AccessKey, credentials.SecretKey, credentials.Token);
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(requestUrl),
                };

                
                // Signs for the AWS "execute-api" service in the eu-west-1 region; the signed
                // message replaces the unsigned one, and that new reference is the one sent.
                request = signer.Sign(request, "execute-api", "eu-west-1").Result;
                
                
                var client = new HttpClient();
                var response = await client.SendAsync(request);

                var responseContent = await response.Content.ReadAsStringAsync();

                // A 200 response whose envelope reports another status falls through to return
                // default(T) without logging; only non-200 HTTP responses are written to the
                // console.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (useResponseObject)
                    {
                        var r = JsonConvert.DeserializeObject<Response>(responseContent);
                        if (r.StatusCode == 200)
                        {
                            return r.Convert<T>();
                        }
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                }
                else
                {
                    Console.WriteLine($"!! ERROR: {response}\n{responseContent}");
                }

                return default(T);
        }

        /// <summary>
        /// Works like SignAndMakeRequest, but it sends the content serialized as UTF-8 JSON in a
        /// PUT body, and it does not log failed responses.
        /// </summary>
        async Task<T> SignAndPutRequest<T>(string requestUrl, object content, bool useResponseObject = true)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new MissingNetworkException("No network");
            }


                var credentials = _cognitoCustomCredentials
                    .GetCredentialsAsync().Result;
                var signer = new AWS4RequestSigner(credentials.AccessKey, credentials.SecretKey, credentials.Token);
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Put,
                    Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8,
                        "application/json"),
                    RequestUri = new Uri(requestUrl),
                };

                request = signer.Sign(request, "execute-api", "eu-west-1").Result;
                var client = new HttpClient();
                var response = await client.SendAsync(request);

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (useResponseObject)
                    {
                        var r = JsonConvert.DeserializeObject<Response>(responseContent);
                        if (r.StatusCode == 200)
                        {
                            return r.Convert<T>();
                        }

                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<T>(responseContent);
                    }
                }

                return default(T);
        }

        
    }
}

/*
 * Contract for the backend calls: the author view and the article top list for a reporter in an
 * organisation, and reading and updating push settings for a player id. viewType defaults to
 * "daily". UpdatePushSettings accepts any PushSettings, including a PushSettingsRemove.
 */
using System.Threading.Tasks;
using Engage.Core.Api;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;
using Flurl.Http;

namespace Engage.Reporter.Core.Services
{
    public interface IApiService
    {
        Task<AuthorViewResponse> GetAuthorViewAsync(string organisationId, string reporterId, string viewType = "daily");

        Task<ArticleTopListResponse> GetArticleTopListAsync(string organisationId, string reporterId);

        Task<PushSettingsResponse> GetPushSettings(string organisationId, string reporterId, string playerId);

        Task<PushSettingsResponse> UpdatePushSettings(PushSettings pushSettings);
    }
}

/*
 * Caching counterpart of the author view and top list calls, with the same "daily" default. The
 * bypassCache flag defaults to false.
 */
using System.Threading.Tasks;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;

namespace Engage.Reporter.Core.Services
{
    public interface ICacheService
    {
        Task<AuthorViewResponse> GetAuthorViewAsync(string organisationId, string reporterId, string viewType = "daily", bool bypassCache = false);

        Task<ArticleTopListResponse> GetArticleTopListAsync(string organisationId, string reporterId, bool bypassCache = false);
    }
}

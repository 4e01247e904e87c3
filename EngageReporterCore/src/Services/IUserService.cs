/*
 * Declares user operations: a demo-organisation check, an asynchronous organisation lookup by
 * email, a login that returns the current reporter user, and logout.
 */
using Engage.Core.Authentication;
using Engage.Reporter.Core.Authentication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Engage.Reporter.Core.Services
{
    public interface IUserService
    {
        bool IsDemoOrganisation(string organisationId);
        Task<List<string>> LookupOrganisation(string email);
        Task<CurrentReporterUser> Login(LoginRequest request);
        void Logout();
    }
}

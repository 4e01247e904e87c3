/*
 * Extends the push settings body with the organisation id and email that identify the reporter.
 * NotificationTime members carry explicit integer values (8, 12, 15, 18). PushSettingsRemove
 * builds a request flagged to remove the given player id.
 */
using Engage.Reporter.Core.Models.Api;

namespace Engage.Reporter.Core.Models
{
    public class PushSettings : PushSettingsResponse
    {
        public enum NotificationTime
        {
            Morning = 8,
            Noon = 12,
            Afternoon = 15,
            Evening = 18
        }

        public string OrganisationId { get; set; }

        public string Email { get; set; }
    }

    public class PushSettingsRemove : PushSettings
    {
        public PushSettingsRemove(string organisationId, string email, string playerId)
        {
            // RemovePlayerId has a private setter, so this constructor is the only place that sets
            // it.
            RemovePlayerId = true;
            OrganisationId = organisationId;
            Email = email;
            PlayerId = playerId;
        }

        public bool RemovePlayerId { get; private set; }
    }
}

/*
 * Push notification settings as exchanged with the API. NotifyMeAt is initialised to Noon, so a
 * JSON body that omits the field leaves it at Noon. Its enum type is declared inside PushSettings.
 */
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Models.Api
{
    public class PushSettingsResponse
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("playerId")]
        public string PlayerId { get; set; }

        [JsonProperty("notifyMeAt")]
        public PushSettings.NotificationTime NotifyMeAt { get; set; } = PushSettings.NotificationTime.Noon;
    }
}

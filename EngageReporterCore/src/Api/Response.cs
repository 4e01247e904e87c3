using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engage.Core.Api
{
    /// <summary>
    /// The backend's reply envelope, in JSON {"statusCode": 200, "body": {...}}; the body is a JSON value, not a string.
    /// </summary>
    public class Response
    {
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("body")]
        public JToken Body { get; set; }

        public T Convert<T>()
        {
            return Body.ToObject<T>();
        }
    }
}

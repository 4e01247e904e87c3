using Newtonsoft.Json;

namespace Engage.Core.Models
{
    /// <summary>
    /// Options for the chart template's populate(), beside the chart data.
    /// </summary>
    public class ChartOptions
    {
        [JsonProperty("customOptions")]
        public Custom CustomOptions { get; set; }

        public class Custom
        {
            [JsonProperty("hidexAxesLabelsCallback")]
            public bool HidexAxesLabelsCallback { get; set; }
        }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Engage.Core.Models
{
    /// <summary>
    /// Labels and data sets of a line chart, as the chart template's populate() reads them.
    /// </summary>
    public class LineChartData
    {
        [JsonProperty("labels")]
        public List<string> Labels { get; set; }

        [JsonProperty("datasets")]
        public List<DataSet> Datasets { get; set; } = new List<DataSet>();

        public class DataSet
        {
            [JsonProperty("radius")]
            public int Radius { get; set; }

            [JsonProperty("cubicInterpolationMode")]
            public string CubicInterpolationMode { get; set; }

            [JsonIgnore]
            public List<float> Data { get; set; }

            /// <summary>
            /// NaN points go out as null, which the chart draws as a gap.
            /// </summary>
            [JsonProperty("data")]
            private IEnumerable<float?> JsonData => Data?.Select(x => float.IsNaN(x) ? (float?) null : x);
        }

        /// <summary>
        /// Single quotes come out as \u0027, so the JSON can sit inside a single-quoted script string.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
    }
}

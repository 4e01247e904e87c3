/*
 * Deserialization model for the article top list: three article lists, for today, yesterday and
 * the last seven days. Each article carries an id, a title and a set of KPIs, all mapped from
 * camelCase JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Models.Api
{
    public class ArticleTopListResponse
    {
        [JsonProperty("today")]
        public List<Article> Today { get; set; }

        [JsonProperty("yesterday")]
        public List<Article> Yesterday { get; set; }

        [JsonProperty("lastSevenDays")]
        public List<Article> LastSevenDays { get; set; }
    }

    public class Article
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("kpis")]
        public ArticleKpis Kpis { get; set; }
    }

    public class ArticleKpis
    {
        [JsonProperty("engagement")]
        public Engagement Engagement { get; set; }

        [JsonProperty("purchases")]
        public int Purchases { get; set; }

        [JsonProperty("views")]
        public int Views { get; set; }

        [JsonProperty("userViews")]
        public int UserViews { get; set; }

        /// <summary>
        /// Reads is a float while the other counters are ints, so only this KPI accepts a
        /// fractional JSON number.
        /// </summary>
        [JsonProperty("reads")]
        public float Reads { get; set; }

        [JsonProperty("timeSpent")]
        public int TimeSpent { get; set; }

        [JsonProperty("interactions")]
        public int Interactions { get; set; }
    }
}

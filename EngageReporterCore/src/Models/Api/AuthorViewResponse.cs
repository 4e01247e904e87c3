/*
 * Json.NET maps an engagement report onto these classes. AuthorViewResponse holds one reporter's
 * totals for a dated period. Its Engagement block holds a current score and a list of per-period
 * scores. JsonProperty attributes bind each camelCase JSON key to its property, and any numeric
 * key missing from the JSON leaves its property at zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Engage.Reporter.Core.Models.Api
{
    /// <summary>
    /// Engagement figures for one reporter over a view period.
    /// </summary>
    public class AuthorViewResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Stays null when the JSON has no "engagement" key, so check it before reading Current or
        /// Periods.
        /// </summary>
        [JsonProperty("engagement")]
        public Engagement Engagement { get; set; }

        /// <summary>
        /// Dates missing from the JSON stay DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("viewDate")]
        public DateTime ViewDate { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("purchases")]
        public int Purchases { get; set; }

        /// <summary>
        /// The view, read and time totals are floats, so fractional JSON numbers keep their
        /// decimals.
        /// </summary>
        [JsonProperty("pageViewsLoggedIn")]
        public float PageViewsLoggedIn { get; set; }

        [JsonProperty("pageViewsAnonymous")]
        public float PageViewsAnonymous { get; set; }

        [JsonProperty("readsLoggedIn")]
        public float ReadsLoggedIn { get; set; }

        [JsonProperty("readsAnonymous")]
        public float ReadsAnonymous { get; set; }

        [JsonProperty("totalTimeSpent")]
        public float TotalTimeSpent { get; set; }

        /// <summary>
        /// Read from "articleInteractions", unlike ArticleKpis.Interactions which reads
        /// "interactions".
        /// </summary>
        [JsonProperty("articleInteractions")]
        public int Interactions { get; set; }
    }

    public class Engagement
    {
        [JsonProperty("current")]
        public int Current { get; set; }

        /// <summary>
        /// Stays null, not empty, when "periods" is absent, so check it before iterating.
        /// </summary>
        [JsonProperty("periods")]
        public List<EngagementPeriod> Periods { get; set; }

    }

    public class EngagementPeriod
    {
        [JsonProperty("period")]
        public DateTime Period { get; set; }

        /// <summary>
        /// Score comes from the JSON key "value".
        /// </summary>
        [JsonProperty("value")]
        public int Score { get; set; }
    }
}

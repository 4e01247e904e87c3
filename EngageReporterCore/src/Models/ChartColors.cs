namespace Engage.Core.Models
{
    /// <summary>
    /// CSS colours put into the chart template's placeholders.
    /// </summary>
    public static class ChartColors
    {
        public const string Black = "#000000";
        public const string White = "#FFFFFF";
        public const string ReporterBlue = "#5BB6F6";
    }
}

/*
 * Checks that PercentageToColorConverter picks red, yellow, LightSeaGreen or a neutral colour for
 * a percentage string, depending on its ScaleType.
 */
using System.Globalization;
using ConsolePlatform;
using Reporter;
using Subscriber.ValueConverters;
using Xamarin.Forms;
using Xunit;

namespace EngageReporter.Tests.App
{
    public class PercentageToColorConverterTests
    {
        /// <summary>
        /// Expected colours, compared by value with the converter's result.
        /// </summary>
        private static readonly Color Red = Color.FromHex("#E9413C");
        private static readonly Color Yellow = Color.FromHex("#E4AC55");
        private static readonly Color Neutral = Color.FromHex("#5BB6F6");

        /// <summary>
        /// The PercentageOfTotal cases expect red at 0.15, yellow at 0.149 and 0.08, green at 0.025
        /// and neutral at 0.02 and 0; the PercentageZeroToHundred cases need higher values, with
        /// 0.65 red, 0.5 yellow, 0.2 green and 0.15 neutral.
        /// </summary>
        [Theory]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.15, "red")]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.149, "yellow")]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.08, "yellow")]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.025, "green")]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.02, "neutral")]
        [InlineData(KpiScaleType.PercentageOfTotal, 0.0, "neutral")]
        [InlineData(KpiScaleType.PercentageZeroToHundred, 0.65, "red")]
        [InlineData(KpiScaleType.PercentageZeroToHundred, 0.5, "yellow")]
        [InlineData(KpiScaleType.PercentageZeroToHundred, 0.2, "green")]
        [InlineData(KpiScaleType.PercentageZeroToHundred, 0.15, "neutral")]
        public void ThresholdsColourEachScale(KpiScaleType scale, double value, string colour)
        {
            ConsoleScreen.Init();
            var converter = new PercentageToColorConverter { ScaleType = scale };
            var expected = colour == "red" ? Red : colour == "yellow" ? Yellow : colour == "green" ? Color.LightSeaGreen : Neutral;

            // The value is formatted with the same culture that is handed to Convert, so the
            // decimal separator matches when the converter parses it.
            Assert.Equal(expected, converter.Convert(value.ToString(CultureInfo.CurrentCulture), typeof(Color), null, CultureInfo.CurrentCulture));
        }
    }
}

/*
 * Picks a display color for a bound numeric value in Xamarin.Forms bindings, using one of two
 * descending threshold tables chosen by the ScaleType bindable property. Null, empty or zero input
 * gets the neutral color. Otherwise the value is parsed and matched against the first threshold it
 * reaches. Converting back is not supported.
 */
using Reporter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Subscriber.ValueConverters
{
    public class PercentageToColorConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty ScaleTypeProperty =
            BindableProperty.Create("ScaleType", typeof(KpiScaleType), typeof(PercentageToColorConverter), null, BindingMode.TwoWay);

        private static readonly Color RedColor = Color.FromHex("#E9413C");
        private static readonly Color YellowColor = Color.FromHex("#E4AC55");
        private static readonly Color NeutralColor = Color.FromHex("#5BB6F6");

        public KpiScaleType ScaleType
        {
            get => (KpiScaleType)GetValue(ScaleTypeProperty);
            set => SetValue(ScaleTypeProperty, value);
        }

        /// <summary>
        /// Thresholds run from highest to lowest because Convert takes the first entry at or below
        /// the value, so reordering them would change which color wins.
        /// </summary>
        private static readonly List<PercentageColor> Colors = new List<PercentageColor>
        {
            new PercentageColor{ Percentage = 0.15d, Color = RedColor },
            new PercentageColor{ Percentage = 0.08d, Color = YellowColor },
            new PercentageColor{ Percentage = 0.025d, Color = Color.LightSeaGreen },
        };

        private static readonly List<PercentageColor> ColorsZeroToHundred = new List<PercentageColor>
        {
            new PercentageColor{ Percentage = 0.65d, Color = RedColor },
            new PercentageColor{ Percentage = 0.45d, Color = YellowColor },
            new PercentageColor{ Percentage = 0.2d, Color = Color.LightSeaGreen },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return NeutralColor;
            }

            // Parses with the thread's current culture, not the culture argument, and text that is
            // not a number throws.
            var percentage = double.Parse(value.ToString());

            if (percentage == 0)
            {
                return NeutralColor;
            }

            var colors = Colors;
            if (ScaleType == KpiScaleType.PercentageZeroToHundred)
            {
                colors = ColorsZeroToHundred;
            }

            // With the default table, 0.1 skips 0.15 and matches 0.08, giving yellow. 0.01 or any
            // negative value matches nothing and falls back to neutral.
            return colors.FirstOrDefault(x => x.Percentage <= percentage)?.Color ?? NeutralColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public class PercentageColor
        {
            public double Percentage { get; set; }
            public Color Color { get; set; }
        }
    }
}

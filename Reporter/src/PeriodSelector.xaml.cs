/*
 * A Grid control that registers itself as App.PeriodSelector and makes itself the binding source
 * for its own XAML.
 */
using DewCore.Xamarin.Localization;
using NodaTime;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodSelector : Grid
    {
        public PeriodSelector()
        {
            // Each new instance overwrites App.PeriodSelector, so App refers to the most recently
            // constructed selector.
            App.PeriodSelector = this;
            InitializeComponent();
            BindingContext = this;
        }
    }
}

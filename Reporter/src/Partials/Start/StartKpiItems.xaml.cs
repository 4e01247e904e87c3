/*
 * Grid that loads its compiled XAML, then binds to a locator-supplied view model.
 */
using Reporter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Reporter.Partials.Start {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartKpiItems : Grid {
        public StartKpiItems() {
            InitializeComponent();
            // Assigned after InitializeComponent, so it replaces any context the XAML set.
            BindingContext = App.Locator.StartDetailViewModel;
        }
    }
}

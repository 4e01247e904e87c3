/*
 * A tappable period control that binds to itself and colors its bar and text by whether it is
 * active. Tapping an inactive instance stores its identifier in App.ActivePeriodSelection, marks
 * only matching siblings in App.PeriodSelector as active, and asks the view model of
 * App.ActiveAppPage to refetch.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using GalaSoft.MvvmLight.Ioc;

namespace Reporter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodSelection
    {
        private string _icon, _text;
        private bool _active;
        private string _identifier;

        public string Identifier
        {
            get => _identifier;
            set
            {
                _identifier = value;
                // A match with the stored app-wide selection sets IsActive, but a non-match never
                // clears it, so earlier state stays.
                if (App.ActivePeriodSelection == Identifier)
                {
                    IsActive = true;
                }
            }
        }
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsActive
        {
            get => _active;
            set
            {
                // Notifies only the two derived colors, not IsActive itself, since XAML binds to
                // the colors.
                _active = value;
                OnPropertyChanged(nameof(StatusBarColor));
                OnPropertyChanged(nameof(StatusTextColor));
            }
        }

        public Color StatusBarColor => IsActive 
            ? Color.FromHex("50a6e9") 
            : Color.FromHex("FFFFFF");

        public Color StatusTextColor => IsActive 
            ? Color.FromHex("000000") 
            : Color.FromHex("50a6e9");

        private INavigationService _navigationService => SimpleIoc.Default.GetInstance<INavigationService>();

        public PeriodSelection()
        {
            InitializeComponent();
            TappedPeriodSelection = new Command(NavigatePeriodSelection);
            // Binding to itself lets the XAML read Icon, Text and the colors directly.
            BindingContext = this;
        }

        public Command TappedPeriodSelection { get; }

        private void NavigatePeriodSelection(object sender)
        {
            // Tapping the already-active period does nothing, which avoids a redundant refetch.
            if (IsActive) return;

            // The command parameter must be a PeriodSelection, or this cast throws.
            var period = (PeriodSelection)sender;

            App.ActivePeriodSelection = period.Identifier;

            // Every child of App.PeriodSelector must be a PeriodSelection for this loop's cast to
            // succeed.
            foreach (PeriodSelection periodSelection in App.PeriodSelector.Children)
            {
                periodSelection.IsActive = periodSelection.Identifier == period.Identifier;
            }

            // Pages other than these three get no refetch after the period changes.
            switch (App.ActiveAppPage)
            {
                case AppPages.ArticleTopList:
                    App.Locator.ArticleTopListViewModel.FetchData(false);
                    break;
                case AppPages.Article:
                    App.Locator.ArticleViewModel.FetchArticle(false);
                    break;
                case AppPages.StartDetail:
                    App.Locator.StartDetailViewModel.FetchAuthorViewData(false);
                    break;
            }
        }
    }
}

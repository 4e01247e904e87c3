namespace Reporter.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleTopList : ContentPage {
        
        /// <summary>
        /// The view model comes from App.Locator, so each new page reuses it along with its earlier
        /// state.
        /// </summary>
        private ViewModels.ArticleTopListViewModel Vm => App.Locator.ArticleTopListViewModel;
        
        public ArticleTopList(KpiType? kpiType) {
            InitializeComponent();
            // A null kpiType, as NavigateTo passes, selects the default KpiType.
            Vm.CurrentKpi = kpiType.GetValueOrDefault();
            Vm.ConnectivityBanner = TheConnectivityBar;
            BindingContext = Vm;
            FillTopList();
        }
        
        private void Article_OnItemTapped(object sender, ItemTappedEventArgs e) {
            var article = (ViewModels.ArticleTopListViewModel.KpiToplist)e.Item;
            Vm.ArticleClicked(article.Id);
        }
        
        private void FillTopList() {
            Vm.FetchData(false);
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            App.ActiveAppPage = Infrastructure.Enums.AppPages.ArticleTopList;
        }
    }
}

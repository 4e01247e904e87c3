/*
 * Provides the master pane of a start page. It binds a private view model that supplies a version
 * label, a logo URL chosen for the current user, and a three-entry menu. The generated menu list
 * is published through a public field, and selection changes pass through ChangeSelection to the
 * view model, which marks only entries whose Id matches.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartMaster : ContentPage {
        
        public ListView ListView;
        
        private readonly StartMasterViewModel _vm = new StartMasterViewModel();

        private class StartMasterViewModel : GalaSoft.MvvmLight.ViewModelBase 
        {
            /// <summary>
            /// The service is resolved from the default container when this view model is built, so
            /// it must be registered before the page is created.
            /// </summary>
            readonly Engage.Reporter.Core.Services.ISettingsService _settingsService =
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Engage.Reporter.Core.Services.ISettingsService>();

            /// <summary>
            /// For example, version "1.2" with build "34" yields "v. 1.2 (34)".
            /// </summary>
            public string Appversion => "v. " + Xamarin.Essentials.AppInfo.VersionString + " (" + Xamarin.Essentials.AppInfo.BuildString + ")";

            /// <summary>
            /// Demo users always get the shared "demo" image; for any other user the organisation
            /// id is lower-cased to form the file name.
            /// </summary>
            public string Logo => "https://cloud.example/reporter/logo/" +
               (_settingsService.CurrentUser.IsDemoUser ? "demo" : _settingsService.CurrentUser.Organisation.Id.ToLower()) + ".png";
            
            public List<StartMenuItem> MenuItems { get; }

            public StartMasterViewModel()
            {   
                // Titles are localised once here, and "start" begins selected so the menu opens
                // with Overview highlighted.
                MenuItems = new List<StartMenuItem>(new []{
                    new StartMenuItem{ Id = "start", Title = DewCore.Xamarin.Localization._.GetString("Overview"), IsSelected = true },                    
                    new StartMenuItem{ Id = "about", Title = DewCore.Xamarin.Localization._.GetString("About") },
                    new StartMenuItem{ Id = "logout", Title = DewCore.Xamarin.Localization._.GetString("Logout") } 
                });                
            }

            public void ChangeSelection(StartMenuItem item)
            {
                foreach (StartMenuItem menuItem in MenuItems)
                {
                    // Matching is by Id, so the argument need not be the same instance; an Id not
                    // in the list clears every selection.
                    menuItem.IsSelected = item.Id == menuItem.Id;
                }
            }
        }

        public StartMaster() {
			this.InitializeComponent();
            this.BindingContext = _vm;
            // Assigned after InitializeComponent, which creates MenuItemsListView; before that
            // call the field would be null.
            this.ListView = this.MenuItemsListView;
		}

		internal void ChangeSelection(StartMenuItem item)
		{
			_vm.ChangeSelection(item);
		}
    }
}

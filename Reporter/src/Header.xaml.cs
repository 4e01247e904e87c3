/*
 * A header bar that binds to itself: services come from SimpleIoc, and the constructor builds the
 * menu and avatar commands and fills the current user's name and avatar before setting
 * BindingContext. Tapping the avatar opens the user preferences page, and GoBackCommand steps back
 * through navigation.
 */
using GalaSoft.MvvmLight.Ioc;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Engage.Reporter.Core.Services;
using GalaSoft.MvvmLight.Command;

namespace Reporter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Header : Grid
    {
        string _userName;
        string _gravatarSource;

        /// <summary>
        /// Each access resolves from the container, so these services must be registered before a
        /// Header is built.
        /// </summary>
        Reporter.Infrastructure.Services.INavigationService NavigationService => SimpleIoc.Default.GetInstance<Reporter.Infrastructure.Services.INavigationService>();
        ISettingsService SettingsService => SimpleIoc.Default.GetInstance<ISettingsService>();
        IGravatarService GravatarService => SimpleIoc.Default.GetInstance<IGravatarService>();

        public ICommand ToggleMenuCommand { get; private set; }

        public ICommand AvatarClickedCommand { get; private set; }
        public bool ShowDefaultButtons { get; set; } = true;

        public Header()
        {
            InitializeComponent();

            // The method group captures the navigation service resolved at this moment.
            ToggleMenuCommand = new Command(NavigationService.ToggleMenu);
            AvatarClickedCommand = new Command(AvatarClicked);

            // Needs a signed-in user. For example, "Ann" and "Lee" give "Ann Lee".
            Username = SettingsService.CurrentUser.FirstName + " " + SettingsService.CurrentUser.LastName;
            // Asks for a 96-pixel image for the user's email address.
            GravatarSource = GravatarService.GetGravatarImageSource(SettingsService.CurrentUser.Email, 96);

            // The binding context is queued to the main thread, so bindings start with the name
            // and image already set.
            Device.BeginInvokeOnMainThread(() =>
            {
                BindingContext = this;
            });

        }

        void AvatarClicked()
        {
            NavigationService.NavigateTo(AppPages.UserPreferences);
        }

        /// <summary>
        /// Every read of this property creates a new Command.
        /// </summary>
        public ICommand GoBackCommand => new Command(() =>
        {
            NavigationService.GoBack();
        });


        public string Username
        {
            get { return _userName; }
            set
            {
                _userName = value;
                // Notifies bindings, so a later change still reaches the view.
                OnPropertyChanged(nameof(Username));
            }
        }

        public string GravatarSource
        {
            get { return _gravatarSource; }
            set
            {
                _gravatarSource = value;
                OnPropertyChanged(nameof(GravatarSource));
            }
        }

        /// <summary>
        /// Raises no change notification, so bindings see whatever value it holds when they read
        /// it.
        /// </summary>
        public bool ShowBackButton { get; set; }
    }
}

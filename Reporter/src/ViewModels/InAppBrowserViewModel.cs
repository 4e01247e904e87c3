/*
 * Holds the address and title for an in-app web page and a command to navigate back. Populate sets
 * both, raising a change notification for each.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Reporter.Infrastructure.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace Reporter.ViewModels
{
    public class InAppBrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Fetched from the container on each use, since no constructor injects it.
        /// </summary>
        private INavigationService _navigationService => SimpleIoc.Default.GetInstance<INavigationService>();
        private string _browserSource;
        private string _pageTitle;

        public void Populate(string source, string pageTitle)
        {
            WebviewBrowserSource = source;
            WebviewPageTitle = pageTitle;
        }

        public string WebviewBrowserSource
        {
            get { return _browserSource; }
            set
            {
                _browserSource = value;
                RaisePropertyChanged();
            }
        }

        public string WebviewPageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                RaisePropertyChanged();
            }
        }

        public ICommand GoBackCommand => new Command(() => _navigationService.GoBack());
    }
}

using System;
using Reporter.Infrastructure.Enums;
using Xamarin.Forms;

namespace Reporter.Infrastructure.Services
{
    public interface INavigationService
    {
        void Configure(AppPages pageKey, Type pageType);

        /// <summary>
        /// Takes the root NavigationPage that the pages are pushed onto.
        /// </summary>
        void Initialize(NavigationPage navigation);

        void NavigateTo(AppPages pageKey);

        /// <summary>
        /// With modal true the page is pushed as a modal page, as from the login page.
        /// </summary>
        void NavigateTo(AppPages pageKey, bool modal);

        /// <summary>
        /// Shows a new page as the Start page's detail and closes the menu.
        /// </summary>
        void NavigateDetail(AppPages pageKey);

        void NavigateDetail(AppPages pageKey, object parameter);

        void GoBack();

        void ToggleMenu();

        void ReplaceRootPage(Page page);
    }
}

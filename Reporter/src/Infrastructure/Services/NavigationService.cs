/*
 * Maps AppPages keys to page types and shows pages, built by reflection, on the root
 * NavigationPage given to Initialize. Configure and Initialize must run before any navigation: an
 * unconfigured key makes CreatePage throw KeyNotFoundException, and without Initialize _navigation
 * is null. Detail navigation and the menu toggle act on the root page as a MasterDetailPage.
 * ReplaceRootPage puts in a new root and makes it the application's main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reporter.Infrastructure.Enums;
using Xamarin.Forms;

namespace Reporter.Infrastructure.Services
{
    public class NavigationService : INavigationService
    {
        private readonly Dictionary<AppPages, Type> _pagesByKey = new Dictionary<AppPages, Type>();
        private NavigationPage _navigation;

        /// <summary>
        /// Null when the root page is not a MasterDetailPage, and then NavigateDetail and
        /// ToggleMenu throw.
        /// </summary>
        private MasterDetailPage StartPage => _navigation.RootPage as MasterDetailPage;

        public void Configure(AppPages pageKey, Type pageType)
        {
            _pagesByKey[pageKey] = pageType;
        }

        public void Initialize(NavigationPage navigation)
        {
            _navigation = navigation;
        }

        public void NavigateTo(AppPages pageKey)
        {
            NavigateTo(pageKey, false);
        }

        public void NavigateTo(AppPages pageKey, bool modal)
        {
            var page = CreatePage(pageKey, null);
            if (modal)
            {
                _navigation.Navigation.PushModalAsync(page);
            }
            else
            {
                _navigation.PushAsync(page);
            }
        }

        public void NavigateDetail(AppPages pageKey)
        {
            NavigateDetail(pageKey, null);
        }

        public void NavigateDetail(AppPages pageKey, object parameter)
        {
            // The detail gets a fresh NavigationPage each time, so the previous detail and its
            // stack are dropped.
            StartPage.Detail = new NavigationPage(CreatePage(pageKey, parameter));
            StartPage.IsPresented = false;
        }

        public void GoBack()
        {
            // Modal pages are closed before any page of the navigation stack.
            if (_navigation.Navigation.ModalStack.Any())
            {
                _navigation.Navigation.PopModalAsync();
            }
            else
            {
                _navigation.PopAsync();
            }
        }

        public void ToggleMenu()
        {
            StartPage.IsPresented = !StartPage.IsPresented;
        }

        public void ReplaceRootPage(Page page)
        {
            Initialize(new NavigationPage(page));
            Application.Current.MainPage = _navigation;
        }

        /// <summary>
        /// Each page has one constructor; ArticleTopList and Article take the parameter through it.
        /// </summary>
        private Page CreatePage(AppPages pageKey, object parameter)
        {
            var constructor = _pagesByKey[pageKey].GetConstructors().First();
            // A constructor with two or more parameters makes Invoke throw, since at most one
            // argument is passed.
            return (Page)constructor.Invoke(constructor.GetParameters().Any() ? new[] { parameter } : new object[0]);
        }
    }
}

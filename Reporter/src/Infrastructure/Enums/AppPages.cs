/*
 * Keys that NavigationService.Configure maps to page types, so callers can navigate by key.
 */
namespace Reporter.Infrastructure.Enums
{
    public enum AppPages
    {
        App,
        LoginPage,
        UserPreferences,
        InAppBrowser,
        Start,
        About,
        StartDetail,
        ArticleTopList,
        Article,
        NoAppPage
    }
}

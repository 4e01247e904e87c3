/*
 * Registers view models in the SimpleIoc container and exposes each as a property for binding,
 * with CommonServiceLocator pointed at that container. Clean replaces the per-user view models on
 * logout, and the login and in-app browser view models stay registered.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Reporter.ViewModels
{
  public class ViewModelLocator
  {
    public ViewModelLocator()
    {
      ServiceLocator.SetLocatorProvider(() => new SimpleIocServiceLocator());
      RegisterViewModels(true);
    }

    /// <summary>
    /// With startupOnly true it also registers the login and in-app browser view models. Clean
    /// calls it without the flag, so only the user-bound ones are registered again.
    /// </summary>
    static void RegisterViewModels(bool startupOnly = false)
    {
      if(startupOnly)
      {
        SimpleIoc.Default.Register<LoginViewModel>();
        SimpleIoc.Default.Register<InAppBrowserViewModel>();
      }

      SimpleIoc.Default.Register<StartDetailViewModel>();
      SimpleIoc.Default.Register<ArticleTopListViewModel>();
      SimpleIoc.Default.Register<ArticleViewModel>();

      SimpleIoc.Default.Register<UserPreferencesViewModel>();
    }

    public LoginViewModel LoginViewModel
    {
      get
      {
        // Resolving without a key returns the container's single instance of the type, created on
        // first request.
        return ServiceLocator.Current.GetInstance<LoginViewModel>();
      }
    }

    public StartDetailViewModel StartDetailViewModel
    {
      get
      {
        return ServiceLocator.Current.GetInstance<StartDetailViewModel>();
      }
    }

    public ArticleTopListViewModel ArticleTopListViewModel
    {
      get
      {
        return ServiceLocator.Current.GetInstance<ArticleTopListViewModel>();
      }
    }

    public ArticleViewModel ArticleViewModel
    {
      get
      {
        return ServiceLocator.Current.GetInstance<ArticleViewModel>();
      }
    }

    public UserPreferencesViewModel UserPreferencesViewModel
    {
      get
      {
        return ServiceLocator.Current.GetInstance<UserPreferencesViewModel>();
      }
    }

    public InAppBrowserViewModel InAppBrowserViewModel
    {
      get
      {
        return ServiceLocator.Current.GetInstance<InAppBrowserViewModel>();
      }
    }

    internal void Clean()
    {
      // Unregistering drops the existing instances, so the next request after re-registration
      // creates new ones.
      SimpleIoc.Default.Unregister<StartDetailViewModel>();
      SimpleIoc.Default.Unregister<ArticleTopListViewModel>();
      SimpleIoc.Default.Unregister<ArticleViewModel>();

      SimpleIoc.Default.Unregister<UserPreferencesViewModel>();
      RegisterViewModels();
    }
  }
}

/*
 * Drives the two-step sign-in screen. First the entered email is looked up to find its
 * organisations, then organisation, email and password go to the user service. Property setters
 * reset dependent state and re-check the commands' CanExecute, so changing the email clears the
 * chosen organisation and the status text. Service replies arrive on background continuations and
 * are pushed to the UI thread before bound properties change. A successful login registers
 * per-user services, switches to the organisation's culture and replaces the root page.
 * LogoutExecute removes push registration, unregisters user-bound services and returns to the
 * login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DewCore.Xamarin.Localization;
using Engage.Core.Api.Exceptions;
using Engage.Core.Authentication;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Crashes;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Reporter.ViewModels
{
  public class LoginViewModel : GalaSoft.MvvmLight.ViewModelBase
  {
    private string _organisation = "";
    private string _loginStatus;
    private string _email = "";
    private string _password = "";
    private readonly INavigationService _navigationService;
    private readonly IUserService _loginService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Resolved from the container on each access, so it always follows whatever IApiService is
    /// registered now. LogoutExecute unregisters it.
    /// </summary>
    private IApiService _apiService
    {
      get
      {
        return SimpleIoc.Default.GetInstance<IApiService>();
      }
    }
    private bool _isBusy = false;
    private List<string> _organisations;
    private bool _organisationValidated = false;
    private bool _organisationPickerVisible = false;

    public ICommand LookupEmailCommand { get; private set; }
    public ICommand LoginCommand { get; private set; }
    public ICommand ChangeOrganisationCommand { get; set; }
    public ICommand OpenTermsCommand { get; private set; }

    public LoginViewModel(
      IUserService loginService, 
      ISettingsService settingsService, 
      INavigationService navigationService)
    {
      _navigationService = navigationService;
      _loginService = loginService;
      _settingsService = settingsService;
      // Lookup is enabled for a valid email and stays enabled once an organisation is validated.
      // Login also needs a non-blank organisation and a password of at least six characters.
      LookupEmailCommand = new Command(LookupOrganisation, () => ValidEmailInput());
      LoginCommand = new Command(LoginExecute, () => !string.IsNullOrWhiteSpace(Organisation) && ValidEmailInput() && ValidatePasswordInput());
      ChangeOrganisationCommand = new Command<Object>(OrganisationChange);
      OpenTermsCommand = new Command(OpenTerms);
    }

    /// <summary>
    /// Bound to the organisation picker, so the sender must be a Picker or the cast throws. A
    /// cleared selection (null) keeps the current organisation.
    /// </summary>
    private void OrganisationChange(Object sender)
    {
      Picker picker = (Picker)sender;
      if(picker.SelectedItem != null)
      {
        Organisation = (string)picker.SelectedItem;
      }
    }

    /// <summary>
    /// Before lookup succeeds, the email must be non-blank and pass IsValidEmail. After that the
    /// result is simply true, because the Email setter resets OrganisationValidated whenever the
    /// email changes.
    /// </summary>
    private bool ValidEmailInput()
    {
      if (!OrganisationValidated)
      {
        return !string.IsNullOrWhiteSpace(Email) && IsValidEmail(Email);
      }
      return OrganisationValidated;
    }

    private bool ValidatePasswordInput()
    {
      return !string.IsNullOrWhiteSpace(Password) && Password.Length >= 6;
    }

    /// <summary>
    /// Earlier lookup state is cleared first, so a failed or empty reply leaves nothing validated.
    /// The reply is handled on the UI thread because it updates bound properties.
    /// </summary>
    private void LookupOrganisation()
    {
      IsBusy = true;
      OrganisationValidated = false;
      LoginStatus = "";

      _loginService.LookupOrganisation(Email).ContinueWith(async task =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          try
          {
            // Reading Result on a faulted task throws AggregateException, which sends failures to
            // the catch below.
            Organisations = task.Result;
            IsBusy = false;
            // With one organisation it is chosen automatically. With several the picker is shown
            // and Organisation stays empty until the user picks one. With none the no-organisation
            // message is shown.
            if (Organisations.Count > 0)
            {
              OrganisationValidated = true;
              if (Organisations.Count > 1)
              {
                OrganisationPickerVisible = true;
              }
              if (Organisations.Count == 1)
              {
                Organisation = Organisations.First();
              }
            }
            else
            {
              LoginStatus = _.GetString("ErrorNoOrganisation");
            }
          }
          catch (AggregateException e)
          {
            IsBusy = false;
            if (e.InnerException != null)
            {
              // A missing network only shows a message. Any other inner failure also shows the
              // no-organisation message and is reported through Crashes.TrackError, tagged with
              // the Login page.
              if (e.InnerException.GetType() == typeof(MissingNetworkException))
              {
                LoginStatus = _.GetString("NoNetworkEnableToContinue");
              }
              else
              {
                LoginStatus = _.GetString("ErrorNoOrganisation");
                Crashes.TrackError(e.InnerException, new System.Collections.Generic.Dictionary<string, string> { { "Page", "Login" } });
              }
            }
          }
        });
      });
    }

    /// <summary>
    /// Can be called from any thread, because it marshals the status text and busy flag to the UI
    /// thread.
    /// </summary>
    private void ErrorLoginFailedStatus()
    {
      Device.BeginInvokeOnMainThread(() =>
      {
        LoginStatus = _.GetString("ErrorLoginFailed");
        IsBusy = false;
      });
    }

    private void LoginExecute()
    {
      IsBusy = true;
      LoginStatus = "";

      // This try only covers exceptions thrown while starting the call. Faults of the returned
      // task are handled by the IsFaulted check inside the continuation.
      try
      {
        _loginService.Login(new LoginRequest
        {
          OrganisationId = Organisation,
          Email = Email,
          Password = Password,
          DeviceId = _settingsService.UserAgent
        }).ContinueWith(async task =>
        {
          // This continuation runs off the UI thread. The error helper marshals its property
          // changes to the UI thread.
          if (task.IsFaulted)
          {
            ErrorLoginFailedStatus();
            return;
          }

          var user = task.Result;

          if (user == null)
          {
            ErrorLoginFailedStatus();
            return;
          }

          var userLocale = new System.Globalization.CultureInfo(user.Organisation.Locale);

          // Services for the signed-in user are registered and analytics started before the Start
          // page is created on the UI thread below.
          App.RegisterCurrentUserServices();
          App.Analytics.Initialize();

          Device.BeginInvokeOnMainThread(() =>
          {
            try
            {
              IsBusy = false;
              App.Analytics.TrackEvent("Login", new Dictionary<string, object> {
                {
                  "Organisation", user.Organisation.Id
                }
              });
              // The UI and formatting cultures of the UI thread are switched, then the
              // localization helper is given the organisation's language and locale, so strings
              // read afterwards use them.
              System.Threading.Thread.CurrentThread.CurrentUICulture = userLocale;
              System.Threading.Thread.CurrentThread.CurrentCulture = userLocale;
              _.CultureStringOverride = user.Organisation.Language;
              _.ChangeCulture(userLocale);
              _navigationService.ReplaceRootPage(new Pages.Start());
            }
            catch (Exception)
            {
              // Any failure while tracking, switching culture or navigating is shown as a failed
              // login.
              ErrorLoginFailedStatus();
            }

          });
        });
      }
      catch (Exception exc)
      {
        // A missing network is shown directly. Every other failure raised while starting the login
        // is reported and shown as a failed login.
        if(exc.InnerException != null &&  exc.InnerException.GetType() == typeof(MissingNetworkException))
        {
          LoginStatus = _.GetString("NoNetworkEnableToContinue");
          IsBusy = false;
        }
        else
        {
          Crashes.TrackError(exc, new System.Collections.Generic.Dictionary<string, string> { { "Page", "Login" } });
          ErrorLoginFailedStatus();
        }
      }
    }

    public void LogoutExecute(string message = "")
    {
      // The logout is tracked while the current user is still available, because the cleanup below
      // tears down user-bound services.
      App.Analytics.TrackEvent("Logout", new Dictionary<string, object> {
        {
          "Organisation", _settingsService.CurrentUser.Organisation.Id
        }
      });
      var currentUser = _settingsService.CurrentUser;
      // Demo users skip the server call. Others ask the API to remove this device's push
      // registration by organisation, email and push player id.
      if (!currentUser.IsDemoUser)
      {
        _apiService.UpdatePushSettings(new PushSettingsRemove(
          currentUser.Organisation.Id,
          currentUser.Email,
          currentUser.PushPlayerId
        ));
      }

      _loginService.Logout();
      // The API and cache services hold this user's credentials, so the next user gets new ones.
      SimpleIoc.Default.Unregister<IApiService>();
      SimpleIoc.Default.Unregister<ICacheService>();
      // Clean drops the per-user view models and registers them again, so the next user gets new
      // instances.
      App.Locator.Clean();
      _navigationService.ReplaceRootPage(new Pages.LoginPage());
    }

    public string Email
    {
      get { return _email; }
      set
      {
        _email = value.Trim().ToLower();
        OrganisationValidated = false;
        OrganisationPickerVisible = false;
        LoginStatus = "";
        Organisation = "";
        RaisePropertyChanged("Email");
        ((Command)LookupEmailCommand).ChangeCanExecute();
      }
    }

    public string Organisation
    {
      get { return _organisation; }
      // Every change clears the status message and re-checks whether login can run.
      set { 
        _organisation = value;
        LoginStatus = "";
        RaisePropertyChanged("Organisation");
        ((Command)LoginCommand).ChangeCanExecute();
      }
    }

    public string Password
    {
      get { return _password; }
      set
      {
        _password = value;
        LoginStatus = "";
        RaisePropertyChanged("Password");
        ((Command)LoginCommand).ChangeCanExecute();
      }
    }

    public string LoginStatus
    {
      get { return _loginStatus; }
      set
      {
        _loginStatus = value;
        RaisePropertyChanged("LoginStatus");
      }
    }

    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        _isBusy = value;
        RaisePropertyChanged("IsBusy");
      }
    }

    public List<string> Organisations
    {
      get { return _organisations; }
      set
      {
        _organisations = value;
        RaisePropertyChanged("Organisations");
      }
    }

    public bool OrganisationValidated
    {
      get { return _organisationValidated; }
      set
      {
        _organisationValidated = value;
        RaisePropertyChanged("OrganisationValidated");
      }
    }

    public bool OrganisationPickerVisible
    {
      get { return _organisationPickerVisible; }
      set
      {
        _organisationPickerVisible = value;
        RaisePropertyChanged("OrganisationPickerVisible");
      }
    }

    private void OpenTerms()
    {
      // The shared in-app browser view model is filled with the terms URL and a localized title
      // before navigating to it.
      App.Locator.InAppBrowserViewModel.Populate(_settingsService.TermsUrl, _.GetString("Terms"));
      _navigationService.NavigateTo(AppPages.InAppBrowser, true);
    }

    private bool IsValidEmail(string email)
    {
      try
      {
        MailAddress m = new MailAddress(email);

        var validTld = Regex.IsMatch(m.Host, @"^(?!:\/\/)([a-zA-Z0-9-_]+\.)*[a-zA-Z0-9][a-zA-Z0-9-_]+\.[a-zA-Z]{2,11}?$");

        if (!validTld)
        {
          return false;
        }

        return m.Address == email;
      }
      catch (Exception)
      {
        // Any parse exception counts as invalid, so the CanExecute delegates never see it.
        return false;
      }
    }

    public string Appversion
    {
      get
      {
        // Formatted as 'v. ', then the version string, then the build string in parentheses.
        return "v. " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
      }
    }

  }
}

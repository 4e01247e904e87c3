/*
 * Backs the preferences screen that turns push notifications on or off and picks a notification
 * time. FetchPushSettings fills PushSettings, from local settings for demo users and from the API
 * for others. SavePushSettings writes it back, for demo users only to OneSignal and the stored
 * flag, otherwise through the API. The list of times is built once from the NotificationTime enum,
 * and loaded settings point NotifyMeAt at an entry of that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DewCore.Xamarin.Localization;
using Engage.Core.Api.Exceptions;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;
using Engage.Reporter.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Crashes;
using Reporter.Infrastructure.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Engage.Reporter.Core.Models.Api.PushSettingsResponse;
using static Engage.Reporter.Core.Models.PushSettings;

namespace Reporter.ViewModels
{
  public class UserPreferencesViewModel : GalaSoft.MvvmLight.ViewModelBase
  {
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Looked up on each access, so it follows whatever IApiService is registered for the current
    /// user.
    /// </summary>
    private IApiService _apiService
    {
      get
      {
        return SimpleIoc.Default.GetInstance<IApiService>();
      }
    }

    private bool _isBusy;
    private List<NotifyMeAtViewModel> _listOfNotifyMeAt = new List<NotifyMeAtViewModel>();
    private PushSettingsViewModel _pushSettings;
    public ICommand ChangeNotifyMeAtCommand
    {
      get
      {
        // A new Command is created on each read of the property. A null picker or a cleared
        // selection leaves the chosen time unchanged.
        return new Command<Picker>((Picker picker) =>
        {
          if (picker?.SelectedItem == null)
          {
            return;
          }

          PushSettings.NotifyMeAt = (NotifyMeAtViewModel)picker.SelectedItem;
        });
      }
    }

    public ICommand GoBackCommand
    {
      get
      {
        return new Command(() =>
        {
          _navigationService.GoBack();
        });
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

    public List<NotifyMeAtViewModel> ListOfNotifyMeAt { get => _listOfNotifyMeAt; set { _listOfNotifyMeAt = value; RaisePropertyChanged("ListOfNotifyMeAt"); } }

    public PushSettingsViewModel PushSettings { get => _pushSettings; set { _pushSettings = value; RaisePropertyChanged("PushSettings"); } }

    public UserPreferencesViewModel(
      ISettingsService settingsService, 
      INavigationService navigationService)
    {
      _navigationService = navigationService;
      _settingsService = settingsService;

      // One entry per NotificationTime member, in enum order, and each member name is also the
      // localization key for its label. NotifyMeAt is later found in this list, so the selected
      // time is one of these same instances.
      ListOfNotifyMeAt = System.Enum.GetNames(typeof(NotificationTime)).Select(timeOfDay => new NotifyMeAtViewModel
      {
        TimeOfDay = (NotificationTime)System.Enum.Parse(typeof(NotificationTime), timeOfDay),
        Translation = _.GetString(timeOfDay)
      }).ToList();
    }

    /// <summary>
    /// Demo users get local settings with Noon as the default time. Everyone else loads their
    /// settings from the server. A failed call clears IsBusy and leaves PushSettings unset.
    /// </summary>
    internal void FetchPushSettings()
    {
      IsBusy = true;
      CurrentReporterUser currentUser = _settingsService.CurrentUser;

      if (currentUser.IsDemoUser)
      {
        PushSettings = new PushSettingsViewModel(_settingsService.PushEnabled, "demo")
        {
          NotifyMeAt = ListOfNotifyMeAt.Find(x => x.TimeOfDay.Equals(NotificationTime.Noon))
        };

        IsBusy = false;
        return;
      }

      _apiService.GetPushSettings(currentUser.Organisation.Id, currentUser.Email, currentUser.PushPlayerId).ContinueWith(async task =>
      {
        // The reply is handled after a fixed 500 ms wait, then on the UI thread.
        await Task.Delay(500);

        Device.BeginInvokeOnMainThread(() =>
        {
          try
          {
            // With no settings returned, defaults are built from the stored push flag, Noon, and
            // the player id that OneSignal passes to its callback.
            if (task.Result != null)
            {
              PushSettingsResponse pushSettings = task.Result;

              PushSettings = new PushSettingsViewModel(pushSettings.Enabled, pushSettings.PlayerId)
              {
                NotifyMeAt = ListOfNotifyMeAt.Find(x => x.TimeOfDay.Equals(pushSettings.NotifyMeAt))
              };
            }
            else
            {
              // PushSettings is set only when OneSignal calls this callback, which may happen
              // after IsBusy is cleared below.
              Com.OneSignal.OneSignal.Current.IdsAvailable((String playerId, String pushToken) =>
              {
                PushSettings = new PushSettingsViewModel(_settingsService.PushEnabled, playerId)
                {
                  NotifyMeAt = ListOfNotifyMeAt.Find(x => x.TimeOfDay.Equals(NotificationTime.Noon))
                };
              });
            }

            IsBusy = false;
          }
          catch (Exception exc)
          {
            IsBusy = false;
            // A missing network ends quietly and leaves PushSettings unset. Other failures are
            // reported, tagged with the active page and the title of the top page on the
            // navigation stack.
            if (exc.InnerException != null && exc.InnerException.GetType() == typeof(MissingNetworkException))
            {
              return;
            }

            Crashes.TrackError(exc, new System.Collections.Generic.Dictionary<string, string> { { "Page", App.ActiveAppPage.ToString() + "/" + App.Current.MainPage.Navigation.NavigationStack.Last().Title } });
          }

        });


      });
    }

    internal void SavePushSettings()
    {
      CurrentReporterUser currentUser = _settingsService.CurrentUser;

      // Saving is silently skipped without a user, without loaded settings or without an internet
      // connection, so local and server state stay unchanged.
      if (currentUser == null || PushSettings == null || Connectivity.NetworkAccess != NetworkAccess.Internet)
      {
        return;
      }

      if (currentUser.IsDemoUser)
      {
        Com.OneSignal.OneSignal.Current.SetSubscription(PushSettings.Enabled);
        _settingsService.PushEnabled = PushSettings.Enabled;
        return;
      }

      // The server gets the enum value of the chosen time and the player id captured when the
      // settings were loaded.
      _apiService.UpdatePushSettings(new PushSettings
      {
        PlayerId = PushSettings.PlayerId,
        Email = currentUser.Email,
        Enabled = PushSettings.Enabled,
        NotifyMeAt = PushSettings.NotifyMeAt.TimeOfDay,
        OrganisationId = currentUser.Organisation.Id,
      }).ContinueWith(task =>
      {
        // The local OneSignal subscription and the stored flag are changed only after the server
        // accepted the update. This keeps them from drifting apart. A failure is reported.
        if (task.IsCompletedSuccessfully && task.Result != null)
        {
          Com.OneSignal.OneSignal.Current.SetSubscription(PushSettings.Enabled);
          Device.BeginInvokeOnMainThread(() =>
            {

              _settingsService.PushEnabled = PushSettings.Enabled;
              if (PushSettings.Enabled)
              {
                App.Analytics.TrackEvent("PushSettings.Enabled");
              }
              else
              {
                App.Analytics.TrackEvent("PushSettings.Disabled");
              }            });
        }
        else if (task.IsFaulted)
        {
          // Only the first inner exception of the fault is reported. A null result without a fault
          // changes nothing and is not reported.
          Crashes.TrackError(task.Exception.InnerException, new System.Collections.Generic.Dictionary<string, string> { { "Page", "UserPreferences" } });
        }
      });
    }

    /// <summary>
    /// Pairs a notification time with its localized label for the picker.
    /// </summary>
    public class NotifyMeAtViewModel
    {
      public NotificationTime TimeOfDay { get; set; }
      public string Translation { get; set; }
    }

    /// <summary>
    /// PlayerId is fixed at construction. Enabled and NotifyMeAt are changed by the screen and read
    /// back by SavePushSettings.
    /// </summary>
    public class PushSettingsViewModel
    {
      public PushSettingsViewModel(bool enabled, string playerId)
      {
        Enabled = enabled;
        PlayerId = playerId;
      }

      public bool Enabled { get; set; }
      public string PlayerId { get; }
      public NotifyMeAtViewModel NotifyMeAt { get; set; }
    }
  }
}

// Stand-in for the OneSignal push SDK (Com.OneSignal): no push service; after init and consent it
// hands out a player id that stays the same for this machine and app id.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        private readonly object _lock = new object();
        private readonly List<IdsAvailableCallback> _pending = new List<IdsAvailableCallback>();
        private string _appId;
        private bool _initialized;
        private bool _requiresConsent;
        private bool _consentGiven;
        private bool _subscribed = true;

        private OneSignal()
        {
        }

        public static OneSignal Current { get; } = new OneSignal();

        public void SetRequiresUserPrivacyConsent(bool required)
        {
            lock (_lock)
            {
                _requiresConsent = required;
            }
            Flush();
        }

        public Builder StartInit(string appId)
        {
            lock (_lock)
            {
                _appId = appId;
            }
            return new Builder(this);
        }

        /// <summary>
        /// Empty body, so the call has no effect here; in the OneSignal SDK it turns sharing of the
        /// device location on or off.
        /// </summary>
        public void SetLocationShared(bool shared)
        {
        }

        public void UserDidProvidePrivacyConsent(bool granted)
        {
            lock (_lock)
            {
                _consentGiven = granted;
            }
            Flush();
        }

        public void IdsAvailable(IdsAvailableCallback callback)
        {
            lock (_lock)
            {
                _pending.Add(callback);
            }
            Flush();
        }

        public void SetSubscription(bool enable)
        {
            _subscribed = enable;
        }

        internal void EndInit()
        {
            lock (_lock)
            {
                _initialized = true;
            }
            Flush();
        }

        private void Flush()
        {
            IdsAvailableCallback[] callbacks;
            string playerId;
            lock (_lock)
            {
                if (!_initialized || (_requiresConsent && !_consentGiven) || _pending.Count == 0)
                {
                    return;
                }
                callbacks = _pending.ToArray();
                _pending.Clear();
                playerId = PlayerId(_appId);
            }
            foreach (var callback in callbacks)
            {
                callback(playerId, "");
            }
        }

        /// <summary>
        /// An MD5 of machine name plus app id, shaped as a GUID, so the id repeats across runs; the
        /// SDK gets its player id from the OneSignal service.
        /// </summary>
        private static string PlayerId(string appId)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + appId));
                return new Guid(hash).ToString();
            }
        }

        public class Builder
        {
            private readonly OneSignal _owner;

            internal Builder(OneSignal owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// The option is ignored here; the SDK uses it to choose how notifications show while
            /// the app is open.
            /// </summary>
            public Builder InFocusDisplaying(OSInFocusDisplayOption option)
            {
                return this;
            }

            public void EndInit()
            {
                _owner.EndInit();
            }
        }
    }
}

/*
 * Static accessors over CrossSettings.Current: each property reads its fixed key with a default
 * and writes through AddOrUpdateValue. The account password is instead kept in Xamarin.Essentials
 * SecureStorage, and its asynchronous calls are waited on so the property can stay synchronous.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Pursuit.Core;
using Xamarin.Essentials;

namespace Pursuit.XamForms.Helpers
{
    /// <summary>
    /// The app's saved settings, kept through Plugin.Settings (the account password in SecureStorage).
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        private const string FeatureModeKey = "feature_mode";
        private const string LastSessionDateKey = "last_session_date";
        private const string DebugLoggingOnKey = "debug_logging_on";
        private const string AccountEmailAddressKey = "account_email_address";
        private const string AccountPasswordKey = "account_password";

        public static FeatureMode FeatureMode
        {
            // Stored as an int, with FeatureMode.Basic when the key is absent.
            get { return (FeatureMode)AppSettings.GetValueOrDefault(FeatureModeKey, (int)FeatureMode.Basic); }
            set { AppSettings.AddOrUpdateValue(FeatureModeKey, (int)value); }
        }

        public static DateTime LastSessionDate
        {
            // DateTime.MinValue when no session date has been saved.
            get { return AppSettings.GetValueOrDefault(LastSessionDateKey, DateTime.MinValue); }
            set { AppSettings.AddOrUpdateValue(LastSessionDateKey, value); }
        }

        public static bool DebugLoggingOn
        {
            get { return AppSettings.GetValueOrDefault(DebugLoggingOnKey, false); }
            set { AppSettings.AddOrUpdateValue(DebugLoggingOnKey, value); }
        }

        public static string AccountEmailAddress
        {
            get { return AppSettings.GetValueOrDefault(AccountEmailAddressKey, ""); }
            set { AppSettings.AddOrUpdateValue(AccountEmailAddressKey, value); }
        }

        public static string AccountPassword
        {
            // Blocks until SecureStorage answers; a missing entry comes back as null and is
            // returned as "".
            get { return SecureStorage.GetAsync(AccountPasswordKey).Result ?? ""; }
            // Blocks until the value has been written.
            set { SecureStorage.SetAsync(AccountPasswordKey, value).Wait(); }
        }
    }
}

// Stand-in for Plugin.Settings (not served here): CrossSettings.Current, a key/value store kept in
// a JSON file in the user's local application-data folder ($XDG_DATA_HOME, else ~/.local/share).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// Values are kept as invariant strings; the file is read at each call and written on every change,
    /// so the folder follows HOME / XDG_DATA_HOME as they are when called.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private static readonly object Gate = new object();

        private static string FilePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                return Path.Combine(folder, "Plugin.Settings.json");
            }
        }

        private static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private static string Get(string key)
        {
            lock (Gate)
            {
                return Load(FilePath).TryGetValue(key, out var text) ? text : null;
            }
        }

        private static bool Set(string key, string text)
        {
            lock (Gate)
            {
                var path = FilePath;
                var values = Load(path);
                if (values.TryGetValue(key, out var old) && old == text)
                    return false;
                values[key] = text;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                return true;
            }
        }

        private static CultureInfo Inv => CultureInfo.InvariantCulture;

        /// <summary>
        /// Only string, bool, int and DateTime values are handled here; the plugin also takes long,
        /// double, float, decimal and Guid values and an optional file name.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key) is string s ? bool.Parse(s) : defaultValue;
        public int GetValueOrDefault(string key, int defaultValue) => Get(key) is string s ? int.Parse(s, Inv) : defaultValue;
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            Get(key) is string s ? DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind) : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("o", Inv));
    }
}

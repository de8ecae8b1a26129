// Stand-in for Xamarin.Essentials (not served here): SecureStorage, the device's keychain. There is no keychain
// here: values are kept in a file of their own in the user's local application-data folder ($XDG_DATA_HOME,
// else ~/.local/share) that only the user may read, apart from the app's ordinary settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SecureStorage.json");

        private static Dictionary<string, string> Load(string path) =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
                return Task.FromResult(Load(FilePath).TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var path = FilePath;
                var values = Load(path);
                // Null or blank keys and null values are not checked here; Xamarin.Essentials
                // throws ArgumentNullException for them.
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!File.Exists(path))
                    new FileStream(path, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite }).Dispose();
                File.WriteAllText(path, JsonSerializer.Serialize(values));
                return Task.CompletedTask;
            }
        }
    }
}

// Stand-in for the AWS Cognito packages: the "service" behind the stand-in clients. Users, password hashes,
// confirmation state, codes, login tokens and identity ids are kept in ONE json file shared by every install
// on this machine: $PURSUIT_COGNITO_FILE, else <temp folder>/pursuit-cognito-standin.json. The file is
// locked (through a ".lock" file beside it) across processes while it is read and written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

using Amazon.CognitoIdentityProvider.Model;

namespace Amazon
{
    internal static class CognitoStandInStore
    {
        internal class UserRecord
        {
            public string Username { get; set; }
            public string Email { get; set; }
            public string PasswordSalt { get; set; }
            public string PasswordHash { get; set; }
            public bool Confirmed { get; set; }
            public string ConfirmationCode { get; set; }
            public DateTime ConfirmationCodeMade { get; set; }
            public string ResetCode { get; set; }
            public DateTime ResetCodeMade { get; set; }
            public string IdentityId { get; set; }
        }

        internal class TokenRecord
        {
            public string Username { get; set; }
            public DateTime Expires { get; set; }
        }

        internal class StoreData
        {
            public Dictionary<string, UserRecord> Users { get; set; } = new Dictionary<string, UserRecord>();
            public Dictionary<string, TokenRecord> Tokens { get; set; } = new Dictionary<string, TokenRecord>();
        }

        // as the user pool does: sign-up codes last a day, reset codes an hour, id tokens an hour
        private static readonly TimeSpan ConfirmationCodeLife = TimeSpan.FromHours(24);
        private static readonly TimeSpan ResetCodeLife = TimeSpan.FromHours(1);
        private static readonly TimeSpan TokenLife = TimeSpan.FromHours(1);
        private static readonly TimeSpan TokenKept = TimeSpan.FromDays(1); // an expired token is still told apart for a day
        private const int MinimumPasswordLength = 8;

        private static readonly object localLock = new object();

        internal static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PURSUIT_COGNITO_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "pursuit-cognito-standin.json") : path;
            }
        }

        // Reads the file, lets `change` work on it and writes it back, all under the cross-process lock.
        private static T Update<T>(Func<StoreData, T> change)
        {
            lock (localLock)
            {
                var path = FilePath;
                var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                using (var fileLock = OpenLock(path + ".lock"))
                {
                    StoreData data = null;
                    if (File.Exists(path))
                    {
                        var text = File.ReadAllText(path);
                        if (text.Trim().Length > 0)
                            data = JsonSerializer.Deserialize<StoreData>(text);
                    }
                    data = data ?? new StoreData();
                    data.Users = data.Users ?? new Dictionary<string, UserRecord>();
                    data.Tokens = data.Tokens ?? new Dictionary<string, TokenRecord>();

                    // the exception of `change` leaves the file as it was
                    var result = change(data);

                    var now = DateTime.UtcNow;
                    foreach (var token in new List<string>(data.Tokens.Keys))
                        if (data.Tokens[token].Expires + TokenKept < now)
                            data.Tokens.Remove(token);

                    var temp = path + ".tmp";
                    File.WriteAllText(temp, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(temp, path, true);
                    return result;
                }
            }
        }

        private static FileStream OpenLock(string lockPath)
        {
            // FileShare.None takes an exclusive lock that other processes honour: wait for it
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 1000)
                {
                    Thread.Sleep(20);
                }
            }
        }

        private static string Key(string username) => (username ?? "").Trim().ToLowerInvariant();

        private static UserRecord FindUser(StoreData data, string username)
        {
            if (string.IsNullOrWhiteSpace(username) || !data.Users.TryGetValue(Key(username), out var user))
                throw new UserNotFoundException("Username/client id combination not found.");
            return user;
        }

        private static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

        private static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password)));
        }

        private static void SetPassword(UserRecord user, string password)
        {
            user.PasswordSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            user.PasswordHash = Hash(user.PasswordSalt, password);
        }

        private static void CheckPassword(string password)
        {
            if (password == null)
                throw new InvalidParameterException("Missing required parameter Password.");
            // Only the length is checked here; a Cognito user pool's password policy can also
            // require upper case, lower case, digits and symbols.
            if (password.Length < MinimumPasswordLength)
                throw new InvalidPasswordException("Password did not conform with policy: Password not long enough");
        }

        private static void CheckCode(string madeCode, DateTime made, TimeSpan life, string givenCode)
        {
            if (madeCode == null || (givenCode ?? "").Trim() != madeCode)
                throw new CodeMismatchException("Invalid verification code provided, please try again.");
            if (DateTime.UtcNow - made > life)
                throw new ExpiredCodeException("Invalid code provided, please request a code again.");
        }

        internal static void SignUp(string username, string password, List<AttributeType> attributes)
        {
            if (string.IsNullOrWhiteSpace(username))
                throw new InvalidParameterException("Username cannot be empty.");
            string email = null;
            foreach (var attribute in attributes ?? new List<AttributeType>())
                if (attribute.Name == "email")
                    email = attribute.Value;
            if (email != null && !Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                throw new InvalidParameterException("Invalid email address format.");
            CheckPassword(password);

            var code = Update(data =>
            {
                if (data.Users.ContainsKey(Key(username)))
                    throw new UsernameExistsException("An account with the given email already exists.");
                var user = new UserRecord { Username = username.Trim(), Email = email?.Trim(), Confirmed = false };
                SetPassword(user, password);
                user.ConfirmationCode = NewCode();
                user.ConfirmationCodeMade = DateTime.UtcNow;
                data.Users[Key(username)] = user;
                return user.ConfirmationCode;
            });
            Console.WriteLine($"[cognito stand-in] confirmation code for {username.Trim()}: {code}");
        }

        internal static void ResendConfirmationCode(string username)
        {
            var code = Update(data =>
            {
                var user = FindUser(data, username);
                if (user.Confirmed)
                    throw new InvalidParameterException("User is already confirmed.");
                user.ConfirmationCode = NewCode();
                user.ConfirmationCodeMade = DateTime.UtcNow;
                return user.ConfirmationCode;
            });
            Console.WriteLine($"[cognito stand-in] confirmation code for {username.Trim()}: {code}");
        }

        internal static void ConfirmSignUp(string username, string code)
        {
            Update(data =>
            {
                var user = FindUser(data, username);
                if (user.Confirmed)
                    throw new NotAuthorizedException("User cannot be confirmed. Current status is CONFIRMED, not UNCONFIRMED.");
                CheckCode(user.ConfirmationCode, user.ConfirmationCodeMade, ConfirmationCodeLife, code);
                user.Confirmed = true;
                user.ConfirmationCode = null;
                return true;
            });
        }

        internal static void ForgotPassword(string username)
        {
            var code = Update(data =>
            {
                var user = FindUser(data, username);
                // A reset code is issued here for any user, confirmed or not and with or without
                // an email, whereas Cognito sends one only to a verified email or phone number.
                user.ResetCode = NewCode();
                user.ResetCodeMade = DateTime.UtcNow;
                return user.ResetCode;
            });
            Console.WriteLine($"[cognito stand-in] password reset code for {username.Trim()}: {code}");
        }

        internal static void ConfirmForgotPassword(string username, string code, string newPassword)
        {
            Update(data =>
            {
                var user = FindUser(data, username);
                CheckCode(user.ResetCode, user.ResetCodeMade, ResetCodeLife, code);
                CheckPassword(newPassword);
                SetPassword(user, newPassword);
                user.ResetCode = null;
                return true;
            });
        }

        // Checks the password and hands out a new id token (kept in the file until it expires).
        internal static string LogIn(string username, string password)
        {
            return Update(data =>
            {
                var user = FindUser(data, username);
                if (password == null || Hash(user.PasswordSalt, password) != user.PasswordHash)
                    throw new NotAuthorizedException("Incorrect username or password.");
                // Cognito reports an unconfirmed user with UserNotConfirmedException; this stub
                // throws NotAuthorizedException instead. Because the password is checked first, a
                // wrong password for an unconfirmed user gives "Incorrect username or password."
                if (!user.Confirmed)
                    throw new NotAuthorizedException("User is not confirmed.");
                // The id token here is a random url-safe string that is only looked up in the
                // file, not a signed JWT as Cognito issues, so no claims can be read from it.
                var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                data.Tokens[token] = new TokenRecord { Username = Key(username), Expires = DateTime.UtcNow + TokenLife };
                return token;
            });
        }

        // The identity id of the user the id token belongs to: made once per user, then kept.
        internal static string GetIdentityId(string idToken, RegionEndpoint region)
        {
            return Update(data =>
            {
                if (idToken == null || !data.Tokens.TryGetValue(idToken, out var token) || !data.Users.TryGetValue(token.Username, out var user))
                    throw new Amazon.CognitoIdentity.Model.NotAuthorizedException("Invalid login token.");
                if (token.Expires < DateTime.UtcNow)
                    throw new Amazon.CognitoIdentity.Model.NotAuthorizedException("Invalid login token. Token expired: " + token.Expires.ToString("u"));
                if (user.IdentityId == null)
                    user.IdentityId = (region?.SystemName ?? "us-west-2") + ":" + Guid.NewGuid().ToString();
                return user.IdentityId;
            });
        }
    }
}

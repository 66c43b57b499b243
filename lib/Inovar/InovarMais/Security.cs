/*
 * Tracks failed sign-ins in two Ident tables keyed by the trimmed, lower-cased login.
 * TentativasFalhadas blocks a login for a time window once failures reach a limit, LoginSuspeito
 * counts failures toward the reCAPTCHA check, and a success deletes the row. InovarToken
 * serializes login, password and app to JSON and AES-encrypts it with key and IV both taken from
 * the SHA-256 of one shared string.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using InovarMais.Core.Shared;
using Newtonsoft.Json;

namespace InovarMais.Core.Ext
{
    /// <summary>Failed sign-ins per login: after MaxAttempts failures the login is blocked for MinutesToWait minutes.</summary>
    public static class FailedAttemptsManager
    {
        public class Config
        {
            public int MaxAttempts => Setting("FailedAttempts.MaxAttempts", 5);
            public int MinutesToWait => Setting("FailedAttempts.MinutesToWait", 15);
        }

        public static readonly Config C = new Config();

        /// <summary>
        /// Reads the setting on each call; a missing or non-numeric value gives the fallback.
        /// </summary>
        internal static int Setting(string key, int fallback) => int.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : fallback;

        public static bool IsBlocked(string login)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Tentativas, UltimaFalha FROM TentativasFalhadas WHERE Login = @p0", Key(login));
            if (rows.Rows.Count == 0) return false;
            var tentativas = Convert.ToInt32(rows.Rows[0]["Tentativas"]);
            var ultima = Convert.ToDateTime(rows.Rows[0]["UltimaFalha"]);
            // With the defaults, a fifth failure at 10:00 blocks the login until just before
            // 10:15; from 10:15 on it is open again, though the row stays.
            return tentativas >= C.MaxAttempts && ultima.AddMinutes(C.MinutesToWait) > DateTime.Now;
        }

        public static void RegisterLoginFailure(string login)
        {
            // A block that has run out starts a new count.
            Sql.Execute(BdItem.Ident,
                "INSERT INTO TentativasFalhadas (Login, Tentativas, UltimaFalha) VALUES (@p0, 1, @p1) " +
                "ON CONFLICT (Login) DO UPDATE SET Tentativas = CASE WHEN TentativasFalhadas.UltimaFalha < @p2 THEN 1 ELSE TentativasFalhadas.Tentativas + 1 END, UltimaFalha = @p1",
                Key(login), DateTime.Now, DateTime.Now.AddMinutes(-C.MinutesToWait));
        }

        public static void RegisterLoginSuccess(string login)
        {
            Sql.Execute(BdItem.Ident, "DELETE FROM TentativasFalhadas WHERE Login = @p0", Key(login));
        }

        /// <summary>
        /// Every query on both tables uses this key, so " Ana " and "ana" share one row and null
        /// becomes the empty login.
        /// </summary>
        internal static string Key(string login) => (login ?? "").Trim().ToLowerInvariant();
    }

    /// <summary>Failed sign-ins per session or user: a suspect one must pass the reCAPTCHA check.</summary>
    public class LogInManager
    {
        /// <summary>The base of the reset route's manager, which overrides ValidateRequest; the checks are the static members.</summary>
        public LogInManager(string login, Action onSuccess) { }

        protected virtual void ValidateRequest() { }

        public static int SuspectAfter => FailedAttemptsManager.Setting("LogIn.SuspectAfter", 3);

        public static bool IsSuspect(string login)
        {
            var value = Sql.Scalar(BdItem.Ident, "SELECT Falhas FROM LoginSuspeito WHERE Login = @p0", FailedAttemptsManager.Key(login));
            // No row means not suspect; with the default of 3, the third failure makes the login
            // suspect.
            return value != null && Convert.ToInt32(value) >= SuspectAfter;
        }

        public static void RegisterLoginFailure(string login)
        {
            // Unlike the block counter, this count never resets with time, only on a success.
            Sql.Execute(BdItem.Ident,
                "INSERT INTO LoginSuspeito (Login, Falhas) VALUES (@p0, 1) ON CONFLICT (Login) DO UPDATE SET Falhas = LoginSuspeito.Falhas + 1",
                FailedAttemptsManager.Key(login));
        }

        public static void RegisterLoginSuccess(string login)
        {
            Sql.Execute(BdItem.Ident, "DELETE FROM LoginSuspeito WHERE Login = @p0", FailedAttemptsManager.Key(login));
        }
    }
}

namespace InovarMais.Core.Auth
{
    /// <summary>The support sign-in token: user, password and application, AES-encrypted with a key derived from a shared value.</summary>
    public class InovarToken
    {
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Json.NET writes the enum as its number, so all aliases of one value come back as that
        /// same number.
        /// </summary>
        public AppItem App { get; set; }

        public static string Encrypt(string user, string pass, AppItem app, string key)
        {
            var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new InovarToken { Login = user, Password = pass, App = app }));
            using (var aes = Cipher(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static InovarToken Decrypt(string token, string key)
        {
            // The token must be Base64, and the key must be the same string Encrypt was given.
            var data = Convert.FromBase64String(token);
            using (var aes = Cipher(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                return JsonConvert.DeserializeObject<InovarToken>(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length)));
            }
        }

        private static Aes Cipher(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
                // The 32-byte SHA-256 of the key string makes an AES-256 key; a null key hashes as
                // the empty string.
                aes.Key = hash;
                var iv = new byte[16];
                // The IV is the hash's first 16 bytes, so one key and one payload always give the
                // same token.
                Array.Copy(hash, iv, 16);
                aes.IV = iv;
            }
            return aes;
        }
    }
}

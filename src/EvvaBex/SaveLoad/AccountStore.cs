/*
 * Keeps one signed-in account on disk between runs. Save writes its JSON to account.dat under the
 * user's application-data folder, Load reads it back and Clear deletes it. On Windows the bytes
 * pass through DPAPI with CurrentUser scope, so Load must run as the same Windows user that saved
 * the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace EvvaBex.SaveLoad
{
    public class AccountData
    {
        public string Username { get; set; } = "";
        public string Email    { get; set; } = "";
        public string Token    { get; set; } = "";
    }

    public static class AccountStore
    {
        /// <summary>
        /// Creates the folder on every call. Directory.CreateDirectory does nothing when the folder
        /// already exists, so a missing directory never stops a save.
        /// </summary>
        private static string GetPath()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaBex");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "account.dat");
        }

        public static void Save(AccountData data)
        {
            try
            {
                var json  = JsonSerializer.Serialize(data);
                // DPAPI exists only on Windows; elsewhere the file in the user's own folder holds
                // the JSON as it is.
                var bytes = OperatingSystem.IsWindows() ? ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser) : Encoding.UTF8.GetBytes(json);
                File.WriteAllBytes(GetPath(), bytes);
            }
            catch (Exception) { }
        }

        public static AccountData Load()
        {
            try
            {
                var path = GetPath();
                // A missing file, a record without a Token, and any read, unprotect or parse
                // failure all yield null. Callers should treat null as no stored account.
                if (!File.Exists(path)) return null;
                var bytes = File.ReadAllBytes(path);
                var json  = Encoding.UTF8.GetString(OperatingSystem.IsWindows() ? ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser) : bytes);
                var data  = JsonSerializer.Deserialize<AccountData>(json);
                if (data == null || string.IsNullOrEmpty(data.Token)) return null;
                return data;
            }
            catch { return null; }
        }

        public static void Clear()
        {
            try
            {
                var path = GetPath();
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception) { }
        }
    }
}

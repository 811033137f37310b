// Stand-in for Xamarin.Essentials.SecureStorage: as on Android, each value is kept encrypted (AES)
// with a key that the device's key store holds. Here the key store is a key file in the personal
// folder, and the encrypted values sit in a file of their own, apart from the plain preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object Sync = new object();

        static string Folder => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        static string StorePath => Path.Combine(Folder, "xamarin.essentials.securestorage.json");

        static Aes Cipher()
        {
            var keyPath = Path.Combine(Folder, "xamarin.essentials.keystore");
            var aes = Aes.Create();
            if (File.Exists(keyPath))
                aes.Key = File.ReadAllBytes(keyPath);
            else
                File.WriteAllBytes(keyPath, aes.Key);
            return aes;
        }

        static Dictionary<string, string> Load() => File.Exists(StorePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StorePath))
            : new Dictionary<string, string>();

        static void Save(Dictionary<string, string> values) =>
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(values, Formatting.Indented));

        public static Task<string> GetAsync(string key)
        {
            lock (Sync)
            {
                if (!Load().TryGetValue(key, out var stored))
                    return Task.FromResult<string>(null);
                // A stored value is the Base64 of a 16-byte IV followed by AES ciphertext in the
                // default CBC mode; Xamarin.Essentials on recent Android versions uses AES-GCM
                // instead.
                var data = Convert.FromBase64String(stored);
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                using (var aes = Cipher())
                using (var decryptor = aes.CreateDecryptor(aes.Key, iv))
                    return Task.FromResult(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length)));
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Sync)
            {
                var values = Load();
                using (var aes = Cipher())
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    var sealedValue = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var data = new byte[aes.IV.Length + sealedValue.Length];
                    aes.IV.CopyTo(data, 0);
                    sealedValue.CopyTo(data, aes.IV.Length);
                    values[key] = Convert.ToBase64String(data);
                }
                Save(values);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The result tells whether the key was present; unlike Xamarin.Essentials, this stub has
        /// no RemoveAll.
        /// </summary>
        public static bool Remove(string key)
        {
            lock (Sync)
            {
                var values = Load();
                var removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }
    }
}

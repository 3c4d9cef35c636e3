// Stand-in for the maker's shared library ZalriLio.SQL.Shared: the per-user encryption behind
// XMLSerializeFormatter.WriteEncrypted. A value is encrypted with AES-256 (CBC, a fresh random IV
// each time) under a random key made once per user and kept in that user's local application data
// folder, readable by that user only. Another user, or another machine, cannot read it back.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ZalriLio.SQL.Shared
{
    internal static class UserKeyCipher
    {
        private const int KeySize = 32;
        private static readonly object sync = new object();
        private static byte[] key;

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        /// <summary>The key file: ZalriLio/SerializeFormatter.key in the user's local application data.</summary>
        internal static string KeyFilePath
        {
            get
            {
                return Path.Combine(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "ZalriLio"), "SerializeFormatter.key");
            }
        }

        internal static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        internal static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] GetKey()
        {
            lock (sync)
            {
                if (key != null)
                    return key;

                string path = KeyFilePath;
                if (File.Exists(path))
                {
                    key = File.ReadAllBytes(path);
                    if (key.Length != KeySize)
                        throw new CryptographicException("The user's key file " + path + " is damaged.");
                    return key;
                }

                byte[] newKey = new byte[KeySize];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(newKey);

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // CreateNew: if another process made the key meanwhile, its key is used instead.
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    {
                        // On Unix the file is made readable by its owner only (0600) before the
                        // key goes in; on Windows the profile folder is already the user's own.
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                            chmod(path, Convert.ToInt32("600", 8));
                        stream.Write(newKey, 0, newKey.Length);
                    }
                    key = newKey;
                }
                catch (IOException)
                {
                    if (!File.Exists(path))
                        throw;
                    key = File.ReadAllBytes(path);
                }
                return key;
            }
        }
    }
}

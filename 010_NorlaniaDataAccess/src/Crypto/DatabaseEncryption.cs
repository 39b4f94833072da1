/*
 * Holds the database's AES key and encrypts and decrypts strings with it. Configure must run
 * first: it reads the key from the first non-deleted DatabaseEncryption row, or else creates a
 * random 32-byte key and inserts it. Until then, Encrypt and Decrypt throw
 * InvalidOperationException from CreateAes. Instance shares one object built on
 * DataCommandFactory.Instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Norlania.DataAccess.DataCommands;

namespace Norlania.DataAccess.Crypto
{
    /// <summary>
    /// The key with which sensitive values are stored encrypted in the program's database. It is
    /// kept in the table DatabaseEncryption of that database, so every workstation on it shares it.
    /// </summary>
    public class DatabaseEncryption
    {
        private readonly DataCommandFactoryBase _factory;
        private byte[] _key;

        public static DatabaseEncryption Instance { get; } = new DatabaseEncryption(DataCommandFactory.Instance);

        public DatabaseEncryption(DataCommandFactoryBase factory)
        {
            _factory = factory;
        }

        public bool IsConfigured => _key != null;

        /// <summary>Loads the key of the current database, and makes and stores one when it has none yet.</summary>
        public void Configure()
        {
            using (IDbSelectCommand select = _factory.GetSelectDataCommand())
            {
                select.TableName = "DatabaseEncryption";
                select.AddField("DatabaseEncryptionKey");
                select.Where.AddWhere("DatabaseEncryptionIsDeleted", false);
                select.Execute();
                // Only the first row read is used; the key is stored there as base64.
                if (select.Read())
                {
                    _key = Convert.FromBase64String(select.GetString("DatabaseEncryptionKey"));
                    return;
                }
            }
            // 32 bytes give a 256-bit AES key.
            byte[] key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            using (IDbInsertCommand insert = _factory.GetInsertDataCommand())
            {
                insert.TableName = "DatabaseEncryption";
                insert.AddValue("DatabaseEncryptionGUID", Guid.NewGuid());
                insert.AddValue("DatabaseEncryptionKey", Convert.ToBase64String(key));
                insert.AddValue("DatabaseEncryptionIsDeleted", false);
                insert.Execute();
            }
            // The key is set only after the insert has run, so a failing insert leaves
            // IsConfigured false.
            _key = key;
        }

        /// <summary>AES-256 with a fresh IV in front of the cipher text, as base64.</summary>
        public string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (var output = new MemoryStream())
            {
                // A fresh IV on each call makes equal plain texts encrypt differently; Decrypt
                // reads the IV back from the first block.
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block and closes output,
                // whose ToArray still returns its bytes. For example, empty or null text gives a
                // 16-byte IV plus one 16-byte padding block: 32 bytes, or 44 base64 characters.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV and the rest is the
                // cipher text; data shorter than 16 bytes makes Array.Copy throw.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private Aes CreateAes()
        {
            if (_key == null)
            {
                throw new InvalidOperationException("De databaseversleuteling is nog niet ingesteld; roep eerst Configure aan.");
            }
            Aes aes = Aes.Create();
            aes.Key = _key;
            return aes;
        }
    }
}

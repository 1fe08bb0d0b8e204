// Stand-in for the third-party EncryptionClassLibrary (not served by any registry): symmetric
// encryption of text with System.Security.Cryptography's Rijndael.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionClassLibrary.Encryption
{
    public class Data
    {
        public byte[] Bytes = new byte[0];

        public Data()
        {
        }

        public Data(string text)
        {
            Bytes = Encoding.UTF8.GetBytes(text);
        }

        public string Base64
        {
            get { return Convert.ToBase64String(Bytes); }
            set { Bytes = Convert.FromBase64String(value); }
        }

        public string ToBase64()
        {
            return Base64;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(Bytes);
        }
    }

    public class Symmetric
    {
        public enum Provider { Rijndael }

        // With the default vector one text and key always give the same ciphertext.
        private static readonly byte[] DefaultInitializationVector = Encoding.ASCII.GetBytes("OutlookToFM-IV16");
        private readonly bool useDefaultInitializationVector;

        public Symmetric(Provider provider, bool useDefaultInitializationVector)
        {
            this.useDefaultInitializationVector = useDefaultInitializationVector;
        }

        public Data Encrypt(Data data, Data key)
        {
            return Transform(data, key, true);
        }

        public Data Decrypt(Data encryptedData, Data key)
        {
            return Transform(encryptedData, key, false);
        }

        private Data Transform(Data data, Data key, bool encrypt)
        {
            using (Rijndael rijndael = Rijndael.Create())
            {
                // The key text is cut or zero-padded to the nearest legal key size (16, 24 or 32 bytes).
                byte[] keyBytes = new byte[key.Bytes.Length <= 16 ? 16 : key.Bytes.Length <= 24 ? 24 : 32];
                Array.Copy(key.Bytes, keyBytes, Math.Min(key.Bytes.Length, keyBytes.Length));
                rijndael.Key = keyBytes;
                if (useDefaultInitializationVector)
                    rijndael.IV = DefaultInitializationVector;
                ICryptoTransform transform = encrypt ? rijndael.CreateEncryptor() : rijndael.CreateDecryptor();
                Data result = new Data();
                result.Bytes = transform.TransformFinalBlock(data.Bytes, 0, data.Bytes.Length);
                return result;
            }
        }
    }
}

/*
 * Derives values from the MAC address of the first active non-loopback network adapter and uses
 * them to decrypt a Base64 AES payload. GetMacAddress feeds GenerateCommonKey, which turns a
 * SHA-256 of the MAC string into hex. GenerateAesKey and GenerateIV then hash that same hex string
 * again, with SHA-256 and with MD5, to get a 32-byte key and a 16-byte IV. Every value is
 * recomputed from the adapter list on each call. A payload therefore decrypts only where the same
 * adapter comes first, and the key and the IV come from separate scans.
 */
using Dratanor.Authentication.Model;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Dratanor.SS.InsightVM
{
    internal static class DecryptionEngine
    {
        /// <summary>
        /// Returns the uppercase hex SHA-256 of the common key, which is itself a hex hash, so the
        /// MAC is hashed twice. It gives an empty string when no MAC is found and null when any
        /// step throws.
        /// </summary>
        public static string GenerateMachineKey()
        {
            string resp = string.Empty;            
            try
            {
                string resolvedKey = GenerateCommonKey();

                if (!string.IsNullOrEmpty(resolvedKey))
                {
                    resp = ComputeHash(resolvedKey);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return resp;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input and writes each of the 32 bytes as two uppercase hex
        /// digits, so the result is always 64 characters; a byte 0x0A becomes "0A".
        /// </summary>
        private static string ComputeHash(string input)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = sha256Hash.ComputeHash(bytes);

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("X2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Returns null when no adapter qualifies or its address has no bytes, so the public
        /// generators return null or empty instead of hashing nothing.
        /// </summary>
        private static string GenerateCommonKey()
        {
            string macAddress = GetMacAddress();
            if (!string.IsNullOrEmpty(macAddress))
            {                
                return ComputeHash(macAddress);
            }
            return null;
        }

        private static string GetMacAddress()
        {
            // Iterate through the network interfaces to find the first active non-loopback adapter.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes the first match in enumeration order, so adding or enabling an adapter can
                // change which MAC is used and therefore the derived key.
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    // Get the physical (MAC) address.
                    byte[] macAddressBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                    // Bytes 00, 1A, 2B print as "00:1A:2B"; an adapter without a physical address
                    // yields an empty string, not null.
                    return string.Join(":", macAddressBytes.Select(b => b.ToString("X2")));
                }
            }
            return null;
        }

        public static byte[] GenerateAesKey()
        {
            string combinedMACHash = GenerateCommonKey();
            byte[] resolvedKey;

            if (!string.IsNullOrEmpty(combinedMACHash))
            {
                // Convert the input strings into a byte array.  
                byte[] combinedMACbyte = Encoding.UTF8.GetBytes(combinedMACHash);

                using (SHA256 sha256Hash = SHA256.Create())
                {
                    // SHA-256 of the 64-character hex string gives 32 bytes, the size of a 256-bit
                    // AES key.
                    resolvedKey = sha256Hash.ComputeHash(combinedMACbyte);
                }
            }
            else
            {
                return null;
            }

            return resolvedKey;
        }

        public static byte[] GenerateIV()
        {
            string combinedMACHash = GenerateCommonKey();
            byte[] IVByte;

            if (!string.IsNullOrEmpty(combinedMACHash))
            {
                // Convert the input strings into a byte array.  
                byte[] combinedMACbyte = Encoding.UTF8.GetBytes(combinedMACHash);

                // Create an MD5 hash of the input.  
                using (MD5 md5Hash = MD5.Create())
                {
                    // MD5 gives 16 bytes, which matches the AES block size the IV must have.
                    IVByte = md5Hash.ComputeHash(combinedMACbyte);
                }
            }
            else
            {
                return null;
            }

            return IVByte;
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding, so a wrong key or IV normally surfaces as
        /// a CryptographicException during ReadToEnd, and invalid Base64 throws FormatException;
        /// neither is caught here.
        /// </summary>
        public static string DecryptBytesToJson_Aes(string cipherText, byte[] key, byte[] iv)
        {            
            // Create an Aes object  
            using (Aes aesAlg = Aes.Create())
            {
                // The key must be 16, 24 or 32 bytes and the IV 16 bytes, otherwise these setters
                // throw.
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create a decryptor to perform the stream transform.  
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream mStream = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader stream = new StreamReader(cStream))
                        {
                            return stream.ReadToEnd();
                        }
                    }
                }
            }
        }        
    }
}

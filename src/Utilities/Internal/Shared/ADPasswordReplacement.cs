using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Contians helper-methods for hashing and encrypting clear text using the <see cref="ADPasswordReplacement"/>.
    /// </summary>
    internal static class ADPasswordReplacement
    {
        /// <summary>
        /// The marker byte placed at the start of the combined data
        /// </summary>
        private const byte Marker1 = 27;

        /// <summary>
        /// The marker byte placed after the salt length in the combined data
        /// </summary>
        private const byte Marker2 = 76;

        /// <summary>
        /// Generates a hash for the plain text passed in given a string and <see cref="ADPasswordReplacement"/> passed in.
        /// It appends the obtained hash to <see cref="Marker1"/> <- Length of salt-> <see cref="Marker2"/> < -Length of Hash->
        /// and returns that to the caller. 
        /// </summary>
        /// <param name="plainTextToHash">The string to hash.</param>
        /// <param name="groupsMembership">The contents of this hashset are hashed to the result, and then decryptable on the other end because the salt and salted hash is the encryption key.</param>
        /// <returns>Returns the obtained hash for the plain text passed in given a string and <see cref="ADPasswordReplacement"/>, appended with lengths and markers to that.</returns>
        public static string Generate(string plainTextToHash, HashSet<string> groupsMembership)
        {
            // generate salt
            byte[] salt = new byte[24];
            // The salt is random per call, so the same password never gives the same string twice.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }

            byte[] hashAndSalt = CreateSaltedHashBytes(salt, plainTextToHash);

            // Encrypt the groups and append it to the end of the hashAndSalt
            byte[] encryptedGroups = new byte[0];
            // With no groups, the groups length field is zero and nothing is appended.
            if (groupsMembership.Any())
            {
                string groupsAsString = string.Join("|", groupsMembership);
                using (Aes aes = Aes.Create())
                {
                    // The key and IV come from the salt and salted hash. Whoever can recompute the
                    // hash from the password can decrypt the groups.
                    CreateEncryptionIvAndKey(salt, hashAndSalt, out var IV, out var key);
                    ICryptoTransform encryptor = aes.CreateEncryptor(key, IV);
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(groupsAsString);
                            }

                            // The array is read after the StreamWriter is disposed, which flushes
                            // the final padded block into msEncrypt.
                            encryptedGroups = msEncrypt.ToArray();
                        }
                    }
                }
            }

            // The length fields are written in the machine's native byte order and read back with
            // BitConverter, so both ends must share the same endianness.
            byte[] saltLength = BitConverter.GetBytes(salt.Length);
            byte[] hashLength = BitConverter.GetBytes(hashAndSalt.Length);
            byte[] encryptedGroupsLength = BitConverter.GetBytes(encryptedGroups.Length);

            // 1 byte for *, 4 bytes for int32 for salt length, 1 byte for L, 4 bytes for int32 for hash length, 4 bytes for int32 for groups membership length
            byte[] combinedBytes = new byte[1 + 4 + 1 + 4 + 4 + salt.Length + hashAndSalt.Length + encryptedGroups.Length];
            // Layout: marker at 0, salt length at 1-4, marker at 5, hash length at 6-9, groups
            // length at 10-13, then the salt, hash and groups from offset 14. With a 24-byte salt
            // and a 48-byte hash, the group bytes start at 86.
            combinedBytes[0] = Marker1;  // Marker1 1 call it *
            Buffer.BlockCopy(saltLength, 0, combinedBytes, 1, 4);
            combinedBytes[5] = Marker2; // Marker2 1 call it L
            Buffer.BlockCopy(hashLength, 0, combinedBytes, 6, 4);

            // Save the length of the encrypted groups
            Buffer.BlockCopy(encryptedGroupsLength, 0, combinedBytes, 10, 4);

            // Then the salt
            Buffer.BlockCopy(salt, 0, combinedBytes, 14, salt.Length);

            // Copy the hash and salt into the final structure
            Buffer.BlockCopy(hashAndSalt, 0, combinedBytes, 14 + salt.Length, hashAndSalt.Length);

            // Finally copy the optional encrypted groups at the very end
            if (encryptedGroups.Any())
            {
                Buffer.BlockCopy(encryptedGroups, 0, combinedBytes, 14 + salt.Length + hashAndSalt.Length, encryptedGroups.Length);
            }

            return Convert.ToBase64String(combinedBytes);
        }

        /// <summary>
        /// Given a string and an already hashed string, this method will generate a hash of the plainText passed in using the
        /// algorithm, Marker sizes and salt from the hashToMatch and compare the resulting hash for equality.
        /// </summary>
        /// <param name="plainTextToValidate">The string to hash and validate with.</param>
        /// <param name="hashToMatch">The already hashed string.</param>
        /// <param name="groupsMembership">The contents decrypted from this hash, if the result if <see cref="ADPasswordReplacementValidationResult.Success"/>. Possibly empty hashset if not (or there was none).</param>
        /// <returns>True if the hash of the plain text passed in using the
        ///     algorithm, Marker sizes and salt from the hashToMatch matches it. False if not.</returns>
        public static ADPasswordReplacementValidationResult Validate(string plainTextToValidate, string hashToMatch, out HashSet<string> groupsMembership)
        {
            groupsMembership = null;

            try
            {
                byte[] allBytes = Convert.FromBase64String(hashToMatch);
                // Fourteen bytes is the fixed header size; shorter input cannot hold the markers
                // and lengths.
                if (allBytes.Length < 14)
                {
                    return ADPasswordReplacementValidationResult.UnsupportedData;
                }

                if (allBytes[0] != Marker1 || allBytes[5] != Marker2)
                {
                    return ADPasswordReplacementValidationResult.UnsupportedData;
                }

                int saltLength = BitConverter.ToInt32(allBytes, 1);
                int hashLength = BitConverter.ToInt32(allBytes, 6);
                int encryptedGroupsLength = BitConverter.ToInt32(allBytes, 10);

                // The three lengths must exactly cover the data after the header. This rejects
                // truncated or padded input before any copy is made.
                if (!(saltLength >= 0 && hashLength >= 0 && encryptedGroupsLength >= 0 && saltLength + hashLength + encryptedGroupsLength == allBytes.Length - 14))
                {
                    return ADPasswordReplacementValidationResult.UnsupportedData;
                }

                byte[] salt = new byte[saltLength];
                Buffer.BlockCopy(allBytes, 14, salt, 0, saltLength);
                byte[] saltedHashForComparison = CreateSaltedHashBytes(salt, plainTextToValidate);

                // Verify that the hash matches
                byte[] hashToCompare = new byte[hashLength];
                Buffer.BlockCopy(allBytes, 14 + saltLength, hashToCompare, 0, hashToCompare.Length);
                // SequenceEqual also fails when the stored hash length differs from the 48-byte
                // SHA-384 output.
                if (!saltedHashForComparison.SequenceEqual(hashToCompare))
                {
                    return ADPasswordReplacementValidationResult.Failure;
                }

                // From here on, a success result always carries a non-null set; on failure or
                // unsupported data the set stays null.
                groupsMembership = new HashSet<string>();

                // If the hash compares and we have groups encrypted let's try to decrypt it so the caller can make use of it
                if (encryptedGroupsLength > 0)
                {
                    byte[] encryptedGroupsByteArray = new byte[encryptedGroupsLength];
                    Buffer.BlockCopy(allBytes, 14 + saltLength + hashLength, encryptedGroupsByteArray, 0, encryptedGroupsLength);

                    // A decryption failure still returns Success, with an empty group set.
                    try
                    {
                        using (Aes aes = Aes.Create())
                        {
                            CreateEncryptionIvAndKey(salt, saltedHashForComparison, out var IV, out var Key);
                            ICryptoTransform encryptor = aes.CreateDecryptor(Key, IV);
                            using (MemoryStream msEncrypt = new MemoryStream(encryptedGroupsByteArray))
                            {
                                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Read))
                                {
                                    using (StreamReader swEncrypt = new StreamReader(csEncrypt))
                                    {
                                        string commaSeparatedGroups = swEncrypt.ReadToEnd();
                                        // Groups are joined with '|', so a group name that
                                        // contains '|' comes back split into two entries.
                                        groupsMembership.UnionWith(commaSeparatedGroups.Split('|'));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                return ADPasswordReplacementValidationResult.Success;
            }
            catch (Exception)
            {
                return ADPasswordReplacementValidationResult.UnsupportedData;
            }
        }

        /// <summary>
        /// Creates the salted and hashed bytes given a string and the salt.
        /// The salt bytes are copied at the beginning of the array prior to hashing which generates an array of hash of length 48 bytes.
        /// </summary>
        private static byte[] CreateSaltedHashBytes(byte[] salt, string plainText)
        {
            // There are several hash algorithm options you could use http://msdn.microsoft.com/en-us/library/sky7k02f.aspx
            using (HashAlgorithm hashAlgo = SHA384.Create())
            {
                // Encoding.Unicode is UTF-16LE. Generate and Validate must use the same encoding,
                // or no hash will match.
                byte[] plainTextBytes = Encoding.Unicode.GetBytes(plainText);

                // Create a new array
                byte[] saltedClearText = new byte[salt.Length + plainTextBytes.Length];

                // Copy in the salt and plain text bytes to the array
                Buffer.BlockCopy(salt, 0, saltedClearText, 0, salt.Length);
                Buffer.BlockCopy(plainTextBytes, 0, saltedClearText, salt.Length, plainTextBytes.Length);

                // We want to make sure this isn't left hanging around
                Array.Clear(plainTextBytes, 0, plainTextBytes.Length);

                // Hash the buffer
                byte[] hashOfSaltedClearText = hashAlgo.ComputeHash(saltedClearText);

                // Once we have the hash, we don't need this temp.
                Array.Clear(saltedClearText, 0, saltedClearText.Length);

                return hashOfSaltedClearText;
            }
        }

        private static void CreateEncryptionIvAndKey(byte[] salt, byte[] saltedHash, out byte[] iv, out byte[] key)
        {
            iv = new byte[16];
            key = new byte[16];

            // With a salt of at least 20 bytes, the IV is salt bytes 4-19; with the 24-byte salt
            // from Generate, that is those 16 bytes.
            if (salt.Length >= 20)
            {
                Buffer.BlockCopy(salt, 4, iv, 0, iv.Length);
            }
            else
            {
                Buffer.BlockCopy(salt, 0, iv, 0, Math.Min(iv.Length, salt.Length));
            }

            // Take the last 8 bytes of the salt and put them in the beginning of the key
            if (salt.Length >= 8)
            {
                // For the 24-byte salt, key bytes 0-7 are salt bytes 16-23, so they overlap the IV
                // by four bytes.
                Buffer.BlockCopy(salt, (salt.Length - 8), key, 0, 8);
            }
            else
            {
                Buffer.BlockCopy(salt, 0, key, 0, salt.Length);
            }

            // Take the first 8 bytes of the hash and put them at the end of the encryption key
            if (saltedHash.Length >= 8)
            {
                // Key bytes 8-15 are the first 8 bytes of the SHA-384 hash, giving a 16-byte
                // AES-128 key.
                Buffer.BlockCopy(saltedHash, 0, key, 8, 8);
            }
            else
            {
                Buffer.BlockCopy(saltedHash, 0, key, 8, saltedHash.Length);
            }

            // Done, key is 16 bytes
        }
    }
}

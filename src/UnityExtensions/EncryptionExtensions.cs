/*
 * Turns a string into Base64 text with TripleDES and back, and Decrypt reverses the layout Encrypt
 * writes. Encrypt picks one random nonzero salt byte and hashes SecurityKey plus that byte with
 * SHA-1. It keeps the first 16 hash bytes as the key and stores the salt before the ciphertext and
 * the IV and its length after it. Decrypt reads the salt back to rebuild the same key. Failures
 * leave both methods as an EncryptionException.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityExtensions
{
    public static class EncryptionExtensions
    {
        // Key
        private static readonly string SecurityKey = "SECURITY_KEY_PLACEHOLDER";

        /// <summary>
        /// Encrypt using the 3DES algorithm and return a Base64 string.
        /// </summary>
        /// <param name="toEncrypt">The string to encrypt</param>
        public static string Encrypt(this string toEncrypt)
        {
            // Output layout is [salt][ciphertext][IV][IV length]; e.g. 5 UTF-8 bytes pad to one
            // 8-byte block, giving 1 + 8 + 8 + 1 = 18 bytes and 24 Base64 characters.
            string result = string.Empty;
            try
            {
                // Step 1. Prepare the key hash and the text bytes
                byte[] saltedHash = null;
                // GetBytes runs before the checks below, so a null string already fails here and
                // surfaces with the EncryptionFailure code; an empty string reaches ValidateInput.
                byte[] textBytes = Encoding.UTF8.GetBytes(toEncrypt);

                // Step 2. Make sure both vals are valid
                ValidateInput(toEncrypt);
                ValidateInput(SecurityKey);

                // Step 3. Generate a salt
                //Initialize a salt.
                byte[] salt = new byte[1];

                //Allocate a cryptographic service provider.
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                //Generate the salt.
                rng.GetNonZeroBytes(salt);

                // Step 4. Create salted key for decryption
                //To add the salt, convert the key to a byte array.
                byte[] saltedKeyBytes = Encoding.UTF8.GetBytes(SecurityKey);

                //Copy the key bytes to the salted key bytes starting at 
                //position 0.
                byte[] saltedBytes = new byte[saltedKeyBytes.Length + 1];

                // The salt changes per call and is one of 255 nonzero values, so encrypting the
                // same text twice usually gives different output.
                Buffer.BlockCopy(saltedKeyBytes, 0, saltedBytes, 0,
                    saltedKeyBytes.Length);

                //Put the salt byte at the last position of the salted key bytes.
                saltedBytes[saltedBytes.Length - 1] = salt[0];

                // Step 5. Hash the key
                //Allocate an SHA-1 hash object.
                SHA1CryptoServiceProvider hashService = new SHA1CryptoServiceProvider();

                //Hash and return the salted key.
                saltedHash = hashService.ComputeHash(saltedBytes);

                // Step 6. Hashlength must be 16: Resize here
                // This is required because the TripleDES encryptor we are using
                // requires a 128 bit key to work
                Array.Resize(ref saltedHash, 16);

                // Step 7. Release the hash object
                hashService.Clear();

                // Step 8. Create Triple DES encryptor
                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                // SHA-1 yields 20 bytes and the resize above keeps the first 16, which TripleDES
                // takes as a 16-byte key.
                tripleDes.Key = saltedHash;
                // TripleDES has an 8-byte block, so the generated IV is 8 bytes and the trailing
                // length byte written below is 8.
                tripleDes.GenerateIV();

                // Step 9. Save IV for return
                // Save a reference to the IV used. It is required by the decryptor
                // so it needs to be appended to the end of the result array
                byte[] iv = tripleDes.IV;

                // ECB mode
                tripleDes.Mode = CipherMode.ECB;

                // PKCS7 padding
                tripleDes.Padding = PaddingMode.PKCS7;

                // Create encryptor to transform the text
                ICryptoTransform encryptor = tripleDes.CreateEncryptor();

                // Transform the text
                byte[] encrypted = encryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);

                // Combine encrypted bytes with salt [1] and IV [n]
                byte[] encryptedBytes = new byte[1 + encrypted.Length + iv.Length + 1];

                // Add salt
                Buffer.BlockCopy(salt, 0, encryptedBytes, 0, salt.Length);

                // Copy encrypted bytes
                Buffer.BlockCopy(encrypted, 0, encryptedBytes, 1, encrypted.Length);

                // Append IV bytes.
                Buffer.BlockCopy(iv, 0, encryptedBytes, encrypted.Length + 1, iv.Length);

                // Append IV length.
                encryptedBytes[encryptedBytes.Length - 1] = (byte)(iv.Length);

                // Release the crypto service object
                tripleDes.Clear();

                // Return the encrypted data
                result = Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
            }
            catch (Exception e)
            {
                // Everything thrown in the try, including ValidateInput's InvalidInputValues
                // exception, is caught and rethrown here with the EncryptionFailure code and the
                // caught exception passed along.
                throw new EncryptionException(EncryptionException.Code.EncryptionFailure, e, MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Decrypt this string using the 3DES algorithm
        /// </summary>
        /// <param name="cipherString">The string to be decrypted</param>
        public static string Decrypt(this string cipherString)
        {
            // The positions read below come from the first and last bytes of the decoded input.
            string plainText = string.Empty;
            try
            {
                // Step 1. Prepare the key hash
                byte[] saltedHash = null;

                // Step 2. Get encrypted bytes from the string
                // Convert the encrypted string to a byte array
                byte[] encryptedBytes = Convert.FromBase64String(cipherString);

                // Step 3. Make sure both vals are valid
                ValidateInput(cipherString);
                // FromBase64String runs before these checks, so null or non-Base64 input fails
                // there and surfaces as DecryptionFailure.
                ValidateInput(SecurityKey);

                // Step 4. Obtain salt [byte 0]
                // Extract salt (first byte) and save it as a byte
                byte salt = encryptedBytes[0];

                // Step 5. Obtain IV length [last byte]
                // Extract the length of the IV
                byte ivLength = encryptedBytes[encryptedBytes.Length - 1];

                // Step 6. Obtain IV
                // Extract the IV bytes from the end of the encrypted bytes
                byte[] iv = new byte[(int)ivLength];

                // ivBlockIndex counts back from the end past the length byte and the IV: with 18
                // bytes and ivLength 8 the IV is copied from index 9, and the ciphertext below is
                // 18 - 8 - 2 = 8 bytes starting at index 1.
                int ivBlockIndex = ivLength + 1;

                Buffer.BlockCopy(encryptedBytes, encryptedBytes.Length - ivBlockIndex,
                    iv, 0, (int)ivLength);

                //Step 7. Obtain encrypted text
                // Extract encrypted text
                byte[] encryptedText = new byte[encryptedBytes.Length - ivLength - 1 - 1];
                Buffer.BlockCopy(encryptedBytes, 1, encryptedText, 0, encryptedText.Length);

                // Step 8. Obtain hash for decryption
                //To add the salt, convert the key to a byte array.
                byte[] saltedKeyBytes = Encoding.UTF8.GetBytes(SecurityKey);

                //Copy the key bytes to the salted key bytes starting at 
                //position 0.
                byte[] saltedBytes = new byte[saltedKeyBytes.Length + 1];

                Buffer.BlockCopy(saltedKeyBytes, 0, saltedBytes, 0,
                    saltedKeyBytes.Length);

                //Put the salt byte at the last position of the salted key bytes.
                saltedBytes[saltedBytes.Length - 1] = salt;

                // Step 9. Hash the key
                //Allocate an SHA-1 hash object.
                SHA1CryptoServiceProvider hashService = new SHA1CryptoServiceProvider();

                //Hash and return the salted key.
                saltedHash = hashService.ComputeHash(saltedBytes);

                // Step 10. Hashlength must be 16: Resize here
                // This is required because the TripleDES encryptor we are using
                // requires a 128 bit key to work
                Array.Resize(ref saltedHash, 16);

                // Step 11. Release the hash object
                hashService.Clear();

                // Step 12. Create 3DES decryptor
                TripleDESCryptoServiceProvider decryptor = new TripleDESCryptoServiceProvider();
                // The key is rebuilt from the stored salt exactly as in Encrypt, so decrypting
                // needs output of Encrypt under the same SecurityKey; a different key or altered
                // bytes usually fail the PKCS7 padding check and end as DecryptionFailure.
                decryptor.Key = saltedHash;
                decryptor.IV = iv;

                // ECB mode
                decryptor.Mode = CipherMode.ECB;

                // PKCS7 padding
                decryptor.Padding = PaddingMode.PKCS7;

                // Create decryptor
                ICryptoTransform crypto = decryptor.CreateDecryptor();

                // Decrypt the data
                byte[] decrypted = crypto.TransformFinalBlock(encryptedText, 0, encryptedText.Length);

                // Release the service object
                decryptor.Clear();

                // return the Clear decrypted TEXT
                plainText = Encoding.UTF8.GetString(decrypted);
            }
            catch (Exception e)
            {
                // As in Encrypt, every failure, ValidateInput's included, leaves with the
                // DecryptionFailure code.
                throw new EncryptionException(EncryptionException.Code.DecryptionFailure, e, MethodBase.GetCurrentMethod());
            }

            return plainText;
        }

        // Validate the input
        private static bool ValidateInput(string inputValue)
        {
            // Null and empty both count as invalid and throw; callers never read the true return
            // value.
            bool result = string.IsNullOrEmpty(inputValue);
            if (result)
            {
                throw new EncryptionException(EncryptionException.Code.InvalidInputValues, MethodBase.GetCurrentMethod());
            }

            return !result;
        }
    }
}

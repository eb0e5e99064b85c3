/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, using a key and IV chosen
 * from the shared ENCRYPTION_KEY_IV_MAP by a timestamp. The web-request methods reduce the
 * timestamp modulo the map size to pick an entry. They turn that entry's key string into UTF-8
 * bytes and its Base64 value into IV bytes, then hand the pair to EncryptData or DecryptData.
 * Encryption and decryption pick the same entry only when given the same timestamp. Errors inside
 * the cipher methods are logged and come back as a null result rather than an exception.
 * GenerateKey creates a fresh random key and IV pair as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class EncryptionUtil
{
    /// <summary>
    /// The index is the entry's position in the map's enumeration order. For example, with 4
    /// entries and ts 10, keyID is 10 % 4 = 2, so the third entry is used. The key string's UTF-8
    /// length must be a legal AES key size (16, 24 or 32 bytes), and the IV must decode to 16
    /// bytes. Otherwise setting them in EncryptData throws, and that exception is logged there and
    /// turned into null.
    /// </summary>
    public static byte[] EncryptWebRequests(string dataToEncrypt, long ts)
    {
        // If the map is empty, the modulo below divides by zero and throws DivideByZeroException,
        // which nothing in this method catches.
        var noOfKeysAvailable = PSConstants.ENCRYPTION_KEY_IV_MAP.Count;
        // Calculate which index of key map to get
        var keyID = ts % noOfKeysAvailable;

        if (keyID >= noOfKeysAvailable)
        {
            PSGameUtil.LoggerError(nameof(EncryptionUtil),
                $"Encrypt keyID: {keyID} provided is greater than noOfKeys: {noOfKeysAvailable}");
            return null;
        }

        // Get the item at current index from all keys map
        var keyPair = PSConstants.ENCRYPTION_KEY_IV_MAP.ElementAt((int) keyID);

        byte[] iv;
        // An IV that is not valid Base64 is logged and gives null, the same result as a failure
        // inside EncryptData.
        try
        {
            iv = Convert.FromBase64String(keyPair.Value);
        }
        catch (FormatException ex)
        {
            PSGameUtil.LoggerError(nameof(EncryptionUtil), $"Encrypt keyID: {keyID} has an IV that is not Base64: {ex.Message}");
            return null;
        }

        // Initialize keys and send back to description
        var exportKeyMap = new KeyValuePair<byte[], byte[]>(Encoding.UTF8.GetBytes(keyPair.Key),
            iv);

        return EncryptData(dataToEncrypt, exportKeyMap);
    }

    /// <summary>
    /// Returns only the ciphertext, with no IV prepended. Its length is the UTF-8 length of the
    /// text rounded up to the next multiple of 16, because PKCS7 always adds 1 to 16 bytes. For
    /// example, 20 bytes become 32, and 16 bytes also become 32.
    /// </summary>
    public static byte[] EncryptData(string dataToEncrypt, KeyValuePair<byte[], byte[]> keyIValuePair)
    {
        byte[] encryptedByteData = null;
        try
        {
            using (AesManaged aesAlg = new AesManaged())
            {
                // Set Symmetric Algorithm
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.Key = keyIValuePair.Key;
                aesAlg.IV = keyIValuePair.Value;

                // Create a encryptor
                ICryptoTransform encryptor = aesAlg.CreateEncryptor();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // The writer must be disposed before ToArray is called. Disposing it
                        // flushes and closes the CryptoStream, which writes the final padded
                        // block; reading any earlier would leave that block out.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(dataToEncrypt);
                        }

                        encryptedByteData = memoryStream.ToArray();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The plaintext is written into the log message, and the method returns null.
            PSGameUtil.LoggerError(nameof(EncryptionUtil), $"Encryption Failed For: {dataToEncrypt} " +
                                                           $"Reason: {ex.Message}");
        }

        return encryptedByteData;
    }

    /// <summary>
    /// Chooses the key the same way as EncryptWebRequests, so ts must match the value used when
    /// encrypting. Here the Base64 decode of the IV sits outside any try, so a malformed IV throws
    /// FormatException to the caller instead of returning null.
    /// </summary>
    public static string DecryptWebRequests(byte[] dataToDecrypt, long ts)
    {
        var noOfKeysAvailable = PSConstants.ENCRYPTION_KEY_IV_MAP.Count;
        // Calculate which index of key map to get
        var keyID = ts % noOfKeysAvailable;

        if (keyID >= noOfKeysAvailable)
        {
            PSGameUtil.LoggerError(nameof(EncryptionUtil),
                $"DecryptData keyID: {keyID} provided is greater than noOfKeys: {noOfKeysAvailable}");
            return null;
        }

        // Get the item at current index from all keys map
        var keyPair = PSConstants.ENCRYPTION_KEY_IV_MAP.ElementAt((int) keyID);

        // Initialize keys and send back to description
        var exportKeyMap = new KeyValuePair<byte[], byte[]>(Encoding.UTF8.GetBytes(keyPair.Key),
            Convert.FromBase64String(keyPair.Value));

        return DecryptData(dataToDecrypt, exportKeyMap);
    }

    /// <summary>
    /// Reverses EncryptData. A wrong key or corrupted input usually fails the padding check while
    /// the stream is read, which is caught, logged, and gives null.
    /// </summary>
    public static string DecryptData(byte[] dataToDecrypt, KeyValuePair<byte[], byte[]> keyIValuePair)
    {
        string plaintext = null;
        try
        {
            using (AesManaged aesAlg = new AesManaged())
            {
                // Set Symmetric Algorithm
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.Key = keyIValuePair.Key;
                aesAlg.IV = keyIValuePair.Value;

                // Create a decryptor
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream memoryStream = new MemoryStream(dataToDecrypt))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The log shows the ciphertext bytes read as UTF-8 text.
            PSGameUtil.LoggerError(nameof(EncryptionUtil), $"Decryption Failed For: {Encoding.UTF8.GetString(dataToDecrypt)} " +
                                                           $"Reason: {ex.Message}");
        }

        return plaintext;
    }

    /// <summary>
    /// AesManaged defaults to a 256-bit key, so this returns a 32-byte key and a 16-byte IV. Both
    /// are raw bytes, whereas the shared map stores the key as text and the IV as Base64.
    /// </summary>
    public static KeyValuePair<byte[], byte[]> GenerateKey()
    {
        // Initialize a new aes service provider
        KeyValuePair<byte[], byte[]> exportKeyMap;
        using (AesManaged aesAlg = new AesManaged())
        {
            // Generate Key and IV
            aesAlg.GenerateKey();
            aesAlg.GenerateIV();

            byte[] key = aesAlg.Key;
            byte[] iv = aesAlg.IV;

            exportKeyMap = new KeyValuePair<byte[], byte[]>(key, iv);
        }

        return exportKeyMap;
    }
}

using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;

namespace App.Messaging {
  internal class CryptoHelper2 {
    private const int BlockSize = 64;
    private const int InnerPad = 54;
    private const int OuterPad = 92;

    /// <summary>
    /// Encrypt of AES.
    /// </summary>
    /// <param name="key">Password.</param>
    /// <param name="tosEncrypt">Target of encryption.</param>
    /// <returns>Encrypted characters.</returns>
    public static string EncryptAes(string key, byte[] tosEncrypt) {
      if (key.Length > 16) {
        throw new Exception("The password of encrypt should be less than 16 bit.");
      }
      if (key.Length < 16) {
        key = PadRight(key, ' ', 16);
      }
      try {
        byte[]  KEY = Encoding.UTF8.GetBytes(key);
        AesCryptoServiceProvider encrypt = new AesCryptoServiceProvider();
        encrypt.Key     = KEY;
        encrypt.Mode    = System.Security.Cryptography.CipherMode.ECB;
        encrypt.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        ICryptoTransform symmetricDES = encrypt.CreateEncryptor();

        byte[]   outputByte = symmetricDES.TransformFinalBlock(tosEncrypt, 0, tosEncrypt.Length);

        return System.Convert.ToBase64String(outputByte, 0, outputByte.Length);
      } catch (Exception ex) {
        throw new Exception("Unable to decrypt value: " + ex.Message);
      }
    }

    /// <summary>
    /// Hash SHA1 data.
    /// </summary>
    /// <param name="tosHash">Target for hashing SHA1.</param>
    /// <returns>Converted SHA1 hash.</returns>
    public static byte[] ComputeSha1(byte[] tosHash) {
      try {
        SHA1CryptoServiceProvider hash = new SHA1CryptoServiceProvider();
        return hash.ComputeHash(tosHash);
      } catch(Exception) {
        throw new Exception("Hash SHA1 data failed,");
      }
    }

    /// <summary>
    /// HMAC-SHA1 of data.
    /// </summary>
    /// <param name="tosHash">Target for hashing.</param>
    /// <param name="key">Key.</param>
    /// <returns>HMAC-SHA1 hash.</returns>
    public static byte[] ComputeHmacSha1(byte[] tosHash, byte[] key) {
      try {
        HMACSHA1 hmac = new HMACSHA1(key, true);
        return hmac.ComputeHash(tosHash);
      } catch(Exception) {
        throw new Exception("Hash SHA1 data failed,");
      }
    }

    /// <summary>
    /// HMAC-SHA256 of data.
    /// </summary>
    /// <param name="tosHash">Target for hashing.</param>
    /// <param name="key">Key.</param>
    /// <returns>HMAC-SHA256 hash.</returns>
    public static byte[] ComputeHmacSha256(byte[] tosHash, byte[] key) {
      try {
        HMACSHA256 hmac = new HMACSHA256(key);
        return hmac.ComputeHash(tosHash);
      } catch(Exception) {
        throw new Exception("Hash SHA256 data failed,");
      }
    }

    /// <summary>
    /// Hash SHA256 data.
    /// </summary>
    /// <param name="tosHash">Target for hashing SHA256.</param>
    /// <returns>Converted SHA256 hash.</returns>
    public static byte[] ComputeSha256(byte[] tosHash) {
      try {
        return SHA256.Create().ComputeHash(tosHash);
      } catch (Exception) {
        throw new Exception("Hash SHA256 data failed,");
      }
    }

    /// <summary>
    /// Decrypt of AES.
    /// </summary>
    /// <param name="key">Password.</param>
    /// <param name="stringDES">Target of decryption.</param>
    /// <returns>Decrypted bytes.</returns>
    [SuppressMessage("Microsoft.Security.Cryptography", "CA5358:ReviewCipherModeUsage", Justification = "AES usage is required")]
    public static byte[] DecryptAes(string key, String stringDES) {
      if (key.Length > 16) {
        throw new Exception("The password of decrypt should be less than 16 bit.");
      }
      if (key.Length < 16) {
        key = PadRight(key, ' ', 16);
      }
      try {
        byte[] KEY = Encoding.UTF8.GetBytes(key);

        AesCryptoServiceProvider aesprovider = new AesCryptoServiceProvider();
        aesprovider.Key     = KEY;
        aesprovider.Mode    = System.Security.Cryptography.CipherMode.ECB;
        aesprovider.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
        ICryptoTransform decrypto = aesprovider.CreateDecryptor();
        byte[] input = System.Convert.FromBase64String(stringDES);
        return decrypto.TransformFinalBlock(input, 0, input.Length);
      } catch (Exception ex) {
        throw new Exception("Unable to decrypt value: " + ex.Message);
      }
    }

    /// <summary>
    /// Encrypted communication of oAuth.
    /// </summary>
    /// <param name="raw">Raw data.</param>
    /// <param name="iv">Initial value.</param>
    /// <param name="key">Key.</param>
    /// <returns>Communication result.</returns>
    [SuppressMessage("Microsoft.Security.Cryptography", "CA5358:ReviewCipherModeUsage", Justification = "AES usage is required")]
    public static String EncryptRijndael(byte[] raw, byte[] iv, byte[] key) {
      try {
        RijndaelManaged engine = new RijndaelManaged();
        engine.IV = iv;
        engine.Key = key;
        engine.Mode    = System.Security.Cryptography.CipherMode.CBC;
        engine.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
        ICryptoTransform decrypto = engine.CreateEncryptor();
        byte[] output = decrypto.TransformFinalBlock(raw, 0, raw.Length);
        byte[] finalOutput = null;
        finalOutput = new byte[output.Length + iv.Length];
        Buffer.BlockCopy(iv,0,finalOutput,0,iv.Length);
        Buffer.BlockCopy(output,0,finalOutput,iv.Length,output.Length);
        return System.Convert.ToBase64String(finalOutput);
      } catch (Exception ex) {
        throw new Exception("Unable to decrypt value: " + ex.Message);
      }
    }

    /// <summary>
    /// Decrypted communication of oAuth.
    /// </summary>
    /// <param name="raw">Raw data.</param>
    /// <param name="iv">Initial value.</param>
    /// <param name="key">Key.</param>
    /// <returns>Communication result.</returns>
    [SuppressMessage("Microsoft.Security.Cryptography", "CA5358:ReviewCipherModeUsage", Justification = "AES usage is required")]
    public static String DecryptRijndael(byte[] raw, byte[] iv, byte[] key) {
      try {
        RijndaelManaged engine = new RijndaelManaged();
        engine.IV = iv;
        engine.Key = key;
        engine.Mode    = System.Security.Cryptography.CipherMode.CBC;
        engine.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
        ICryptoTransform decrypto = engine.CreateDecryptor();
        byte[] outPut = decrypto.TransformFinalBlock(raw, 16, raw.Length - 16);
        return Encoding.UTF8.GetString(outPut);
      } catch (Exception ex) {
        throw new Exception("Unable to decrypt value: " + ex.Message);
      }
    }

    /// <summary>
    /// Pad the key to the given length.
    /// </summary>
    /// <param name="key">KEY.</param>
    /// <param name="chars">Padding character.</param>
    /// <param name="length">Length.</param>
    /// <returns>Complete KEY.</returns>
    public static string PadRight(string key, char chars, int length) {
      string keyValue = key;
      for (int s = key.Length; s < length; s++) {
        keyValue += chars.ToString();
      }
      return keyValue;
    }

    /// <summary>
    /// Compute an HMAC.
    /// </summary>
    /// <param name="key">Digest.</param>
    /// <param name="iv">Normalized key.</param>
    /// <param name="message">Message contents.</param>
    /// <returns>Results of calculation.</returns>
    internal static byte[] ComputeHmac(DigestBase key, byte[] iv, byte[] message) {
      byte[] ipad = new byte[64];
      for (int i = 0; i < 64; i++) {
        ipad[i] = (byte) (iv[i] ^ InnerPad);
      }
      byte[] opad = new byte[64];
      for (int i = 0; i < 64; i++) {
        opad[i] = (byte) (iv[i] ^ OuterPad);
      }

      byte[] innerMessage = new byte[64 + message.Length];
      ArrayUtil.Copy(ipad, 0, innerMessage, 0, 64);
      ArrayUtil.Copy(message, 0, innerMessage, 64, message.Length);
      byte[] innerDigest = key.ComputeHash(innerMessage);

      byte[] outterMessage = new byte[64 + innerDigest.Length];
      ArrayUtil.Copy(opad, 0, outterMessage, 0, 64);
      ArrayUtil.Copy(innerDigest, 0, outterMessage, 64, innerDigest.Length);
      return key.ComputeHash(outterMessage);
    }

    /// <summary>
    /// Normalize the HMAC key to the block size.
    /// </summary>
    /// <param name="key">Digest.</param>
    /// <param name="iv">Key bytes.</param>
    /// <returns>Normalized key.</returns>
    internal static byte[] NormalizeKey(DigestBase key, byte[] iv) {
      if (iv.Length > 64) {
        iv = key.ComputeHash(iv);
      }

      byte[] iout = new byte[64];
      ArrayUtil.Copy(iv, 0, iout, 0, System.Math.Min(64, iv.Length));
      return iout;
    }

    /// <summary>
    /// Determines HASH of OAuth1.0.
    /// </summary>
    /// <param name="key">KEY.</param>
    /// <param name="baseString">Base character string.</param>
    /// <param name="method">Method string.</param>
    /// <returns>Results of hash.</returns>
    public static string ComputeSignature(string key, string baseString, string method) {
      return ComputeHmacBase64(StringUtil.GetBytes(key, "ISO-8859-1"), StringUtil.GetBytes(baseString, "ISO-8859-1"), method);
    }

    /// <summary>
    /// Determines HASH of OAuth1.0.
    /// </summary>
    /// <param name="key">KEY.</param>
    /// <param name="baseString">Base character string.</param>
    /// <param name="method">Method string.</param>
    /// <returns>Results of hash.</returns>
    public static string ComputeHmacBase64(byte[] key, byte[] baseString, string method) {
      string returnValue = "";
      try {
        returnValue = StringUtil.ToBase64(ComputeHmac(DigestBase.CreateByName(method), NormalizeKey(DigestBase.CreateByName(method), key), baseString));
     } catch {
        throw new MirorelException("602", "Cryptographic packages not available, unable to compute HMAC");
      }
      return returnValue;
    }
  }
}

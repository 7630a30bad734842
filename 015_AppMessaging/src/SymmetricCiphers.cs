/*
 * Wraps three transform objects, PlainTransform, SignTransform and VerifyTransform, in AesCipher,
 * DesCipher and RijndaelCipher, which share one set of getters, setters and operations. Each
 * constructor gives its transform the same defaults: CBC mode, PKCS7 padding, empty strings,
 * zero-length arrays and both flags off. Setters and operations turn any CodedException into
 * ProviderException, while getters read the transform with no wrapping. Modes and paddings are
 * held as integers and mapped to and from names, and only AesCipher has GCM. Status and progress
 * events go to an optional listener, and the abstract listener bases supply empty handlers to
 * override.
 */
using System;
using System.Data.Common;

namespace App.Messaging
{
  /// <summary>
  /// Both handlers are empty, so a subclass overrides only the events it needs. AesCipher sends its
  /// status and progress events to these two methods on its INotifier listener.
  /// </summary>
  internal abstract class CryptoListenerBase : INotifier
  {
    /// <summary>
    /// When used as AesCipher's listener, this receives the code and message from RaiseStatus
    /// unchanged.
    /// </summary>
    public virtual void NotifyTagged(int code, string message)
    {
    }

    /// <summary>
    /// The long value comes first, in the same order AesCipher.RaiseProgress passes nTime and then
    /// nCode.
    /// </summary>
    public virtual void NotifyTimed(long value, int code)
    {
    }

    protected CryptoListenerBase()
    {
    }
  }

  /// <summary>
  /// Every property and operation passes straight through to m_cipher. The comments below give the
  /// transform member each one reaches, since the names on the two sides differ.
  /// </summary>
  internal class AesCipher : SymmetricEngineBase, ICipherCallback, IDisposable
  {
    // Block cipher modes of operation.
    public const int ModeCbc = 0;
    public const int ModeEcb = 1;
    public const int ModeOfb = 2;
    public const int ModeCfb = 3;
    public const int ModeCts = 4;
    public const int ModeOfb8 = 5;
    /// <summary>
    /// Value 6 exists only in AesCipher; DesCipher and RijndaelCipher skip it but keep 7 for
    /// ModeCfb8.
    /// </summary>
    public const int ModeGcm = 6;
    public const int ModeCfb8 = 7;

    // Padding modes.
    public const int PaddingPkcs7 = 0;
    public const int PaddingZeros = 1;
    public const int PaddingNone = 2;
    public const int PaddingAnsiX923 = 3;
    /// <summary>
    /// Padding values 0 to 4 are the same in all three cipher classes.
    /// </summary>
    public const int PaddingIso10126 = 4;

    /// <summary>
    /// This transform holds every setting read or written below. It is null after Dispose, and any
    /// later member call then throws NullReferenceException.
    /// </summary>
    private PlainTransform m_cipher;
    /// <summary>
    /// Optional listener for status and progress events. It may be null, and SetListener can
    /// replace it at any time.
    /// </summary>
    private INotifier m_state;

    /// <summary>
    /// With no listener, RaiseStatus and RaiseProgress drop their events until SetListener supplies
    /// one.
    /// </summary>
    public AesCipher() : this(null)
    {
    }

    public AesCipher(INotifier state)
    {
      // The listener is stored before the try, so it is kept even if a setup step below throws.
      m_state = state;
      // A CodedException from any step is swallowed, and the steps after the failing one are
      // skipped.
      try
      {
        m_cipher = new PlainTransform(this, this);
        // These are the defaults: CBC mode, PKCS7 padding, empty strings and zero-length arrays
        // for every text and byte setting, and both flags off.
        m_cipher.SetCipherMode(ModeCbc);
        m_cipher.SetInputFile("");
        m_cipher.SetInputBuffer(new byte[0]);
        m_cipher.SetIv(new byte[0]);
        m_cipher.SetKeyBytes(new byte[0]);
        m_cipher.SetKeyPassword("");
        m_cipher.SetOutputFile("");
        m_cipher.SetOverwrite(false);
        m_cipher.SetPaddingMode(PaddingPkcs7);
        m_cipher.SetOutputEncoded(false);
      }
      catch (CodedException) {}
    }
    
    /// <summary>
    /// After the first call m_cipher is null, so a second Dispose does nothing.
    /// </summary>
    public void Dispose()
    {
      if (m_cipher != null)
      {
        m_cipher.Dispose();
        m_cipher = null;
      }
    }

    /// <summary>
    /// Passing null stops event forwarding.
    /// </summary>
    public void SetListener(INotifier state)
    {
      m_state = state;
    }
    
    /// <summary>
    /// Returns the raw integer with no check. Like every getter here, it has no try block, so
    /// anything the transform throws reaches the caller unwrapped.
    /// </summary>
    public int GetModeIndex()
    {
      return m_cipher.GetCipherMode();
    }

    /// <summary>
    /// Maps the stored index to its name; for example, 5 gives "8OFB". An index with no case, such
    /// as 9, throws CodedException, and the catch below rethrows it as ProviderException.
    /// </summary>
    public string GetModeName()
    {
      try
      {
        int mode = GetModeIndex();
        switch (mode)
        {
          case ModeCbc: return "CBC";
          case ModeEcb: return "ECB";
          case ModeOfb: return "OFB";
          case ModeCfb: return "CFB";
          case ModeCts: return "CTS";
          case ModeOfb8: return "8OFB";
          case ModeGcm: return "GCM";
          case ModeCfb8: return "8CFB";
          default: throw new CodedException("The Enum value '" + mode + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    /// <summary>
    /// The value goes to the transform without a range check here, so any validation is the
    /// transform's.
    /// </summary>
    public void SetModeIndex(int mode)
    {
      try
      {
        m_cipher.SetCipherMode(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// ToUpper makes the match case-insensitive: "gcm" becomes "GCM" and selects index 6. A null or
    /// unknown name ends as ProviderException.
    /// </summary>
    public void SetModeByName(string modeString)
    {
      try
      {
        if ( modeString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (modeString.ToUpper())
        {
          case "CBC": SetModeIndex(ModeCbc); break;
          case "ECB": SetModeIndex(ModeEcb); break;
          case "OFB": SetModeIndex(ModeOfb); break;
          case "CFB": SetModeIndex(ModeCfb); break;
          case "CTS": SetModeIndex(ModeCts); break;
          case "8OFB": SetModeIndex(ModeOfb8); break;
          case "GCM": SetModeIndex(ModeGcm); break;
          case "8CFB": SetModeIndex(ModeCfb8); break;
          default: throw new CodedException("The Enum string value '" + modeString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    /// <summary>
    /// Reads the transform's input-file value, which SetSecretText writes.
    /// </summary>
    public string GetSecretText()
    {
      return m_cipher.GetInputFile();
    }

    /// <summary>
    /// Stores the string as the transform's input file.
    /// </summary>
    public void SetSecretText(string encryptionKey)
    {
      try
      {
        m_cipher.SetInputFile(encryptionKey);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's input buffer, the same slot written by SetKeyBytes, SetKeyBytesRange
    /// and SetKeyFromText.
    /// </summary>
    public byte[] GetKeyBytes()
    {
      return m_cipher.GetInputBuffer();
    }
    
    /// <summary>
    /// The array is passed to the input buffer as given.
    /// </summary>
    public void SetKeyBytes(byte[] key)
    {
      try
      {
        m_cipher.SetInputBuffer(key);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Only the slice of ofs and length goes to the cipher. Range errors come from StringUtil2.CopyRange.
    /// </summary>
    public void SetKeyBytesRange(byte[] key, int ofs, int length)
    {
      try
      {
        m_cipher.SetInputBuffer(StringUtil2.CopyRange(key, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// The text is turned into bytes by StringEncoder.L, using the value from m_cipher.qK(), and
    /// then stored in the input buffer.
    /// </summary>
    public void SetKeyFromText(string keyString)
    {
      try
      {
        m_cipher.SetInputBuffer(StringEncoder.L(keyString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's IV, which all three IV setters write.
    /// </summary>
    public byte[] GetIvBytes()
    {
      return m_cipher.GetIv();
    }

    public void SetIvBytes(byte[] iv)
    {
      try
      {
        m_cipher.SetIv(iv);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// The IV slot receives the slice StringUtil2.CopyRange builds from ofs and length, so range
    /// errors come from that call.
    /// </summary>
    public void SetIvBytesRange(byte[] iv, int ofs, int length)
    {
      try
      {
        m_cipher.SetIv(StringUtil2.CopyRange(iv, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Converts the text with StringEncoder.L and m_cipher.qK(), the same way as SetKeyFromText,
    /// but stores the result as the IV.
    /// </summary>
    public void SetIvFromText(string ivString)
    {
      try
      {
        m_cipher.SetIv(StringEncoder.L(ivString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's key bytes, not the input buffer that GetKeyBytes returns.
    /// </summary>
    public byte[] GetAdditionalBytes()
    {
      return m_cipher.GetKeyBytes();
    }

    /// <summary>
    /// Stores the array as the transform's key bytes.
    /// </summary>
    public void SetAdditionalBytes(byte[] reserved)
    {
      try
      {
        m_cipher.SetKeyBytes(reserved);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Only the slice from StringUtil2.CopyRange reaches the transform's key bytes.
    /// </summary>
    public void SetAdditionalBytesRange(byte[] reserved, int ofs, int length)
    {
      try
      {
        m_cipher.SetKeyBytes(StringUtil2.CopyRange(reserved, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Converts the text with StringEncoder.L and m_cipher.qK() and stores the result as the
    /// transform's key bytes.
    /// </summary>
    public void SetAdditionalFromText(string reservedString)
    {
      try
      {
        m_cipher.SetKeyBytes(StringEncoder.L(reservedString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's key-password value, which SetEncodingName writes.
    /// </summary>
    public string GetEncodingName()
    {
      return m_cipher.GetKeyPassword();
    }

    public void SetEncodingName(string providerName)
    {
      try
      {
        m_cipher.SetKeyPassword(providerName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's output-file value, which SetSaltText writes.
    /// </summary>
    public string GetSaltText()
    {
      return m_cipher.GetOutputFile();
    }

    public void SetSaltText(string engineName)
    {
      try
      {
        m_cipher.SetOutputFile(engineName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's output buffer. This class has no setter for it.
    /// </summary>
    public byte[] GetTagBytes()
    {
      return m_cipher.GetOutputBuffer();
    }

    /// <summary>
    /// Reads the transform's overwrite flag, the same flag SetFlagA writes.
    /// </summary>
    public bool IsTruncated()
    {
      return m_cipher.IsOverwrite();
    }

    /// <summary>
    /// Sets the overwrite flag, which IsTruncated then reads.
    /// </summary>
    public void SetFlagA(bool value)
    {
      try
      {
        m_cipher.SetOverwrite(value);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    /// <summary>
    /// Returns the raw padding integer with no check or wrapping.
    /// </summary>
    public int GetPaddingIndex()
    {
      return m_cipher.GetPaddingMode();
    }

    /// <summary>
    /// For example, 3 gives "ANSIX923". Any index outside 0 to 4 ends as ProviderException.
    /// </summary>
    public string GetPaddingName()
    {
      try
      {
        int padding = GetPaddingIndex();
        switch (padding)
        {
          case PaddingPkcs7: return "PKCS7";
          case PaddingZeros: return "ZEROS";
          case PaddingNone: return "NONE";
          case PaddingAnsiX923: return "ANSIX923";
          case PaddingIso10126: return "ISO10126";
          default: throw new CodedException("The Enum value '" + padding + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Like SetModeIndex, the value goes to the transform unchecked.
    /// </summary>
    public void SetPaddingIndex(int padding)
    {
      try
      {
        m_cipher.SetPaddingMode(padding);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// The match is case-insensitive, so "iso10126" selects index 4. A null or unknown name ends as
    /// ProviderException.
    /// </summary>
    public void SetPaddingByName(string paddingString)
    {
      try
      {
        if ( paddingString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (paddingString.ToUpper())
        {
          case "PKCS7": SetPaddingIndex(PaddingPkcs7); break;
          case "ZEROS": SetPaddingIndex(PaddingZeros); break;
          case "NONE": SetPaddingIndex(PaddingNone); break;
          case "ANSIX923": SetPaddingIndex(PaddingAnsiX923); break;
          case "ISO10126": SetPaddingIndex(PaddingIso10126); break;
          default: throw new CodedException("The Enum string value '" + paddingString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    /// <summary>
    /// Reads the transform's output-encoded flag, which SetExtendedFlag writes.
    /// </summary>
    public bool HasExtendedFlag()
    {
      return m_cipher.IsOutputEncoded();
    }

    public void SetExtendedFlag(bool reKeyFlag)
    {
      try
      {
        m_cipher.SetOutputEncoded(reKeyFlag);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// The string goes to m_cipher.L and its result is returned as given.
    /// </summary>
    public string ProcessString(string mode)
    {
      try
      {
        return m_cipher.L(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's DecryptFile.
    /// </summary>
    public void ResetCipher()
    {
      try
      {
        m_cipher.DecryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Passes the data and trim to the transform's DecryptBytes and returns its result.
    /// </summary>
    public byte[] TransformBlock(byte[] cipherData, bool trim)
    {
      try
      {
        return m_cipher.DecryptBytes(cipherData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's EncryptFile.
    /// </summary>
    public void Flush()
    {
      try
      {
        m_cipher.EncryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Passes the data and trim to the transform's EncryptBytes and returns its result.
    /// </summary>
    public byte[] TransformFinal(byte[] plainData, bool trim)
    {
      try
      {
        return m_cipher.EncryptBytes(plainData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's ResetSession.
    /// </summary>
    public void Clear()
    {
      try
      {
        m_cipher.ResetSession();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Sets the transform's input stream. A Stream that is not a ByteStream throws
    /// InvalidCastException, which the CodedException catch does not wrap. Null passes the cast.
    /// </summary>
    public void EncryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetInputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Sets the transform's output stream, with the same cast rule as EncryptStream.
    /// </summary>
    public void DecryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetOutputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Forwards both arguments unchanged to NotifyTagged, and drops the event when no listener is
    /// set.
    /// </summary>
    public virtual void RaiseStatus(int uMask, string szMessage) {
      if ( m_state != null ) m_state.NotifyTagged(uMask, szMessage);
    }

    /// <summary>
    /// Forwards to NotifyTimed with nTime first, and drops the event when no listener is set.
    /// </summary>
    public virtual void RaiseProgress(long nTime, int nCode) {
      if ( m_state != null ) m_state.NotifyTimed(nTime, nCode);
    }
  }

  /// <summary>
  /// Both handlers are empty, so a subclass overrides only what it needs. DesCipher calls methods
  /// with these names on its CipherSinkBase listener.
  /// </summary>
  internal abstract class CipherListenerBase : CipherSinkBase
  {
    public virtual void OnCipherStatus(int code, string message)
    {
    }
    
    public virtual void OnCipherProgress(long value, int code)
    {
    }

    protected CipherListenerBase()
    {
    }
  }

  /// <summary>
  /// Has the same surface as AesCipher, but over SignTransform, with a CipherSinkBase listener and
  /// no GCM mode.
  /// </summary>
  internal class DesCipher : DesEngineBase, ICipherCallback, IDisposable
  {
    // Block cipher modes of operation.
    public const int ModeCbc = 0;
    public const int ModeEcb = 1;
    public const int ModeOfb = 2;
    public const int ModeCfb = 3;
    public const int ModeCts = 4;
    public const int ModeOfb8 = 5;
    /// <summary>
    /// Index 6 has no constant here, but 7 is kept so shared mode values match AesCipher.
    /// </summary>
    public const int ModeCfb8 = 7;

    // Padding modes.
    public const int PaddingPkcs7 = 0;
    public const int PaddingZeros = 1;
    public const int PaddingNone = 2;
    public const int PaddingAnsiX923 = 3;
    public const int PaddingIso10126 = 4;

    /// <summary>
    /// This is the transform behind every member below. It is null after Dispose.
    /// </summary>
    private SignTransform m_cipher;
    /// <summary>
    /// Optional listener that receives OnCipherStatus and OnCipherProgress calls. It may be null.
    /// </summary>
    private CipherSinkBase m_state;

    public DesCipher() : this(null)
    {
    }

    public DesCipher(CipherSinkBase state)
    {
      m_state = state;
      // Any CodedException during setup is swallowed, and the later default steps are skipped.
      try
      {
        m_cipher = new SignTransform(this, this);
        // Uses the same defaults as AesCipher: CBC, PKCS7, empty values and both flags off.
        m_cipher.SetCipherMode(ModeCbc);
        m_cipher.SetInputFile("");
        m_cipher.SetInputBuffer(new byte[0]);
        m_cipher.SetIv(new byte[0]);
        m_cipher.SetKeyBytes(new byte[0]);
        m_cipher.SetKeyPassword("");
        m_cipher.SetOutputFile("");
        m_cipher.SetOverwrite(false);
        m_cipher.SetPaddingMode(PaddingPkcs7);
        m_cipher.SetOutputEncoded(false);
      }
      catch (CodedException) {}
    }
    
    /// <summary>
    /// A repeat call finds m_cipher null and does nothing.
    /// </summary>
    public void Dispose()
    {
      if (m_cipher != null)
      {
        m_cipher.Dispose();
        m_cipher = null;
      }
    }

    /// <summary>
    /// Replaces the listener; null stops event forwarding.
    /// </summary>
    public void SetState(CipherSinkBase state)
    {
      m_state = state;
    }
    
    public int GetModeIndex()
    {
      return m_cipher.GetCipherMode();
    }

    /// <summary>
    /// Because 6 has no case here, a transform left at index 6 makes this throw ProviderException.
    /// </summary>
    public string GetModeName()
    {
      try
      {
        int mode = GetModeIndex();
        switch (mode)
        {
          case ModeCbc: return "CBC";
          case ModeEcb: return "ECB";
          case ModeOfb: return "OFB";
          case ModeCfb: return "CFB";
          case ModeCts: return "CTS";
          case ModeOfb8: return "8OFB";
          case ModeCfb8: return "8CFB";
          default: throw new CodedException("The Enum value '" + mode + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public void SetModeIndex(int mode)
    {
      try
      {
        m_cipher.SetCipherMode(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// "GCM" is not matched here and falls to the default case, ending as ProviderException.
    /// </summary>
    public void SetModeByName(string modeString)
    {
      try
      {
        if ( modeString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (modeString.ToUpper())
        {
          case "CBC": SetModeIndex(ModeCbc); break;
          case "ECB": SetModeIndex(ModeEcb); break;
          case "OFB": SetModeIndex(ModeOfb); break;
          case "CFB": SetModeIndex(ModeCfb); break;
          case "CTS": SetModeIndex(ModeCts); break;
          case "8OFB": SetModeIndex(ModeOfb8); break;
          case "8CFB": SetModeIndex(ModeCfb8); break;
          default: throw new CodedException("The Enum string value '" + modeString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public string GetSecretText()
    {
      return m_cipher.GetInputFile();
    }

    public void SetSecretText(string encryptionKey)
    {
      try
      {
        m_cipher.SetInputFile(encryptionKey);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the input buffer that the three key setters write.
    /// </summary>
    public byte[] GetKeyBytes()
    {
      return m_cipher.GetInputBuffer();
    }
    
    public void SetKeyBytes(byte[] key)
    {
      try
      {
        m_cipher.SetInputBuffer(key);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetKeyBytesRange(byte[] key, int ofs, int length)
    {
      try
      {
        // Only the slice from StringUtil2.CopyRange reaches the input buffer.
        m_cipher.SetInputBuffer(StringUtil2.CopyRange(key, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetKeyFromText(string keyString)
    {
      try
      {
        // Text goes through StringEncoder.L with m_cipher.qK() before being stored as the input
        // buffer.
        m_cipher.SetInputBuffer(StringEncoder.L(keyString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public byte[] GetIvBytes()
    {
      return m_cipher.GetIv();
    }

    public void SetIvBytes(byte[] iv)
    {
      try
      {
        m_cipher.SetIv(iv);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetIvBytesRange(byte[] iv, int ofs, int length)
    {
      try
      {
        m_cipher.SetIv(StringUtil2.CopyRange(iv, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetIvFromText(string ivString)
    {
      try
      {
        m_cipher.SetIv(StringEncoder.L(ivString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's key bytes, which are separate from the input buffer returned by
    /// GetKeyBytes.
    /// </summary>
    public byte[] GetAdditionalBytes()
    {
      return m_cipher.GetKeyBytes();
    }

    public void SetAdditionalBytes(byte[] reserved)
    {
      try
      {
        m_cipher.SetKeyBytes(reserved);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetAdditionalBytesRange(byte[] reserved, int ofs, int length)
    {
      try
      {
        m_cipher.SetKeyBytes(StringUtil2.CopyRange(reserved, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetAdditionalFromText(string reservedString)
    {
      try
      {
        m_cipher.SetKeyBytes(StringEncoder.L(reservedString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's key-password value.
    /// </summary>
    public string GetEncodingName()
    {
      return m_cipher.GetKeyPassword();
    }

    public void SetEncodingName(string providerName)
    {
      try
      {
        m_cipher.SetKeyPassword(providerName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's output-file value.
    /// </summary>
    public string GetSaltText()
    {
      return m_cipher.GetOutputFile();
    }

    public void SetSaltText(string engineName)
    {
      try
      {
        m_cipher.SetOutputFile(engineName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's output buffer, which has no setter here.
    /// </summary>
    public byte[] GetTagBytes()
    {
      return m_cipher.GetOutputBuffer();
    }

    /// <summary>
    /// Reads the overwrite flag that SetFlagA writes.
    /// </summary>
    public bool IsTruncated()
    {
      return m_cipher.IsOverwrite();
    }

    public void SetFlagA(bool value)
    {
      try
      {
        m_cipher.SetOverwrite(value);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public int GetPaddingIndex()
    {
      return m_cipher.GetPaddingMode();
    }

    /// <summary>
    /// Any index outside 0 to 4 ends as ProviderException.
    /// </summary>
    public string GetPaddingName()
    {
      try
      {
        int padding = GetPaddingIndex();
        switch (padding)
        {
          case PaddingPkcs7: return "PKCS7";
          case PaddingZeros: return "ZEROS";
          case PaddingNone: return "NONE";
          case PaddingAnsiX923: return "ANSIX923";
          case PaddingIso10126: return "ISO10126";
          default: throw new CodedException("The Enum value '" + padding + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetPaddingIndex(int padding)
    {
      try
      {
        m_cipher.SetPaddingMode(padding);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetPaddingByName(string paddingString)
    {
      try
      {
        if ( paddingString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (paddingString.ToUpper())
        {
          case "PKCS7": SetPaddingIndex(PaddingPkcs7); break;
          case "ZEROS": SetPaddingIndex(PaddingZeros); break;
          case "NONE": SetPaddingIndex(PaddingNone); break;
          case "ANSIX923": SetPaddingIndex(PaddingAnsiX923); break;
          case "ISO10126": SetPaddingIndex(PaddingIso10126); break;
          default: throw new CodedException("The Enum string value '" + paddingString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    /// <summary>
    /// Reads the output-encoded flag that SetExtendedFlag writes.
    /// </summary>
    public bool HasExtendedFlag()
    {
      return m_cipher.IsOutputEncoded();
    }

    public void SetExtendedFlag(bool reKeyFlag)
    {
      try
      {
        m_cipher.SetOutputEncoded(reKeyFlag);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public string ProcessString(string mode)
    {
      try
      {
        return m_cipher.L(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's DecryptFile.
    /// </summary>
    public void ResetCipher()
    {
      try
      {
        m_cipher.DecryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Returns DecryptBytes applied to the data with the given trim.
    /// </summary>
    public byte[] TransformBlock(byte[] cipherData, bool trim)
    {
      try
      {
        return m_cipher.DecryptBytes(cipherData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's EncryptFile.
    /// </summary>
    public void Flush()
    {
      try
      {
        m_cipher.EncryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Returns EncryptBytes applied to the data with the given trim.
    /// </summary>
    public byte[] TransformFinal(byte[] plainData, bool trim)
    {
      try
      {
        return m_cipher.EncryptBytes(plainData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void Clear()
    {
      try
      {
        m_cipher.ResetSession();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// A Stream that is not a ByteStream throws InvalidCastException unwrapped.
    /// </summary>
    public void EncryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetInputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void DecryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetOutputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Forwards to OnCipherStatus, and drops the event when m_state is null.
    /// </summary>
    public virtual void RaiseStatus(int uMask, string szMessage) {
      if ( m_state != null ) m_state.OnCipherStatus(uMask, szMessage);
    }

    /// <summary>
    /// Forwards to OnCipherProgress, and drops the event when m_state is null.
    /// </summary>
    public virtual void RaiseProgress(long nTime, int nCode) {
      if ( m_state != null ) m_state.OnCipherProgress(nTime, nCode);
    }
  }

  /// <summary>
  /// Both handlers are empty. RijndaelCipher calls methods with these names on its HashSinkBase
  /// listener.
  /// </summary>
  internal abstract class HashListenerBase : HashSinkBase
  {
    public virtual void OnHashStatus(int code, string message)
    {
    }
    
    public virtual void OnHashProgress(long value, int code)
    {
    }

    protected HashListenerBase()
    {
    }
  }

  /// <summary>
  /// Has the same surface as DesCipher, but over VerifyTransform with a HashSinkBase listener. It
  /// also has no GCM mode.
  /// </summary>
  internal class RijndaelCipher : RijndaelEngineBase, ICipherCallback, IDisposable
  {
    // Block cipher modes of operation.
    public const int ModeCbc = 0;
    public const int ModeEcb = 1;
    public const int ModeOfb = 2;
    public const int ModeCfb = 3;
    public const int ModeCts = 4;
    public const int ModeOfb8 = 5;
    public const int ModeCfb8 = 7;

    // Padding modes.
    public const int PaddingPkcs7 = 0;
    public const int PaddingZeros = 1;
    public const int PaddingNone = 2;
    public const int PaddingAnsiX923 = 3;
    public const int PaddingIso10126 = 4;

    /// <summary>
    /// This is the transform behind every member below. It is null after Dispose.
    /// </summary>
    private VerifyTransform m_cipher;
    /// <summary>
    /// Optional listener for OnHashStatus and OnHashProgress calls. It may be null.
    /// </summary>
    private HashSinkBase m_state;

    public RijndaelCipher() : this(null)
    {
    }

    public RijndaelCipher(HashSinkBase state)
    {
      m_state = state;
      // Any CodedException during setup is swallowed, and the steps after it are skipped.
      try
      {
        m_cipher = new VerifyTransform(this, this);
        // Uses the same defaults as the other two ciphers.
        m_cipher.SetCipherMode(ModeCbc);
        m_cipher.SetInputFile("");
        m_cipher.SetInputBuffer(new byte[0]);
        m_cipher.SetIv(new byte[0]);
        m_cipher.SetKeyBytes(new byte[0]);
        m_cipher.SetKeyPassword("");
        m_cipher.SetOutputFile("");
        m_cipher.SetOverwrite(false);
        m_cipher.SetPaddingMode(PaddingPkcs7);
        m_cipher.SetOutputEncoded(false);
      }
      catch (CodedException) {}
    }
    
    public void Dispose()
    {
      if (m_cipher != null)
      {
        m_cipher.Dispose();
        m_cipher = null;
      }
    }

    /// <summary>
    /// Replaces the listener; null stops event forwarding.
    /// </summary>
    public void SetState(HashSinkBase state)
    {
      m_state = state;
    }
    
    public int GetModeIndex()
    {
      return m_cipher.GetCipherMode();
    }

    /// <summary>
    /// Index 6, or any other value without a case, ends as ProviderException.
    /// </summary>
    public string GetModeName()
    {
      try
      {
        int mode = GetModeIndex();
        switch (mode)
        {
          case ModeCbc: return "CBC";
          case ModeEcb: return "ECB";
          case ModeOfb: return "OFB";
          case ModeCfb: return "CFB";
          case ModeCts: return "CTS";
          case ModeOfb8: return "8OFB";
          case ModeCfb8: return "8CFB";
          default: throw new CodedException("The Enum value '" + mode + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public void SetModeIndex(int mode)
    {
      try
      {
        m_cipher.SetCipherMode(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// "GCM" is rejected here just as in DesCipher.
    /// </summary>
    public void SetModeByName(string modeString)
    {
      try
      {
        if ( modeString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (modeString.ToUpper())
        {
          case "CBC": SetModeIndex(ModeCbc); break;
          case "ECB": SetModeIndex(ModeEcb); break;
          case "OFB": SetModeIndex(ModeOfb); break;
          case "CFB": SetModeIndex(ModeCfb); break;
          case "CTS": SetModeIndex(ModeCts); break;
          case "8OFB": SetModeIndex(ModeOfb8); break;
          case "8CFB": SetModeIndex(ModeCfb8); break;
          default: throw new CodedException("The Enum string value '" + modeString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public string GetSecretText()
    {
      return m_cipher.GetInputFile();
    }

    public void SetSecretText(string encryptionKey)
    {
      try
      {
        m_cipher.SetInputFile(encryptionKey);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the input buffer that the three key setters write.
    /// </summary>
    public byte[] GetKeyBytes()
    {
      return m_cipher.GetInputBuffer();
    }
    
    public void SetKeyBytes(byte[] key)
    {
      try
      {
        m_cipher.SetInputBuffer(key);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetKeyBytesRange(byte[] key, int ofs, int length)
    {
      try
      {
        m_cipher.SetInputBuffer(StringUtil2.CopyRange(key, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetKeyFromText(string keyString)
    {
      try
      {
        m_cipher.SetInputBuffer(StringEncoder.L(keyString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public byte[] GetIvBytes()
    {
      return m_cipher.GetIv();
    }

    public void SetIvBytes(byte[] iv)
    {
      try
      {
        m_cipher.SetIv(iv);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetIvBytesRange(byte[] iv, int ofs, int length)
    {
      try
      {
        m_cipher.SetIv(StringUtil2.CopyRange(iv, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetIvFromText(string ivString)
    {
      try
      {
        m_cipher.SetIv(StringEncoder.L(ivString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the transform's key bytes, which are separate from GetKeyBytes's input buffer.
    /// </summary>
    public byte[] GetAdditionalBytes()
    {
      return m_cipher.GetKeyBytes();
    }

    public void SetAdditionalBytes(byte[] reserved)
    {
      try
      {
        m_cipher.SetKeyBytes(reserved);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetAdditionalBytesRange(byte[] reserved, int ofs, int length)
    {
      try
      {
        m_cipher.SetKeyBytes(StringUtil2.CopyRange(reserved, ofs, length));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetAdditionalFromText(string reservedString)
    {
      try
      {
        m_cipher.SetKeyBytes(StringEncoder.L(reservedString, m_cipher.qK()));
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public string GetEncodingName()
    {
      return m_cipher.GetKeyPassword();
    }

    public void SetEncodingName(string providerName)
    {
      try
      {
        m_cipher.SetKeyPassword(providerName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public string GetSaltText()
    {
      return m_cipher.GetOutputFile();
    }

    public void SetSaltText(string engineName)
    {
      try
      {
        m_cipher.SetOutputFile(engineName);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Reads the output buffer, which has no setter here.
    /// </summary>
    public byte[] GetTagBytes()
    {
      return m_cipher.GetOutputBuffer();
    }

    /// <summary>
    /// Reads the overwrite flag that SetFlagA writes.
    /// </summary>
    public bool IsTruncated()
    {
      return m_cipher.IsOverwrite();
    }

    public void SetFlagA(bool value)
    {
      try
      {
        m_cipher.SetOverwrite(value);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public int GetPaddingIndex()
    {
      return m_cipher.GetPaddingMode();
    }

    public string GetPaddingName()
    {
      try
      {
        int padding = GetPaddingIndex();
        switch (padding)
        {
          case PaddingPkcs7: return "PKCS7";
          case PaddingZeros: return "ZEROS";
          case PaddingNone: return "NONE";
          case PaddingAnsiX923: return "ANSIX923";
          case PaddingIso10126: return "ISO10126";
          default: throw new CodedException("The Enum value '" + padding + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetPaddingIndex(int padding)
    {
      try
      {
        m_cipher.SetPaddingMode(padding);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void SetPaddingByName(string paddingString)
    {
      try
      {
        if ( paddingString == null ) throw new CodedException("The Enum string value can't be null.");
        switch (paddingString.ToUpper())
        {
          case "PKCS7": SetPaddingIndex(PaddingPkcs7); break;
          case "ZEROS": SetPaddingIndex(PaddingZeros); break;
          case "NONE": SetPaddingIndex(PaddingNone); break;
          case "ANSIX923": SetPaddingIndex(PaddingAnsiX923); break;
          case "ISO10126": SetPaddingIndex(PaddingIso10126); break;
          default: throw new CodedException("The Enum string value '" + paddingString + "' is invalid.");
        }
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }
    
    public bool HasExtendedFlag()
    {
      return m_cipher.IsOutputEncoded();
    }

    public void SetExtendedFlag(bool reKeyFlag)
    {
      try
      {
        m_cipher.SetOutputEncoded(reKeyFlag);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public string ProcessString(string mode)
    {
      try
      {
        return m_cipher.L(mode);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's DecryptFile.
    /// </summary>
    public void ResetCipher()
    {
      try
      {
        m_cipher.DecryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Returns DecryptBytes applied to the data with the given trim.
    /// </summary>
    public byte[] TransformBlock(byte[] cipherData, bool trim)
    {
      try
      {
        return m_cipher.DecryptBytes(cipherData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Runs the transform's EncryptFile.
    /// </summary>
    public void Flush()
    {
      try
      {
        m_cipher.EncryptFile();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Returns EncryptBytes applied to the data with the given trim.
    /// </summary>
    public byte[] TransformFinal(byte[] plainData, bool trim)
    {
      try
      {
        return m_cipher.EncryptBytes(plainData, trim);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void Clear()
    {
      try
      {
        m_cipher.ResetSession();
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// A Stream that is not a ByteStream throws InvalidCastException unwrapped.
    /// </summary>
    public void EncryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetInputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    public void DecryptStream(System.IO.Stream instream)
    {
      try
      {
        m_cipher.SetOutputStream((ByteStream)instream);
      } catch (CodedException e) {
        throw new ProviderException(e);
      }
    }

    /// <summary>
    /// Forwards to OnHashStatus, and drops the event when m_state is null.
    /// </summary>
    public virtual void RaiseStatus(int uMask, string szMessage) {
      if ( m_state != null ) m_state.OnHashStatus(uMask, szMessage);
    }

    /// <summary>
    /// Forwards to OnHashProgress, and drops the event when m_state is null.
    /// </summary>
    public virtual void RaiseProgress(long nTime, int nCode) {
      if ( m_state != null ) m_state.OnHashProgress(nTime, nCode);
    }
  }

  /// <summary>
  /// All five handlers are empty, so a subclass overrides only the transform events it needs.
  /// </summary>
  internal abstract class TransformListenerBase : TransformSinkBase
  {
    public virtual void OnTransformBlock(byte[] data, string first, string second, string third, int inValue, int outValue)
    {
    }
    
    public virtual void OnTransformFinal(byte[] data, string first, string second, string third, bool value)
    {
    }
    
    public virtual void OnTransformStatus(int code, string message)
    {
    }
    
    /// <summary>
    /// The source, code, message and event code arrive as separate values, with no exception
    /// object.
    /// </summary>
    public virtual void OnTransformError(string source, int code, string message, int eventCode)
    {
    }
    
    public virtual void OnTransformKeyed(string name)
    {
    }

    protected TransformListenerBase()
    {
    }
  }
}

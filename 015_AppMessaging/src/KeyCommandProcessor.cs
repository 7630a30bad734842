/*
 * Drives key management over one Keyring and a single current PgpKeyEditor. Each public command
 * packs its arguments into an object array and passes a numeric code to RunCommand, which calls a
 * private *Core method and reports any CodedException through ReportError before rethrowing it.
 * Settings such as key lengths, algorithm names, keyring file names and log level live in fields
 * that ReadConfigValue reads and writes by name, and the Core methods read them when creating,
 * signing or revoking. Results come back as tab-separated rows gathered in the output buffer by
 * the Report* methods and returned by the list commands, and also as callbacks to an optional
 * IKeyEventListener. The processor registers itself as listener, monitor and passphrase provider
 * on the keyring and on each key that becomes current, so callbacks from those objects come back
 * into the On* overrides, where logLevel filters them.
 */
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Commands act on whatever key earlier commands left current. The current key is changed by
    /// OpenKeyringFiles, CreateKeyCore, the two import paths, DeleteKeyCore, ResetCore and
    /// OnUserIdentity. Settings persist across commands until they are written again.
    /// </summary>
    internal sealed class KeyCommandProcessor : PgpHandlerBase
    {
        /// <summary>
        /// These are command codes for RunCommand. Its switch and most of the public wrappers use
        /// the same numbers as literals, so changing a value here also means changing the matching
        /// case label and wrapper call, or the command will be routed to the wrong Core method.
        /// </summary>
        private const int OpListKeys = 0;
        private const int OpSaveKeyring = 1;
        private const int OpImportKey = 2;
        private const int OpDeleteKey = 3;
        private const int OpCreateKey = 4;
        private const int OpAddUserId = 5;
        private const int OpExportSecretKey = 6;
        private const int OpSignUserId = 7;
        private const int OpSetExpiration = 8;
        private const int OpChangePassphrase = 9;
        private const int OpExportPublicKey = 10;
        private const int OpListSignatures = 11;
        private const int OpListSubkeys = 12;
        private const int OpReset = 13;
        private const int OpOpenKeyring = 14;
        private const int OpVerifyPassphrase = 15;
        private const int OpImportKeyData = 16;
        private const int OpRevokeKey = 17;
        private const int OpAddRevoker = 18;
        /// <summary>
        /// This is the key that the edit, export, sign, verify and revoke commands act on. The
        /// constructor assigns an editor, and SetCurrentKey replaces null with a blank
        /// PgpKeyEditor, so the field is never null.
        /// </summary>
        private PgpKeyEditor currentKey;
        /// <summary>
        /// These are bit lengths for CreateKeyCore. A subKeyLength of 0 (the default) makes the
        /// subkey reuse publicKeyLength. publicKeyLength also sets the target hash size when
        /// autoSelectHash is on.
        /// </summary>
        private int publicKeyLength;
        private int subKeyLength;
        private int keyUsage;
        /// <summary>
        /// This is a validity period in days. CreateKeyCore converts it with
        /// PgpHelper.DaysToSeconds before passing it to the keyring.
        /// </summary>
        private int keyValidityDays;
        /// <summary>
        /// This gates verbosity for the On* overrides. At 0 nothing is emitted. At 1 OnFingerprint
        /// messages pass. At 2 OnPassphrase messages, packet summaries and key descriptions are
        /// added. At 3 OnRevocation messages and detailed packet and key dumps are added.
        /// </summary>
        private int logLevel;
        /// <summary>
        /// This value is passed unchanged to both ImportKeyFromFile and ImportKeyFromData.
        /// </summary>
        private bool importAllKeys;
        private bool autoSelectHash;
        private bool createRsaSubkey;
        /// <summary>
        /// The RevocationCode setting stores this value, and RevokeKeyCore passes it to
        /// AddUserIdSignature. Reading RevocationCode does not return this field; it reports the
        /// current key's subkey flags instead.
        /// </summary>
        private int revocationCode;
        /// <summary>
        /// This stays null unless the constructor argument implements IKeyEventListener. Every
        /// Notify* method and EmitMessage checks for null, so with no listener, log messages are
        /// dropped and results reach the caller only through returned strings.
        /// </summary>
        private IKeyEventListener listener;
        /// <summary>
        /// This holds the path last given to OpenKeyringFiles, including an empty one. ResetCore
        /// clears it, and TakeOutput returns its text.
        /// </summary>
        private ByteBuffer2 keyringPath = new ByteBuffer2();
        private Keyring keyring = new Keyring();
        /// <summary>
        /// This accumulates tabular results. Only AppendOutputRow writes to it. ListKeysCore,
        /// ListSignaturesCore and ListSubkeysCore reset it first and return its text, so each list
        /// result holds only rows from that call.
        /// </summary>
        private ByteBuffer2 output = new ByteBuffer2();
        /// <summary>
        /// This holds the ASCII-armored revocation certificate built by the last RevokeKeyCore
        /// call. It is reset at the start of each revoke and on reset.
        /// </summary>
        private ByteBuffer2 revocationOutput = new ByteBuffer2();
        /// <summary>
        /// These three hold algorithm names as text. They are not validated when set; PgpHelper
        /// parses them only when a key is created, signed or revoked, so a bad name surfaces at
        /// that point.
        /// </summary>
        private ByteBuffer2 signatureHashAlgorithm = new ByteBuffer2();
        private ByteBuffer2 keyEncryptionAlgorithm = new ByteBuffer2();
        private ByteBuffer2 publicKeyAlgorithm = new ByteBuffer2();
        /// <summary>
        /// These file names are passed with the directory path to LoadKeyring, SaveKeyring and
        /// ImportKeyFromFile. OpenKeyringFiles also compares them against their defaults to decide
        /// whether to load anything.
        /// </summary>
        private ByteBuffer2 publicKeyringFile = new ByteBuffer2();
        private ByteBuffer2 secretKeyringFile = new ByteBuffer2();
        private ByteBuffer2 revocationReason = new ByteBuffer2();
        /// <summary>
        /// Defaults are set before anything is registered. The keyring and the first current key
        /// then get this object as listener, monitor and passphrase provider, so their callbacks
        /// land in the overrides further down.
        /// </summary>
        public KeyCommandProcessor(object eventListener, object options) : base(options)
        {
            if (eventListener is IKeyEventListener)
            {
                listener = (IKeyEventListener)eventListener;
            }
            InitializeDefaults();
            keyring.SetListener(this);
            currentKey = new PgpKeyEditor();
            currentKey.SetKeyMonitor(this);
            currentKey.SetPassphraseProvider(this);
        }
        public PgpKeyEditor GetCurrentKey()
        {
            return currentKey;
        }
        /// <summary>
        /// This re-registers the processor on every key that becomes current, including keys
        /// returned by keyring.FindKey. When FindKey returns null because nothing matched, the
        /// field becomes an empty editor rather than null. The empty-key checks in the Core methods
        /// therefore depend on HasSecretKey and HasPublicKey, not on a null test.
        /// </summary>
        public void SetCurrentKey(PgpKeyEditor key)
        {
            currentKey = key != null ? key : new PgpKeyEditor();
            currentKey.SetKeyMonitor(this);
            currentKey.SetPassphraseProvider(this);
        }
        /// <summary>
        /// This returns keyringPath's text, which OpenKeyringFiles sets and ResetCore clears. List
        /// results are returned directly by ListKeyring, ListSignatures and ListSubkeys instead.
        /// </summary>
        public string TakeOutput()
        {
            return keyringPath.GetText();
        }
        /// <summary>
        /// Keys are cleared first in both branches, so nothing from an earlier keyring survives.
        /// The path is recorded even when nothing is loaded. This method can be called directly or
        /// through OpenKeyring; only the second route reports a CodedException before rethrowing.
        /// </summary>
        public void OpenKeyringFiles(string path)
        {
            keyring.ClearKeys();
            // A null or empty path while both file names are still at their defaults means there
            // is no keyring to load. For example, with path "" and the names "pubring.gpg" and
            // "secring.gpg" nothing is loaded, but changing either name makes the else branch call
            // LoadKeyring even with an empty path.
            if (PgpHelper.IsNullOrEmpty(path) && publicKeyringFile.TextEquals("pubring.gpg") && secretKeyringFile.TextEquals("secring.gpg"))
            {
                SetCurrentKey((PgpKeyEditor)null);
            }
            else
            {
                keyring.LoadKeyring(path, publicKeyringFile.GetText(), secretKeyringFile.GetText());
                // The wildcard picks whichever key the keyring returns for "*". An empty keyring
                // gives null, which SetCurrentKey turns into a blank editor.
                SetCurrentKey(keyring.FindKey("*"));
            }
            keyringPath.SetText(path);
        }
        /// <summary>
        /// Each wrapper below boxes its arguments in the order the matching RunCommand case casts
        /// them. A wrong count or type would throw a cast or index exception, which RunCommand
        /// neither catches nor reports. This wrapper passes null args because case 0 reads none.
        /// </summary>
        public string ListKeyring()
        {
            return this.RunCommand(0, null);
        }
        /// <summary>
        /// This dispatches command 1, which saves the keyring to this path using the configured
        /// public and secret file names. The current key is not changed.
        /// </summary>
        public void SelectKey(string path)
        {
            var args = new object[] { path };
            this.RunCommand(1, args);
        }
        /// <summary>
        /// This dispatches command 2: it imports from the file at path, then makes the key found
        /// for keyId current.
        /// </summary>
        public void SetKeyPassphrase(string path, string keyId)
        {
            var args = new object[] { path, keyId };
            this.RunCommand(2, args);
        }
        /// <summary>
        /// The full array length is passed, so all of data is imported. A null array fails here on
        /// data.Length, before RunCommand runs, so no error is reported.
        /// </summary>
        public void ImportKeyBytes(byte[] data, string keyId)
        {
            int length = data.Length;
            var args = new object[] { data, length, keyId };
            this.RunCommand(OpImportKeyData, args);
        }
        public void DeleteKey(string keyId)
        {
            var args = new object[] { keyId };
            this.RunCommand(3, args);
        }
        /// <summary>
        /// This dispatches command 4, which builds a new key from the current settings and makes it
        /// current.
        /// </summary>
        public void CreateKey(string userId, string passphrase)
        {
            var args = new object[] { userId, passphrase };
            this.RunCommand(4, args);
        }
        /// <summary>
        /// This opens the keyring through RunCommand, so unlike calling OpenKeyringFiles directly,
        /// a CodedException is logged and sent to the listener before it propagates.
        /// </summary>
        public void OpenKeyring(string path)
        {
            var args = new object[] { path };
            this.RunCommand(14, args);
        }
        public void AddUserId(string userId)
        {
            var args = new object[] { userId };
            this.RunCommand(5, args);
        }
        public void ExportSecretKey(string path, bool armor)
        {
            var args = new object[] { path, armor };
            this.RunCommand(6, args);
        }
        public void SignUserId(string userId, string issuerId)
        {
            var args = new object[] { userId, issuerId };
            this.RunCommand(7, args);
        }
        /// <summary>
        /// This dispatches command 8. The day count goes through PgpHelper.DaysToSeconds before it
        /// reaches the key.
        /// </summary>
        public void SetExpiration(int days)
        {
            var args = new object[] { days };
            this.RunCommand(8, args);
        }
        /// <summary>
        /// This dispatches command 9, which changes the current key's passphrase to the given
        /// value. A null or empty value is rejected with code 122 before the key is examined.
        /// </summary>
        public void SetPrimaryUserId(string passphrase)
        {
            var args = new object[] { passphrase };
            this.RunCommand(9, args);
        }
        public void ExportPublicKey(string path, bool armor)
        {
            var args = new object[] { path, armor };
            this.RunCommand(10, args);
        }
        public string ListSignatures()
        {
            return this.RunCommand(11, null);
        }
        public string ListSubkeys()
        {
            return this.RunCommand(12, null);
        }
        /// <summary>
        /// VerifyPassphraseCore returns "TRUE" or an empty string, so a non-empty result means
        /// TryUnlockSecretKey succeeded.
        /// </summary>
        public bool VerifyPassphrase(string passphrase)
        {
            var args = new object[] { passphrase };
            return this.RunCommand(15, args).Length > 0;
        }
        /// <summary>
        /// This returns the ASCII-armored revocation certificate text that RevokeKeyCore places in
        /// revocationOutput.
        /// </summary>
        public string RevokeKey(string keyId)
        {
            var args = new object[] { keyId };
            return this.RunCommand(17, args);
        }
        public void AddRevoker(string keyId)
        {
            var args = new object[] { keyId };
            this.RunCommand(KeyCommandProcessor.OpAddRevoker, args);
        }
        /// <summary>
        /// This clears the keys, the current key and the buffers. Settings such as algorithms,
        /// lengths, file names and logLevel are kept because InitializeDefaults is not called
        /// again.
        /// </summary>
        public void ResetProcessor()
        {
            this.RunCommand(13, null);
        }
        /// <summary>
        /// Reads an option when request.IsRead() is true, otherwise writes it. Write paths fall through
        /// and return an empty string. Names that are not handled here go to the base class.
        /// </summary>
        protected internal override string ReadConfigValue(ConfigRequest request)
        {
            if (request.IsNamed("PublicKeyLength"))
            {
                if (request.IsRead())
                {
                    return publicKeyLength + "";
                }
                publicKeyLength = request.GetInt();
            }
            else if (request.IsNamed("DSAPublicSubKeyLength"))
            {
                if (request.IsRead())
                {
                    return subKeyLength + "";
                }
                subKeyLength = request.GetInt();
            }
            else if (request.IsNamed("KeyUsage"))
            {
                if (request.IsRead())
                {
                    return keyUsage + "";
                }
                keyUsage = request.GetInt();
            }
            else if (request.IsNamed("PublicKeySignatureHashAlgorithm"))
            {
                // The name is stored as given and not checked here. A name that
                // PgpHelper.ParseHashAlgorithm cannot use shows up later, in key creation or
                // signing.
                if (request.IsRead())
                {
                    return signatureHashAlgorithm.GetText();
                }
                signatureHashAlgorithm.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("KeyEncryptionAlgorithm"))
            {
                if (request.IsRead())
                {
                    return keyEncryptionAlgorithm.GetText();
                }
                keyEncryptionAlgorithm.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("PublicKeyAlgorithm"))
            {
                if (request.IsRead())
                {
                    return publicKeyAlgorithm.GetText();
                }
                publicKeyAlgorithm.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("KeyValidityTime"))
            {
                if (request.IsRead())
                {
                    return keyValidityDays + "";
                }
                keyValidityDays = request.GetInt();
            }
            else if (request.IsNamed("RawKeyData") && request.IsRead())
            {
                // This returns a text dump of the keyring followed by the current key, produced by
                // their ToString methods.
                ByteBuffer2 rawData = new ByteBuffer2();
                this.WriteRawKeyData(rawData);
                return rawData.GetText();
            }
            else if (request.IsNamed("ImportAllKeys"))
            {
                if (request.IsRead())
                {
                    return importAllKeys + "";
                }
                importAllKeys = request.GetBool();
            }
            else if (request.IsNamed("PublicKeyringFile"))
            {
                if (request.IsRead())
                {
                    return publicKeyringFile.GetText();
                }
                publicKeyringFile.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("SecretKeyringFile"))
            {
                if (request.IsRead())
                {
                    return secretKeyringFile.GetText();
                }
                secretKeyringFile.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("VersionHeader"))
            {
                if (request.IsRead())
                {
                    // Reading and writing here use PgpHelper's static state rather than a field of
                    // this processor, so the header is shared with everything else that uses
                    // PgpHelper.
                    return PgpHelper.GetBanner();
                }
                PgpHelper.AppendText(request.GetRawValue());
            }
            else if (request.IsNamed("KeyIdLength"))
            {
                if (request.IsRead())
                {
                    return PgpHelper.SizeFactor + "";
                }
                // Only 8 is kept; any other value, for example 16 or 0, is stored as 4.
                // PgpHelper.SizeFactor is static, so the setting affects all users of PgpHelper.
                PgpHelper.SizeFactor = request.GetInt() == 8 ? 8 : 4;
            }
            else if (request.IsNamed("KeyPreferredSymmetricAlgorithms") && request.IsRead())
            {
                // The current key writes its data into a fresh buffer, and
                // PgpHelper.FormatAlgorithmList renders those bytes as the returned text. The two
                // sibling branches follow the same pattern with different key writers and list
                // arguments.
                ByteBuffer2 symmetricList = new ByteBuffer2();
                GetCurrentKey().WriteCertifications(symmetricList);
                return PgpHelper.FormatAlgorithmList(11, symmetricList.GetBuffer());
            }
            else if (request.IsNamed("KeyPreferredHashAlgorithms") && request.IsRead())
            {
                ByteBuffer2 hashList = new ByteBuffer2();
                GetCurrentKey().WriteUserIdList(hashList);
                return PgpHelper.FormatAlgorithmList(21, hashList.GetBuffer());
            }
            else if (request.IsNamed("KeyPreferredCompressionAlgorithms") && request.IsRead())
            {
                ByteBuffer2 compressionList = new ByteBuffer2();
                GetCurrentKey().WriteFingerprintInfo(compressionList);
                return PgpHelper.FormatAlgorithmList(22, compressionList.GetBuffer());
            }
            else if (request.IsNamed("LogLevel"))
            {
                if (request.IsRead())
                {
                    return logLevel + "";
                }
                logLevel = request.GetInt();
            }
            else if (request.IsNamed("PreferredSymmetricAlgorithms"))
            {
                if (request.IsRead())
                {
                    // Reading returns PgpHelper's byte array encoded by StringUtil2 and carried as
                    // a Latin-1 string. Writing reverses both steps and hands the decoded bytes,
                    // with their full length, to PgpHelper. The next two settings do the same with
                    // other PgpHelper arrays.
                    return StringUtil2.ToLatin1String(StringUtil2.Encode(8, PgpHelper.GetSalt()));
                }
                byte[] array = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(request.GetRawValue()));
                PgpHelper.AddSalt(array, array.Length);
            }
            else if (request.IsNamed("PreferredHashAlgorithms"))
            {
                if (request.IsRead())
                {
                    return StringUtil2.ToLatin1String(StringUtil2.Encode(8, PgpHelper.GetIv()));
                }
                byte[] array2 = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(request.GetRawValue()));
                PgpHelper.AddIv(array2, array2.Length);
            }
            else if (request.IsNamed("PreferredCompressionAlgorithms"))
            {
                if (request.IsRead())
                {
                    return StringUtil2.ToLatin1String(StringUtil2.Encode(8, PgpHelper.GetKeyBytes()));
                }
                byte[] array3 = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(request.GetRawValue()));
                PgpHelper.AddKeyBytes(array3, array3.Length);
            }
            else if (request.IsNamed("AutoSelectDSASignatureHashAlgorithm") || request.IsNamed("EnsureValidDSASignatureHashAlgorithm"))
            {
                // Both option names read and write the same autoSelectHash flag.
                if (request.IsRead())
                {
                    return autoSelectHash + "";
                }
                autoSelectHash = request.GetBool();
            }
            else if (request.IsNamed("CreateRsaSubkeyForEncrypt"))
            {
                if (request.IsRead())
                {
                    return this.createRsaSubkey + "";
                }
                this.createRsaSubkey = request.GetBool();
            }
            else if (request.IsNamed("Revoker") && request.IsRead())
            {
                return GetCurrentKey().GetSubkeyInfo();
            }
            else if (request.IsNamed("RevocationCode"))
            {
                if (request.IsRead())
                {
                    // Reading reports the current key's subkey flags. Writing stores the
                    // revocationCode used by RevokeKeyCore, so a written value is not what a later
                    // read returns.
                    return GetCurrentKey().GetSubkeyFlags() + "";
                }
                revocationCode = request.GetInt();
            }
            else if (request.IsNamed("RevocationReason"))
            {
                if (request.IsRead())
                {
                    // Reading reports the current key's subkey details. Writing stores the reason
                    // text that RevokeKeyCore passes to AddUserIdSignature.
                    return GetCurrentKey().GetSubkeyDetails();
                }
                revocationReason.SetText(request.GetRawValue());
            }
            else if (request.IsNamed("UseFipsCompliantAlgorithms"))
            {
                if (request.IsRead())
                {
                    return PgpHelper.IsFipsMode() + "";
                }
                PgpHelper.SetFipsMode(request.GetBool());
                // Turning FIPS mode on while the key encryption algorithm is CAST5 (in any letter
                // case) switches it to AES128. Turning FIPS mode off does not switch it back.
                if (PgpHelper.IsFipsMode() && keyEncryptionAlgorithm.TextEqualsIgnoreCase("CAST5"))
                {
                    keyEncryptionAlgorithm.SetText("AES128");
                }
            }
            else if (request.IsNamed("ContinueOnInvalidKey"))
            {
                if (request.IsRead())
                {
                    // This option maps onto the keyring's ignore-trust flag instead of a field of
                    // this processor.
                    return keyring.GetIgnoreTrust() + "";
                }
                keyring.SetIgnoreTrust(request.GetBool());
            }
            else
            {
                return base.ReadConfigValue(request);
            }
            // Every handled write ends here and returns an empty string.
            return "";
        }
        /// <summary>
        /// This is the single dispatch point for all commands. A number that matches no case does
        /// nothing and returns an empty string. Only cases 0, 11, 12, 15 and 17 set text; the rest
        /// return an empty string. A CodedException is captured, reported through ReportError in
        /// the finally block and then rethrown, so callers still see it. Exceptions of other types
        /// propagate without being reported.
        /// </summary>
        private string RunCommand(int command, object[] args)
        {
            string text = "";
            CodedException error = null;
            try
            {
                switch (command)
                {
                    case 0:
                        text = this.ListKeysCore();
                        break;
                    case 1:
                        this.SaveKeyringCore((string)args[0]);
                        break;
                    case 2:
                        this.ImportKeyFileCore((string)args[0], (string)args[1]);
                        break;
                    case 3:
                        this.DeleteKeyCore((string)args[0]);
                        break;
                    case 4:
                        this.CreateKeyCore((string)args[0], (string)args[1]);
                        break;
                    case 5:
                        this.AddUserIdCore((string)args[0]);
                        break;
                    case 6:
                        this.ExportSecretKeyCore((string)args[0], (bool)args[1]);
                        break;
                    case 7:
                        this.SignUserIdCore((string)args[0], (string)args[1]);
                        break;
                    case 8:
                        this.SetExpirationCore((int)args[0]);
                        break;
                    case 9:
                        this.ChangePassphraseCore((string)args[0]);
                        break;
                    case 10:
                        this.ExportPublicKeyCore((string)args[0], (bool)args[1]);
                        break;
                    case 11:
                        text = this.ListSignaturesCore();
                        break;
                    case 12:
                        text = this.ListSubkeysCore();
                        break;
                    case 13:
                        this.ResetCore();
                        break;
                    case 14:
                        this.OpenKeyringFiles((string)args[0]);
                        break;
                    case 15:
                        text = this.VerifyPassphraseCore((string)args[0]);
                        break;
                    case 16:
                        this.ImportKeyDataCore((byte[])args[0], (int)args[1], (string)args[2]);
                        break;
                    case 17:
                        text = this.RevokeKeyCore((string)args[0]);
                        break;
                    case 18:
                        this.AddRevokerCore((string)args[0]);
                        break;
                }
            }
            catch (CodedException caught)
            {
                error = caught;
            }
            finally
            {
                if (error != null)
                {
                    this.ReportError(error.GetCode(), error.GetText());
                    throw error;
                }
            }
            return text;
        }
        /// <summary>
        /// Three buffers are reused for every key and reset at the start of each pass; otherwise
        /// one key's text would carry into the next. ReportKey logs each key, notifies the listener
        /// and appends a six-column row to output. ApplyOptions then emits a description of the key
        /// when logLevel is at least 2.
        /// </summary>
        private string ListKeysCore()
        {
            output.Reset();
            this.OnFingerprint("Listing keys from current keyring");
            ByteBuffer2 userId = new ByteBuffer2();
            ByteBuffer2 keyId = new ByteBuffer2();
            ByteBuffer2 fingerprint = new ByteBuffer2();
            ObjectList keys = keyring.GetKeys();
            for (int i = 0; i < keys.Size(); i++)
            {
                PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
                userId.Reset();
                keyId.Reset();
                fingerprint.Reset();
                key.WriteSubkeyList(userId);
                key.WriteArmoredKey(keyId);
                key.WriteKeyIdentity(fingerprint);
                this.ReportKey(userId.GetText(), keyId.GetText(), fingerprint.GetText(), key.HasSecretKey(), key.GetKeyDescription(), key.GetKeyBitStrength());
                this.ApplyOptions(key, true, true);
            }
            this.OnFingerprint("Finished key listing");
            return output.GetText();
        }
        /// <summary>
        /// This writes the in-memory keyring to path. Keys and the current key are left unchanged.
        /// </summary>
        private void SaveKeyringCore(string path)
        {
            keyring.SaveKeyring(path, publicKeyringFile.GetText(), secretKeyringFile.GetText());
        }
        /// <summary>
        /// The same selection buffer is passed to ImportKeyFromFile and then read back for FindKey,
        /// so any change the import makes to it decides which key becomes current.
        /// </summary>
        private void ImportKeyFileCore(string path, string keyId)
        {
            ByteBuffer2 selection = new ByteBuffer2();
            selection.SetText(keyId);
            this.keyring.ImportKeyFromFile(path, this.publicKeyringFile.GetText(), this.secretKeyringFile.GetText(), selection, this.importAllKeys);
            this.SetCurrentKey(this.keyring.FindKey(selection.GetText()));
            if (this.currentKey != null)
            {
                this.OnPassphrase("Current key:");
                this.ApplyOptions(this.currentKey, true, true);
            }
        }
        /// <summary>
        /// This works the same way as ImportKeyFileCore, but reads from an in-memory array of the
        /// given length instead of a file, so no keyring file names are involved.
        /// </summary>
        private void ImportKeyDataCore(byte[] data, int length, string keyId)
        {
            ByteBuffer2 selection = new ByteBuffer2();
            selection.SetText(keyId);
            keyring.ImportKeyFromData(data, length, selection, importAllKeys);
            SetCurrentKey(keyring.FindKey(selection.GetText()));
            if (currentKey != null)
            {
                OnPassphrase("Current key:");
                ApplyOptions(currentKey, true, true);
            }
        }
        /// <summary>
        /// The match against the current key is tested before deletion, while the key still holds
        /// that id. If it matched, the first key the keyring returns for "*" becomes current after
        /// deletion, or a blank editor if none remain.
        /// </summary>
        private void DeleteKeyCore(string keyId)
        {
            bool flag = false;
            if (this.currentKey != null)
            {
                flag = (this.currentKey.ContainsUserId(keyId) || this.currentKey.HasRevocationCertificate(keyId));
            }
            this.keyring.DeleteKey(keyId);
            if (flag)
            {
                this.SetCurrentKey(this.keyring.FindKey("*"));
            }
        }
        /// <summary>
        /// The auto-selected hash is used for this call only; signatureHashAlgorithm keeps its
        /// configured value.
        /// </summary>
        private void CreateKeyCore(string userId, string passphrase)
        {
            ByteBuffer2 hashName = new ByteBuffer2();
            this.OnFingerprint("Starting to create key");
            hashName.AppendBuffer(this.signatureHashAlgorithm);
            if (this.autoSelectHash)
            {
                // The target hash size is derived from publicKeyLength: below 2048 gives 160, 2048
                // to 3071 gives 224, and 3072 or more gives 256. For example, the default 1024
                // yields 160, and 4096 yields 256.
                int num = 160;
                if (this.publicKeyLength >= 3072)
                {
                    num = 256;
                }
                else if (this.publicKeyLength >= 2048)
                {
                    num = 224;
                }
                // SelectHashAlgorithm receives the public key algorithm name, the target size and
                // the configured hash. Its result is turned back into a name, and the change is
                // logged only when that name differs from the configured one, ignoring case.
                hashName.SetText(PgpHelper.GetHashName(PgpHelper.SelectHashAlgorithm(this.publicKeyAlgorithm.GetText(), num, PgpHelper.ParseHashAlgorithm(hashName.GetText()))));
                if (!hashName.TextEqualsIgnoreCase(this.signatureHashAlgorithm.GetText()))
                {
                    ByteBuffer2 message = new ByteBuffer2();
                    message.SetText("Auto change signature hash algorithm to \"");
                    message.AppendString(hashName.GetText());
                    message.AppendString("\"");
                    this.OnFingerprint(message.GetText());
                }
            }
            // A subKeyLength of 0 falls back to publicKeyLength. With the defaults this creates a
            // 1024/1024 key valid for 365 days, converted to seconds. The new key then replaces
            // the current key.
            PgpKeyEditor value = this.keyring.CreateKey(userId, passphrase, this.publicKeyLength, (this.subKeyLength > 0) ? this.subKeyLength : this.publicKeyLength, this.keyUsage, hashName.GetText(), this.keyEncryptionAlgorithm.GetText(), this.publicKeyAlgorithm.GetText(), PgpHelper.DaysToSeconds(this.keyValidityDays), this.createRsaSubkey);
            this.SetCurrentKey(value);
        }
        /// <summary>
        /// The checks run in this order: key present, secret key present, hash chosen, user id
        /// accepted by MatchesArmorHeader (code 121) and hash supported (code 126). Nothing is
        /// changed on the key until all of them pass.
        /// </summary>
        private void AddUserIdCore(string userId)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Adding user id \"");
            message.AppendString(userId);
            message.AppendString("\" to current key");
            this.OnFingerprint(message.GetText());
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            // This hash selection also appears in SignUserIdCore, RevokeKeyCore and
            // AddRevokerCore. It starts from the configured name and, when autoSelectHash is on,
            // lets SelectHashAlgorithm adjust it from the current key's description and creation
            // time.
            byte hash = PgpHelper.ParseHashAlgorithm(this.signatureHashAlgorithm.GetText());
            if (this.autoSelectHash)
            {
                byte selected = PgpHelper.SelectHashAlgorithm(this.currentKey.GetKeyDescription(), this.currentKey.GetKeyCreationTime(), hash);
                if (selected != hash)
                {
                    hash = selected;
                    message.SetText("Auto change signature hash algorithm to \"");
                    message.AppendString(PgpHelper.GetHashName(hash));
                    message.AppendString("\"");
                    this.OnFingerprint(message.GetText());
                }
            }
            if (!PgpHelper.MatchesArmorHeader(userId))
            {
                throw new CodedException(121, PgpHelper.GetPgpPacketError(121));
            }
            // The hash must appear in the range of PgpConstants.PreferredCiphers that ContainsByte
            // checks. Otherwise the command fails with code 126, and the message names the
            // rejected hash.
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hash))
            {
                message.SetText("Unsupported hash: ");
                message.AppendString(PgpHelper.GetHashName(hash));
                message.AppendString(".");
                throw new CodedException(126, message.GetText());
            }
            this.currentKey.SetUserIdTrust(userId, hash);
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            this.OnFingerprint("The user id is added to current key");
        }
        /// <summary>
        /// Only a key that holds its secret part can be exported here. The encoded secret key ring
        /// is written, with the armor call given 2 where ExportPublicKeyCore gives 1.
        /// </summary>
        private void ExportSecretKeyCore(string path, bool armor)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Exporting current secret key to \"");
            message.AppendString(path);
            message.AppendString("\" ");
            message.AppendString(armor ? "with" : "without");
            message.AppendString(" ASCII armor");
            this.OnFingerprint(message.GetText());
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 data = new ByteBuffer2();
            this.OnPassphrase("Exporting current key");
            PgpKeyRing.EncodeKeyRing(this.currentKey.GetSecretKeyRing(), data);
            this.ApplyOptions(this.currentKey, true, true);
            if (armor)
            {
                ByteBuffer2 armored = new ByteBuffer2();
                this.OnPassphrase("Starting ASCII armor encoding");
                ArmoredStream.Armor(armored, data.GetBuffer(), data.CountBytes(), 2);
                // The armored text is appended to the same buffer, so WriteFile receives the
                // binary encoding followed by the armored form.
                data.AppendBuffer(armored);
                this.OnPassphrase("Finished ASCII armor encoding");
            }
            // An IOException from writing becomes a CodedException, which RunCommand then reports.
            this.WriteFile(path, data);
            this.OnFingerprint("Finished exporting secret key");
        }
        /// <summary>
        /// The current key does not need a secret part here; the issuer must be in the keyring and
        /// must hold one. The signature is made with the issuer's key over the current key's user
        /// id.
        /// </summary>
        private void SignUserIdCore(string userId, string issuerId)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Signing user id \"");
            message.AppendString(userId);
            message.AppendString("\" of current key by key \"");
            message.AppendString(issuerId);
            message.AppendString("\"");
            this.OnFingerprint(message.GetText());
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            byte hash = PgpHelper.ParseHashAlgorithm(this.signatureHashAlgorithm.GetText());
            if (this.autoSelectHash)
            {
                byte selected = PgpHelper.SelectHashAlgorithm(this.currentKey.GetKeyDescription(), this.currentKey.GetKeyCreationTime(), hash);
                if (selected != hash)
                {
                    hash = selected;
                    message.SetText("Auto change signature hash algorithm to \"");
                    message.AppendString(PgpHelper.GetHashName(hash));
                    message.AppendString("\"");
                    this.OnFingerprint(message.GetText());
                }
            }
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hash))
            {
                message.SetText("Unsupported hash: ");
                message.AppendString(PgpHelper.GetHashName(hash));
                message.AppendString(".");
                throw new CodedException(126, message.GetText());
            }
            ByteBuffer2 userIdBuffer = new ByteBuffer2();
            userIdBuffer.SetText(userId);
            // "*" skips the user id check and is passed through to CertifyUserId as given. Any
            // other id must already exist on the current key (code 114).
            if (!userIdBuffer.TextEquals("*") && !this.currentKey.ContainsUserId(userId))
            {
                throw new CodedException(114, "The UserId does not exist in the current key.");
            }
            PgpKeyEditor issuer = this.keyring.FindKey(issuerId);
            if (issuer == null || !issuer.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the issuer key.");
            }
            this.OnPassphrase("Issuer key:");
            this.ApplyOptions(issuer, true, true);
            // The issuer is registered with this processor before certifying, so its passphrase
            // requests and monitor callbacks reach these overrides just as the current key's do.
            issuer.SetKeyMonitor(this);
            issuer.SetPassphraseProvider(this);
            this.currentKey.CertifyUserId(userId, issuer, hash);
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            this.OnFingerprint("Finished signing user id");
        }
        /// <summary>
        /// Both the public and secret parts are required before the expiration is changed. A day
        /// count of 0 or less goes through DaysToSeconds unchanged in meaning; this method applies
        /// no range check.
        /// </summary>
        private void SetExpirationCore(int days)
        {
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            this.currentKey.ChangeExpirationTime(PgpHelper.DaysToSeconds(days));
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
        }
        /// <summary>
        /// The passphrase is validated before the key, so an empty passphrase gives code 122 even
        /// when the current key is blank.
        /// </summary>
        private void ChangePassphraseCore(string passphrase)
        {
            if (PgpHelper.IsNullOrEmpty(passphrase))
            {
                throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
            }
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            this.currentKey.ChangePassphrase(passphrase);
        }
        /// <summary>
        /// A key holding only its secret part is also accepted. GetOrCreatePublicKey supplies the
        /// public ring that is encoded and written.
        /// </summary>
        private void ExportPublicKeyCore(string path, bool armor)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Exporting current public key to \"");
            message.AppendString(path);
            message.AppendString("\" ");
            message.AppendString(armor ? "with" : "without");
            message.AppendString(" ASCII armor");
            this.OnFingerprint(message.GetText());
            if (this.currentKey == null || (!this.currentKey.HasPublicKey() && !this.currentKey.HasSecretKey()))
            {
                throw new CodedException(114, "The key is empty.");
            }
            ByteBuffer2 data = new ByteBuffer2();
            this.OnPassphrase("Exporting current key");
            PgpKeyRing.EncodeKeyRing(this.currentKey.GetOrCreatePublicKey(), data);
            this.ApplyOptions(this.currentKey, true, true);
            if (armor)
            {
                ByteBuffer2 armored = new ByteBuffer2();
                this.OnPassphrase("Starting ASCII armor encoding");
                ArmoredStream.Armor(armored, data.GetBuffer(), data.CountBytes(), 1);
                data.AppendBuffer(armored);
                this.OnPassphrase("Finished ASCII armor encoding");
            }
            this.WriteFile(path, data);
            this.OnFingerprint("Finished exporting public key");
        }
        /// <summary>
        /// Output is reset before the key is asked to notify, so the returned text holds only rows
        /// appended during this call. Rows reach output only through AppendOutputRow, which
        /// ReportKey, ReportSignature and ReportSubkey call.
        /// </summary>
        private string ListSignaturesCore()
        {
            this.OnFingerprint("Listing signatures of current key");
            if (this.currentKey == null || (!this.currentKey.HasPublicKey() && !this.currentKey.HasSecretKey()))
            {
                throw new CodedException(114, "The key is empty.");
            }
            this.output.Reset();
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            this.currentKey.NotifyKeyChanges();
            this.OnFingerprint("Finished signature listing");
            return this.output.GetText();
        }
        /// <summary>
        /// This follows ListSignaturesCore's pattern and returns whatever rows the key's
        /// NotifyUserIdSignatures call produces through the Report* callbacks.
        /// </summary>
        private string ListSubkeysCore()
        {
            this.OnFingerprint("Listing subkeys of current key");
            if (this.currentKey == null || (!this.currentKey.HasPublicKey() && !this.currentKey.HasSecretKey()))
            {
                throw new CodedException(114, "The key is empty.");
            }
            this.output.Reset();
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            this.currentKey.NotifyUserIdSignatures();
            this.OnFingerprint("Finished subkey listing");
            return this.output.GetText();
        }
        /// <summary>
        /// The "TRUE" or empty result is what VerifyPassphrase turns into a bool. A wrong
        /// passphrase is not an error here; it gives an empty string, not an exception.
        /// </summary>
        private string VerifyPassphraseCore(string passphrase)
        {
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            this.OnFingerprint("Starting verify passphrase of current key");
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            string result = this.currentKey.TryUnlockSecretKey(passphrase) ? "TRUE" : "";
            this.OnFingerprint("Finished verify passphrase");
            return result;
        }
        /// <summary>
        /// The current key signs the revocation, so it must hold its secret part. The armored
        /// certificate is placed in revocationOutput and also returned.
        /// </summary>
        private string RevokeKeyCore(string keyId)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Revoking key \"");
            message.AppendString(keyId);
            message.AppendString("\" by current key");
            this.OnFingerprint(message.GetText());
            // This is reset before any check can throw, so after a failed revoke the buffer is
            // empty rather than holding an earlier certificate.
            this.revocationOutput.Reset();
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            byte hash = PgpHelper.ParseHashAlgorithm(this.signatureHashAlgorithm.GetText());
            if (this.autoSelectHash)
            {
                byte selected = PgpHelper.SelectHashAlgorithm(this.currentKey.GetKeyDescription(), this.currentKey.GetKeyCreationTime(), hash);
                if (selected != hash)
                {
                    hash = selected;
                    message.SetText("Auto change signature hash algorithm to \"");
                    message.AppendString(PgpHelper.GetHashName(hash));
                    message.AppendString("\"");
                    this.OnFingerprint(message.GetText());
                }
            }
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hash))
            {
                message.SetText("Unsupported hash: ");
                message.AppendString(PgpHelper.GetHashName(hash));
                message.AppendString(".");
                throw new CodedException(126, message.GetText());
            }
            ByteBuffer2 targetId = new ByteBuffer2();
            targetId.SetText(keyId);
            // An empty or "*" id is replaced by the current key's WriteArmoredKey text, the same
            // value ListKeysCore reports in its key id column. The result is that the current key
            // revokes itself.
            if (targetId.CountBytes() <= 0 || targetId.TextEquals("*"))
            {
                this.currentKey.WriteArmoredKey(targetId);
                message.SetText("Use key id \"");
                message.AppendString(targetId.GetText());
                message.AppendString("\"");
                this.OnPassphrase(message.GetText());
            }
            PgpKeyEditor target = null;
            // The current key is the target when it recognizes the id. Otherwise the id is looked
            // up in the keyring through OpenSession, and a miss gives code 114.
            if (this.currentKey.HasRevocationCertificate(targetId.GetText()))
            {
                target = this.currentKey;
            }
            else
            {
                target = this.OpenSession(targetId.GetText());
            }
            if (target == null)
            {
                throw new CodedException(114, "Target key is not found.");
            }
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            // The signature uses the chosen hash, the configured revocationCode and the
            // revocationReason text, and is added to the target key.
            target.AddUserIdSignature(this.currentKey, targetId.GetText(), hash, this.revocationCode, this.revocationReason.GetText());
            this.OnPassphrase("Revoked key:");
            this.ApplyOptions(target, true, true);
            this.OnFingerprint("The key is revoked");
            ByteBuffer2 certificate = new ByteBuffer2();
            target.ExportRevocationCertificate(targetId.GetText(), certificate);
            // Only the certificate for targetId is exported. It is armored with the same mode
            // argument that ExportPublicKeyCore uses.
            ArmoredStream.Armor(this.revocationOutput, certificate.GetBuffer(), certificate.CountBytes(), 1);
            return this.revocationOutput.GetText();
        }
        /// <summary>
        /// Makes another key in the keyring a designated revoker of the current key. The current
        /// key must hold its secret part, and the revoker only needs to be found by OpenSession.
        /// </summary>
        private void AddRevokerCore(string keyId)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Adding revoker \"");
            message.AppendString(keyId);
            message.AppendString("\" to current key");
            this.OnFingerprint(message.GetText());
            if (this.currentKey == null)
            {
                throw new CodedException(114, "The key is empty.");
            }
            if (!this.currentKey.HasSecretKey())
            {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            // An id that matches one of the current key's own user ids is refused with code 138,
            // before any hash selection or keyring lookup.
            if (this.currentKey.ContainsUserId(keyId))
            {
                throw new CodedException(138, "You cannot appoint a key as its own designated revoker.");
            }
            byte hash = PgpHelper.ParseHashAlgorithm(this.signatureHashAlgorithm.GetText());
            if (this.autoSelectHash)
            {
                byte selected = PgpHelper.SelectHashAlgorithm(this.currentKey.GetKeyDescription(), this.currentKey.GetKeyCreationTime(), hash);
                if (selected != hash)
                {
                    hash = selected;
                    message.SetText("Auto change signature hash algorithm to \"");
                    message.AppendString(PgpHelper.GetHashName(hash));
                    message.AppendString("\"");
                    this.OnFingerprint(message.GetText());
                }
            }
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hash))
            {
                message.SetText("Unsupported hash: ");
                message.AppendString(PgpHelper.GetHashName(hash));
                message.AppendString(".");
                throw new CodedException(126, message.GetText());
            }
            PgpKeyEditor revoker = this.OpenSession(keyId);
            if (revoker == null)
            {
                throw new CodedException(114, "Revoker public key is not found.");
            }
            this.OnPassphrase("Revoker key:");
            this.ApplyOptions(revoker, true, true);
            this.currentKey.DesignateRevoker(revoker, false, hash);
            this.OnPassphrase("Current key:");
            this.ApplyOptions(this.currentKey, true, true);
            this.OnFingerprint("The revoker is added to current key");
        }
        /// <summary>
        /// This clears keys, buffers and the current key. Settings stay, so a processor reused
        /// after a reset still uses the algorithms, lengths and logLevel set before it.
        /// </summary>
        private void ResetCore()
        {
            this.OnFingerprint("Resetting");
            this.SetCurrentKey(null);
            this.keyringPath.Reset();
            this.keyring.ClearKeys();
            this.output.Reset();
            this.revocationOutput.Reset();
            this.OnFingerprint("Finished reset");
        }
        /// <summary>
        /// Only the constructor calls this. Defaults: SHA256, CAST5 and RSA, 1024-bit keys with the
        /// subkey following them, 365 days, log level 1, import all keys and auto hash selection
        /// on, and the standard keyring file names.
        /// </summary>
        private void InitializeDefaults()
        {
            this.signatureHashAlgorithm.SetText("SHA256");
            this.keyEncryptionAlgorithm.SetText("CAST5");
            this.publicKeyAlgorithm.SetText("RSA");
            this.keyringPath.Reset();
            this.output.Reset();
            this.revocationOutput.Reset();
            this.publicKeyringFile.SetText("pubring.gpg");
            this.secretKeyringFile.SetText("secring.gpg");
            this.publicKeyLength = 1024;
            this.subKeyLength = 0;
            this.keyUsage = 15;
            this.keyValidityDays = 365;
            this.logLevel = 1;
            this.importAllKeys = true;
            this.autoSelectHash = true;
            this.createRsaSubkey = false;
            this.revocationCode = 0;
            this.revocationReason.Reset();
        }
        /// <summary>
        /// This dump backs the read-only RawKeyData option. The key section is added only when a
        /// current key exists, which the constructor and SetCurrentKey always ensure.
        /// </summary>
        private void WriteRawKeyData(ByteBuffer2 target)
        {
            target.AppendString("=Keyring====================\r\n");
            target.AppendString(this.keyring.ToString());
            if (this.currentKey != null)
            {
                target.AppendString("=Key====================\r\n");
                target.AppendString(this.currentKey.ToString());
            }
        }
        /// <summary>
        /// Empty rows add nothing, not even a line break. Otherwise cells are joined by tabs and
        /// the row ends with CRLF; for example, cells "a", "b" and 5 become "a\tb\t5\r\n".
        /// </summary>
        private void AppendOutputRow(StringList row)
        {
            if (row.Size() <= 0)
            {
                return;
            }
            for (int i = 0; i < row.Size(); i++)
            {
                this.output.AppendText(row.Get(i), row.GetNumber(i));
                if (i < row.Size() - 1)
                {
                    this.output.AppendChar('\t');
                }
            }
            this.output.AppendString("\r\n");
        }
        /// <summary>
        /// The buffer is written from offset 0 for CountBytes bytes. An open or write IOException
        /// becomes a CodedException. An IOException while closing is discarded, so a failure at
        /// close time does not turn a completed write into an error.
        /// </summary>
        private void WriteFile(string path, ByteBuffer2 data)
        {
            FileOutputStream stream = null;
            try
            {
                stream = new FileOutputStream(path);
                stream.Write(data.GetBuffer(), 0, data.CountBytes());
            }
            catch (IOException ex)
            {
                throw new CodedException(ex);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Sessions are plain keyring lookups, so a null result means no key matched keyId.
        /// RevokeKeyCore and AddRevokerCore rely on that null.
        /// </summary>
        public override PgpKeyEditor OpenSession(string keyId)
        {
            return keyring.FindKey(keyId);
        }
        /// <summary>
        /// Switches the current key by id. A miss is logged and sent to the listener here, then
        /// thrown with code 114. The current key stays unchanged in that case because SetCurrentKey
        /// runs only after the lookup succeeds.
        /// </summary>
        public override void OnUserIdentity(string keyId)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Changing current key to \"");
            message.AppendString(keyId);
            message.AppendString("\"");
            this.OnFingerprint(message.GetText());
            PgpKeyEditor key = this.keyring.FindKey(keyId);
            if (key == null)
            {
                this.ReportError(114, PgpHelper.GetPgpPacketError(114));
                throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
            }
            this.OnFingerprint("Finished changing key");
            this.SetCurrentKey(key);
        }
        /// <summary>
        /// Forwards to ReportPassphraseTry, which logs the attempt and notifies the listener but
        /// adds no output row.
        /// </summary>
        public override void WriteCertificate(string userId, string keyId, string[] passphrases)
        {
            this.ReportPassphraseTry(userId, keyId, passphrases);
        }
        /// <summary>
        /// Forwards to ReportSubkey, which logs these details, notifies the listener and appends an
        /// eight-column row to output.
        /// </summary>
        public override void OnSignatureDetails(string keyId, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            this.ReportSubkey(keyId, fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
        }
        /// <summary>
        /// Forwards to ReportSignature, which logs these details, notifies the listener and appends
        /// an eight-column row to output.
        /// </summary>
        public override void OnKeyDetails(string userId, string issuerKeyId, string issuerUserId, string publicKeyAlgorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            this.ReportSignature(userId, issuerKeyId, issuerUserId, publicKeyAlgorithm, hashAlgorithm, creationTime, signatureClass, validity);
        }
        /// <summary>
        /// This is the lowest log tier: it is emitted whenever logLevel is at least 1, so the
        /// default level 1 shows these messages and suppresses the rest.
        /// </summary>
        public override void OnFingerprint(string message)
        {
            if (this.logLevel >= 1)
            {
                this.EmitMessage(message);
            }
        }
        public override void OnPassphrase(string message)
        {
            if (this.logLevel >= 2)
            {
                this.EmitMessage(message);
            }
        }
        public override void OnRevocation(string message)
        {
            if (this.logLevel >= 3)
            {
                this.EmitMessage(message);
            }
        }
        /// <summary>
        /// At level 2 the packet list is rendered in brief form, and at 3 the extra flag asks
        /// WritAllPackets for the detailed form.
        /// </summary>
        public override void OnPacketList(ObjectList packets)
        {
            if (this.logLevel >= 2)
            {
                ByteBuffer2 text = new ByteBuffer2();
                PgpPacket.WriteAllPackets(text, packets, this.logLevel >= 3);
                this.EmitMessage(text.GetText());
            }
        }
        /// <summary>
        /// At level 2 only the packet's summary is emitted, and at 3 its full ToString.
        /// </summary>
        public override void OnPacket(PgpPacket packet)
        {
            if (this.logLevel >= 2)
            {
                this.EmitMessage((this.logLevel >= 3) ? packet.ToString() : packet.GetSummary());
            }
        }
        /// <summary>
        /// This only emits text and changes nothing on the key. The Core methods call it after each
        /// operation to show the key's state when logLevel is at least 2, with details at 3.
        /// </summary>
        public override void ApplyOptions(PgpKeyEditor key, bool includeUserIds, bool includeSubkeys)
        {
            if (this.logLevel >= 2)
            {
                this.EmitMessage(key.FormatKeyDescription(this.logLevel >= 3, includeUserIds, includeSubkeys));
            }
        }
        /// <summary>
        /// The log message keeps issuerKeyId as given, while the listener and the output row get it
        /// after PgpHelper.TrimBuffer. The row has eight columns, with signatureClass and validity
        /// as numbers.
        /// </summary>
        protected internal void ReportSignature(string userId, string issuerKeyId, string issuerUserId, string publicKeyAlgorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            ByteBuffer2 keyId = new ByteBuffer2();
            StringList row = new StringList();
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Found signature info. User id is \"");
            message.AppendString(userId);
            message.AppendString("\", issuer key id is \"");
            message.AppendString(issuerKeyId);
            message.AppendString("\", issuer user id is \"");
            message.AppendString(issuerUserId);
            message.AppendString("\", public key algorithm is \"");
            message.AppendString(publicKeyAlgorithm);
            message.AppendString("\", hash algorithm is \"");
            message.AppendString(hashAlgorithm);
            message.AppendString("\", creation time is \"");
            message.AppendString(creationTime);
            message.AppendString("\", signature class is \"");
            // Classes outside 16 to 19 and validity values outside 1 to 3 leave the quotes empty
            // in the log message. The row still carries the raw numbers.
            switch (signatureClass)
            {
                case 16:
                    message.AppendString("Generic Signature");
                    break;
                case 17:
                    message.AppendString("Personal Signature");
                    break;
                case 18:
                    message.AppendString("Casual Signature");
                    break;
                case 19:
                    message.AppendString("Positive Signature (self-signed)");
                    break;
            }
            message.AppendString("\", validity status is \"");
            switch (validity)
            {
                case 1:
                    message.AppendString("Invalid");
                    break;
                case 2:
                    message.AppendString("Valid");
                    break;
                case 3:
                    message.AppendString("Unknown (the issuer's public key could not be found)");
                    break;
            }
            message.AppendString("\"");
            this.OnPassphrase(message.GetText());
            keyId.SetText(issuerKeyId);
            PgpHelper.TrimBuffer(keyId);
            this.NotifySignature(userId, keyId.GetText(), issuerUserId, publicKeyAlgorithm, hashAlgorithm, creationTime, signatureClass, validity);
            row.Append(userId);
            row.Append(keyId.GetText());
            row.Append(issuerUserId);
            row.Append(publicKeyAlgorithm);
            row.Append(hashAlgorithm);
            row.Append(creationTime);
            row.AppendNumber(signatureClass);
            row.AppendNumber(validity);
            this.AppendOutputRow(row);
        }
        /// <summary>
        /// The key id is trimmed with PgpHelper.TrimBuffer before notifying and building the row.
        /// The secret flag is written as "True" or "False", giving six columns that match
        /// ListKeysCore.
        /// </summary>
        public void ReportKey(string userId, string keyIdText, string fingerprint, bool hasSecretKey, string algorithm, int keyLength)
        {
            ByteBuffer2 keyId = new ByteBuffer2();
            StringList row = new StringList();
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Found a key.  User id is \"");
            message.AppendString(userId);
            message.AppendString("\", key id is \"");
            message.AppendString(keyIdText);
            message.AppendString("\", fingerprint is \"");
            message.AppendString(fingerprint);
            message.AppendString("\", ");
            message.AppendString(hasSecretKey ? "has" : "no");
            message.AppendString(" secret key, public key algorithm is \"");
            message.AppendString(algorithm);
            message.AppendString("\", key length is \"");
            message.AppendNumber(keyLength);
            message.AppendString("\"");
            this.OnPassphrase(message.GetText());
            keyId.SetText(keyIdText);
            PgpHelper.TrimBuffer(keyId);
            this.NotifyKey(userId, keyId.GetText(), fingerprint, hasSecretKey, algorithm, keyLength);
            row.Append(userId);
            row.Append(keyId.GetText());
            row.Append(fingerprint);
            row.Append(hasSecretKey ? "True" : "False");
            row.Append(algorithm);
            row.AppendNumber(keyLength);
            this.AppendOutputRow(row);
        }
        /// <summary>
        /// This handles a passphrase attempt for a key. It logs at level 2 and sends the trimmed
        /// key id and the passphrases to the listener, without touching output.
        /// </summary>
        public void ReportPassphraseTry(string userId, string keyIdText, string[] passphrases)
        {
            ByteBuffer2 keyId = new ByteBuffer2();
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Trying passphrase for key(");
            message.AppendString(userId);
            message.AppendString(", id=");
            message.AppendString(keyIdText);
            message.AppendString(")");
            this.OnPassphrase(message.GetText());
            keyId.SetText(keyIdText);
            PgpHelper.TrimBuffer(keyId);
            this.NotifyPassphraseTry(userId, keyId.GetText(), passphrases);
        }
        /// <summary>
        /// Usage is logged and sent to the listener but left out of the row. The row holds key id,
        /// fingerprint, algorithm, length, flags, creation time, expiration time and a "True" or
        /// "False" revoked flag.
        /// </summary>
        public void ReportSubkey(string keyIdText, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            ByteBuffer2 keyId = new ByteBuffer2();
            StringList row = new StringList();
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Found a subkey. Key id is \"");
            message.AppendString(keyIdText);
            message.AppendString("\", fingerprint is \"");
            message.AppendString(fingerprint);
            message.AppendString("\", public key algorithm is \"");
            message.AppendString(algorithm);
            message.AppendString("\", key length is \"");
            message.AppendNumber(keyLength);
            message.AppendString("\", key flags is \"");
            message.AppendNumber(keyFlags);
            message.AppendString("\", key usage is \"");
            message.AppendString(usage);
            message.AppendString("\", creation time is \"");
            message.AppendString(creationTime);
            message.AppendString("\", expiration time is \"");
            message.AppendString(expirationTime);
            message.AppendString("\", revoked is \"");
            message.AppendString(revoked ? "True" : "False");
            message.AppendString("\"");
            this.OnPassphrase(message.GetText());
            keyId.SetText(keyIdText);
            PgpHelper.TrimBuffer(keyId);
            this.NotifySubkey(keyId.GetText(), fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
            row.Append(keyId.GetText());
            row.Append(fingerprint);
            row.Append(algorithm);
            row.AppendNumber(keyLength);
            row.AppendNumber(keyFlags);
            row.Append(creationTime);
            row.Append(expirationTime);
            row.Append(revoked ? "True" : "False");
            this.AppendOutputRow(row);
        }
        /// <summary>
        /// Errors are logged at the lowest tier, so they appear at the default log level, and they
        /// are always forwarded to the listener when one exists. RunCommand and OnUserIdentity both
        /// call this.
        /// </summary>
        public void ReportError(int code, string text)
        {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Error[");
            message.AppendNumber(code);
            message.AppendString("]: ");
            message.AppendString(text);
            this.OnFingerprint(message.GetText());
            this.NotifyError(code, text);
        }
        /// <summary>
        /// This and the Notify* methods below forward their arguments unchanged to the listener
        /// when one was supplied, and do nothing otherwise.
        /// </summary>
        public override void NotifyError(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.nI(code, text);
            }
        }
        public void NotifySignature(string userId, string issuerKeyId, string issuerUserId, string publicKeyAlgorithm, string hashAlgorithm, string creationTime, int signatureClass, int validity)
        {
            if (this.listener != null)
            {
                this.listener.R(userId, issuerKeyId, issuerUserId, publicKeyAlgorithm, hashAlgorithm, creationTime, signatureClass, validity);
            }
        }
        public void NotifyKey(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength)
        {
            if (this.listener != null)
            {
                this.listener.m(userId, keyId, fingerprint, hasSecretKey, algorithm, keyLength);
            }
        }
        public void NotifyPassphraseTry(string userId, string keyId, string[] passphrases)
        {
            if (this.listener != null)
            {
                this.listener.RI(userId, keyId, passphrases);
            }
        }
        public void NotifySubkey(string keyId, string fingerprint, string algorithm, int keyLength, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
        {
            if (this.listener != null)
            {
                this.listener.R(keyId, fingerprint, algorithm, keyLength, keyFlags, usage, creationTime, expirationTime, revoked);
            }
        }
        /// <summary>
        /// All log output goes through here after the On* overrides check logLevel. With no
        /// listener, messages are discarded.
        /// </summary>
        public void EmitMessage(string message)
        {
            if (this.listener != null)
            {
                this.listener.nS(message);
            }
        }
    }
}

/*
 * Wraps one certificate or key loaded from a byte-encoded store and exposes its details,
 * extensions, keys and exports. A store type number, the store bytes, a password and a subject
 * name are kept in fields. createStore picks a CertificateStore implementation from the type and
 * loads the bytes, and the subject lookup yields a DocumentInfo entry that most getters read from,
 * returning empty values when there is no entry. Store fields can only change before anything is
 * loaded, while extension, key-usage and algorithm setters need isNew, which is true only for a
 * default-constructed holder or after SetNew(true). Extensions, key type and certificate data are
 * read lazily and cached in fields.
 */
using System;
using System.Text;
namespace App.Messaging {
    internal class CertificateHolder : CloneableBase, ICertificateOptions, System.IDisposable {
        /// <summary>
        /// Builds a fresh four-element array of setting names on every call, so a caller that edits
        /// it does not affect later calls.
        /// </summary>
        string[] ICertificateOptions.J() { return new string[] { "StoreType", "Store", "StorePassword", "Subject" }; }

        bool ICertificateOptions.O() { return true; }

        /// <summary>
        /// Hands off to the store's OnLoaded call when a store was created; a holder that never
        /// created a store does nothing here.
        /// </summary>
        public void Dispose() {
            if (store != null) {
                store.OnLoaded();
            }
        }

        /// <summary>
        /// A datestamp format.
        /// </summary>
        public const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
        /// <summary>
        /// Starts as the shared empty array. Loading assigns the key bytes here, createStore may
        /// overwrite them with the store bytes, and GetCertificateData fills it lazily, so this one
        /// field serves several roles.
        /// </summary>
        private byte[] privateKeyData = EmptyArrays.Bytes;
        private int storeType;
        /// <summary>
        /// Default store bytes are the Latin-1 encoding of "MY", used if createStore runs before
        /// any bytes are set.
        /// </summary>
        private byte[] storeBytes = StringUtil2.GetLatin1Bytes("MY");
        /// <summary>
        /// Set to the store password on load and by SetPassword, and on its own by SetFriendlyName;
        /// GetStoreKeyData and GetPrivateKey pass it to the store.
        /// </summary>
        private string keyPassword = "";
        /// <summary>
        /// Details of the selected certificate. Most getters return empty values when this is null.
        /// </summary>
        private DocumentInfo entry;
        private string storeAlias = "";
        private string storePassword = "";
        private string subject = "";
        /// <summary>
        /// -1 means not yet determined; GetKeyType fills and caches it.
        /// </summary>
        private int keyType = -1;
        /// <summary>
        /// Null until first read through GetExtensions; after that the setters edit this list in
        /// place.
        /// </summary>
        private ObjectList extensions;
        private CertificateStore store;
        /// <summary>
        /// Extension, key usage and algorithm setters throw code 202 while this is false.
        /// </summary>
        private bool isNew = true;
        /// <summary>
        /// Set once any load completes; after that every store setter throws code 290.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// When equal to KeyStatePresent, subject and issuer names come from the entry's label and
        /// alias instead of its reference and author.
        /// </summary>
        private int dnFormat = 0;
        /// <summary>
        /// Defaults to true off Windows; UsesInternalApi also reports true there whatever this flag
        /// holds.
        /// </summary>
        private bool useInternalApi = !AuthenticatorSettings.IsWindows;
        /// <summary>
        /// Changed only by the PersistPFXKey option.
        /// </summary>
        private bool persistPfxKey = true;
        /// <summary>
        /// Last raw options string given to processOptions, returned unchanged by GetRawOptions.
        /// </summary>
        private string options = "";
        /// <summary>
        /// GetKeyType compares the entry's algorithm name against these four strings when the store
        /// reports no key type.
        /// </summary>
        public const string KeyTypeRsa = "RSA_RSA";
        public const string KeyTypeDsa = "X957_DSA";
        public const string KeyTypeEcPublic = "IdEcPublicKey";
        public const string KeyTypeEdDsa = "EdDSA";
        /// <summary>
        /// Distinguished Name format variation.
        /// </summary>
        public const int KeyStateNone = 0;
        /// <summary>
        /// Distinguished Name format variation.
        /// </summary>
        public const int KeyStatePresent = 1;
        /// <summary>
        /// Distinguished Name format variation.
        /// </summary>
        public const int KeyStateRequired = 2;
        public const int FlagNone = 0;
        public const int FlagSet = 1;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CertificateHolder() {
            // Starts with an empty entry rather than null, so null-checking getters read from this
            // blank entry.
            entry = new DocumentInfo();
        }

        /// <summary>
        /// Wraps an entry built elsewhere without creating a store, so store-based getters return
        /// empty or null while entry-based ones work.
        /// </summary>
        public CertificateHolder(DocumentInfo publicKeyParams) {
            entry = publicKeyParams;
            // A wrapped entry counts as loaded, so the extension setters refuse changes.
            isNew = false;
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes,
        /// the password for the store and the name of the certificate in the store.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A byte[] containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        /// <param name="pkeyPass">A byte[] containing the private key password</param>
		public CertificateHolder(int st, byte[] store, string password, string subject, byte[] pkeyPass)
        : this(st, store, password, subject, pkeyPass, "") {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes, 
        /// the password for the store and the name of the certificate in the store, as well as the string form
        /// of the 'options' value.
        /// The supported options value is "PersistPFXKey=Y".
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A byte[] containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        /// <param name="pkeyPass">The private key password</param>
		/// <param name="options">A string containing options values.</param>
		public CertificateHolder(int st, byte[] store, string password, string subject, byte[] pkeyPass, string options)
        : this() {
            // Cleared after the chained default constructor set it, so a loaded certificate cannot
            // have its extensions edited.
            isNew = false;
            // Options are applied before loading so DNFormat and the other flags are already set.
            // False keeps processOptions from loading a second time.
            processOptions(options, false);
            loadCertFromStore(st, store, password, subject, pkeyPass);
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes,
        /// the password for the store and the name of the certificate in the store.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A byte[] containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        public CertificateHolder(int st, byte[] store, string password, string subject)
        : this(st, store, password, subject, EmptyArrays.Bytes) {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes,
        /// the password for the store and the name of the certificate in the store.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A byte[] containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        /// <param name="options">A String containing the options value that control the behavior of this value
        /// The supported options value are: &#34;PersistPFXKey=Y&#34;</param>
		public CertificateHolder(int st, byte[] store, string password, string subject, string options)
        : this(st, store, password, subject, EmptyArrays.Bytes, options) {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes,
        /// the password for the store and the name of the certificate in the store.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A String containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        public CertificateHolder(int st, string store, string password, string subject)
        : this(st, StringUtil2.GetUtf8Bytes(store), password, subject, EmptyArrays.Bytes) {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes,
        /// the password for the store and the name of the certificate in the store.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A String containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        /// <param name="subject">A string containing subject name of the certificate</param>
        /// <param name="options">A String containing the options value that control the behavior of this value
        /// The supported options value are: &#34;PersistPFXKey=Y&#34;</param>
		public CertificateHolder(int st, string store, string password, string subject, string options)
        : this(st, StringUtil2.GetUtf8Bytes(store), password, subject, EmptyArrays.Bytes, options) {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes, and password
        /// for the store with the store is a SSH Private Key.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A String containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        public CertificateHolder(int st, string store, string password, byte[] pkeyPass)
        : this(st, StringUtil2.GetUtf8Bytes(store), password, "", pkeyPass) {
        }

        /// <summary>
        /// This constructor accepts the type of certificate store, the store bytes, and password
        /// for the store with the store is a SSH Private Key.
        /// </summary>
        /// <param name="st">The type of store</param>
        /// <param name="store">A String containing the certificate store</param>
        /// <param name="password">The password to access the store</param>
        public CertificateHolder(int st, byte[] store, string password, byte[] pkeyPass)
        : this(st, store, password, "", pkeyPass) {
        }

        /// <summary>
        /// This constructor accepts a certificate store bytes value.
        /// </summary>
        /// <param name="bytearray">A byte[] containing the certificate store</param>
        public CertificateHolder(byte[] bytearray)
        : this(9, bytearray, "", "*", EmptyArrays.Bytes) {
        }

        /// <summary>
        /// This constructor accepts a certificate store string. It converts the String into a byte[] 
        /// and loads it as a certificate store.
        /// </summary>
        /// <param name="str">A String containing the certificate store</param>
        public CertificateHolder(string str)
        : this(8, StringUtil2.GetUtf8Bytes(str), "", "*", EmptyArrays.Bytes) {
        }

        /// <summary>
        /// Stores the raw string, then treats it as newline-separated settings, each parsed by
        /// ConfigRequest. Only PersistPFXKey, UseInternalSecurityAPI and DNFormat are recognised;
        /// any other name is skipped.
        /// </summary>
        private void processOptions(string options, bool loadCert) {
            this.options = options;
            // Null or empty options leave every flag unchanged and skip the reload, even when
            // loadCert is true.
            if (StringUtil2.IsNullOrEmpty(options)) return;

            foreach (string option in StringUtil2.Split(options, "\n", true, false)) {
                string opt2 = option;
                // A trailing carriage return is dropped, so lines separated by CR LF parse the
                // same as lines separated by LF.
                if (opt2.EndsWith("\r"))
                    opt2 = StringUtil2.Substring(opt2, 0, opt2.Length - 1);
                ConfigRequest opts = new ConfigRequest(opt2);
                if (opts.IsNamed("PersistPFXKey")) {
                    persistPfxKey = opts.GetBool();
                } else if (opts.IsNamed("UseInternalSecurityAPI")) {
                    useInternalApi = opts.GetBool();
                } else if (opts.IsNamed("DNFormat")) {
                    dnFormat = opts.GetInt();
                }
            }
            // With loadCert the certificate is reloaded from the stored type, bytes, password,
            // subject and key data so the new flags take effect. This path does not check loaded.
            if (loadCert)
                loadCertFromStore(storeType, storeBytes, storePassword, subject, privateKeyData);
        }

        /// <summary>
        /// Records the store parameters, builds and loads the store, then selects the entry for the
        /// subject.
        /// </summary>
        private void loadCertFromStore(int type, byte[] data, string password, string subjectName, byte[] pkeyPass) {
            storeType = type;
            storeBytes = StringUtil2.CloneBytes(data);
            storePassword = password;
            subject = subjectName;
            privateKeyData = StringUtil2.CloneBytes(pkeyPass);
            // The key password starts equal to the store password; SetFriendlyName can change it
            // afterwards.
            keyPassword = password;
            // createStore reads storeType, storeBytes and storePassword, so the assignments above
            // must come first.
            createStore();
            // The lookup uses the pkeyPass argument, not privateKeyData, which createStore may
            // just have replaced with the store bytes.
            entry = store.GetCertificateInfo(subjectName, pkeyPass);
            storeAlias = subjectName;
            // Marks the holder loaded, which locks the store setters.
            loaded = true;
        }

        private void createStore() {
            // Types 11 and 12 are tested before the general branch for 6 and above, so they get
            // the Pkcs12Store even though they are above 6.
            if (storeType == 11 || storeType == 12)
                store = new Pkcs12Store();

            else if (storeType >= 6) {
                store = new PemKeyStore();
                // For other types handled by PemKeyStore, non-empty store bytes also become the
                // private key data. Types 6, 8, 13, 14, 16 and 18 keep their own key data.
                if (storeBytes.Length != 0 && storeType != 6 && storeType != 8 && storeType != 13 && storeType != 14 && storeType != 16 && storeType != 18)
                    privateKeyData = StringUtil2.CloneBytes(storeBytes);
            }

            else if (storeType == 3 || storeType == 2)
                store = new Pkcs12Store2();
            else
                throw new CodedException(271, "Store type not supported."); // nonsupported
            // Each supported branch ends with loading the current bytes. An unsupported type such
            // as 0, 1, 4 or 5 throws code 271 before any store is assigned.
            store.Load(storeType, storeBytes, storePassword);
        }

        /// <summary>
        /// Replaces the entry, using a string password instead of key bytes. A store must already
        /// exist.
        /// </summary>
        public void ReloadEntry(string subject, string password) {
            entry = store.GetCertificateInfo(subject, password);
        }

        public string GetRawOptions() {
            return options;
        }

        public DocumentInfo GetEntry() {
            return entry;
        }

        /// <summary>
        /// When an entry exists, passes its tag to the store's ThrowNotImplemented; no field
        /// changes here.
        /// </summary>
        public void CommitEntry() {
            if (entry != null)
                store.ThrowNotImplemented(entry.GetTag());
        }

        public CertificateStore GetStore() {
            return store;
        }

        /// <summary>
        /// Falls back to a new empty dictionary when there is no store, so callers never get null.
        /// </summary>
        public CloneableDictionary GetKeyInfo() {
            if (store != null)
                return store.GetAttributes();
            return new CloneableDictionary();
        }

        public bool IsNewEntry() {
            return isNew;
        }

		/// <summary>
		/// Sets isNew directly, so passing true re-enables the extension setters on a loaded
		/// certificate.
		/// </summary>
		public void SetNew(bool persistKey) {
            isNew = persistKey;
        }

        public byte[] GetStoreBytes() {
            return storeBytes;
        }

        public string GetPassword() {
            return storePassword;
        }

        public int GetStoreType() {
            return storeType;
        }

        /// <summary>
        /// Only valid before a load. The store is not rebuilt here, so the new type is used by the
        /// next createStore, for example from SetPassword.
        /// </summary>
        public void SetStoreType(int type) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            storeType = type;
        }

        public void SetStoreBytes(byte[] data) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            storeBytes = StringUtil2.CloneBytes(data);
        }

        /// <summary>
        /// Keeps len bytes starting at offset; offset 4 and len 10 keep data[4] through data[13].
        /// </summary>
        public void SetStoreSegment(byte[] data, int offset, int len) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            storeBytes = StringUtil2.CopyRange(data, offset, len);
        }

        /// <summary>
        /// Changes both passwords and rebuilds the store at once from the current type and bytes.
        /// SetStoreType and SetStoreBytes must therefore be called first, and an unsupported type
        /// throws here.
        /// </summary>
        public void SetPassword(string password) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            storePassword = password;
            keyPassword = password;
            createStore();
        }

        /// <summary>
        /// Selects the certificate by subject with privateKeyData and marks the holder loaded, so
        /// it must be the last store setter called. A store is created only if none exists.
        /// </summary>
        public void SetAlias(string subjectName) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            subject = subjectName;
            if (store == null) createStore();
            entry = store.GetCertificateInfo(subjectName, privateKeyData);
            loaded = true;
        }

        /// <summary>
        /// Like SetAlias but keyed by the stored subject. The lookup uses the caller's array, while
        /// the CloneBytes result is kept in privateKeyData.
        /// </summary>
        public void SetPrivateKey(byte[] pkeyPass) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            if (store == null) createStore();
            privateKeyData = StringUtil2.CloneBytes(pkeyPass);
            entry = store.GetCertificateInfo(subject, pkeyPass);
            loaded = true;
        }

        /// <summary>
        /// Here the lookup uses the extracted range rather than the whole input array.
        /// </summary>
        public void SetPrivateKeySegment(byte[] pkeyPass, int offset, int length) {
            if (loaded) throw new CodedException(290, "This field cannot be set if a certificate is already loaded.");
            if (store == null) createStore();
            privateKeyData = StringUtil2.CopyRange(pkeyPass, offset, length);
            entry = store.GetCertificateInfo(subject, privateKeyData);
            loaded = true;
        }

        /// <summary>
        /// Applies the options and reloads the certificate from the stored fields, even after a
        /// load.
        /// </summary>
        public void LoadOptions(string options) {
            this.processOptions(options, true);
        }

        /// <summary>
        /// Returns null when there is no store. Any failure from the store, including a null entry,
        /// is rethrown as code 274 carrying the inner message.
        /// </summary>
        public CertificateHolder[] GetChain() {
            if (store == null) return null;
            try {
                return store.GetCertificateChain(entry.GetTag());
            }
            catch (Exception ex) {
                throw new CodedException(274, "Unable to retrieve certificate chain: " + CodedException.GetMessage(ex));
            }
        }

        /// <summary>
        /// This method sets a private key password so no prompting is done.
        /// </summary>
        /// <param name="pkeyPassword">Private key password.
        /// </param>
        public void SetFriendlyName(string pkeyPassword) {
            // Only the key password changes and the store is not reloaded. The new value applies
            // to later GetStoreKeyData and GetPrivateKey calls.
            keyPassword = pkeyPassword;
        }

        /// <summary>
        /// This method gets the current private key password.
        /// </summary>
        /// <returns>Private Key Password</returns>
        public string GetFriendlyName() {
            // A null key password is reported as an empty string.
            if (keyPassword == null)
                return "";
            else
                return keyPassword;
        }

        /// <summary>
        /// KeyCodec.KeyFormat is read on every call: 1 gives the ExportKeyData export, and any
        /// other value gives the certificate data.
        /// </summary>
        public byte[] GetEncoded() {
            if (KeyCodec.KeyFormat == 1) return GetPemExport();
            return GetCertificateData();
        }

        public byte[] GetCertificateData() {
            if (privateKeyData == null || privateKeyData.Length == 0) {
                byte[] val = GetRawCertBytes();
                // Types 13 and 10 keep the raw bytes. Other types wrap non-empty bytes in a PEM
                // block labelled CERTIFICATE. Empty bytes leave the field empty, so the next call
                // tries again.
                if (storeType == 13 || storeType == 10)
                    privateKeyData = val;
                else if (val.Length != 0)
                    privateKeyData = StringUtil2.ToPem(val, "CERTIFICATE");
            }
            // The filled value stays in privateKeyData, so later calls return it and
            // GetStoreDataText and GetAsymmetricKey see it as well.
            return privateKeyData;
        }

        /// <summary>
        /// Adds the raw bytes of each certificate to a bundle, in the order GetChain returns them.
        /// </summary>
        public byte[] GetChainBytes() {
            CertificateHolder[] certs = GetChain();
            EncapsulatedContent baos = Pkcs12Store.CreateBundle();
            for (int i = 0; i < certs.Length; i++) {
                byte[] certBytes = certs[i].GetRawCertBytes();
                Pkcs12Store.AddCertificate(baos, certBytes);
            }
            return baos.GetEncodedBytes();
        }

        public byte[] GetPemExport() {
            return this.ExportKeyData(true);
        }

        public byte[] ExportKeyData(bool includeSubject) {
            // With no entry there is nothing to export, so an empty array is returned.
            if (entry == null) return EmptyArrays.Bytes;

            byte[] certBytes = GetRawCertBytes();
            string str = "";
            // The XML key-value form is used when the entry is enabled or there are no certificate
            // bytes. With includeSubject it first tries the form with the private key, which is
            // empty when there is no key, and then falls back to the form without it.
            if (entry.IsEnabled() || certBytes == null || certBytes.Length == 0) {
                if (includeSubject) str = this.ExportPemWithKey();

                if (StringUtil2.IsNullOrEmpty(str))
                    str = ExportPemWithoutKey();
            }
            else {
                // Otherwise the base64 text of the certificate bytes is wrapped in X509Data and
                // X509Certificate elements.
                str = "<X509Data><X509Certificate>";
                str += StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(certBytes, 0, certBytes.Length, true, 72));
                str += "</X509Certificate></X509Data>";
            }
            // Latin-1 maps each character to one byte.
            return StringUtil2.GetLatin1Bytes(str);
        }

        /// <summary>
        /// Parses either the store's private key PEM (pemencoded true) or its public key text,
        /// attaches the store attributes as SecretKey, and returns the KeyCodec.ToJwk text as
        /// Latin-1 bytes. GetPkcs7Default passes true.
        /// </summary>
        public byte[] GetPkcs7Bytes(bool pemencoded) {
            string base64 = pemencoded ? this.GetStoreKeyData() : this.GetStoreDataText();
            KeyMaterial pemParser = new KeyMaterial();
            KeyCodec.LoadKeyFromPem(pemParser, base64);
            pemParser.SecretKey = this.GetKeyInfo();
            return StringUtil2.GetLatin1Bytes(KeyCodec.ToJwk(pemParser, pemencoded));
        }

        public byte[] GetPkcs7Default() {
            return GetPkcs7Bytes(true);
        }

        /// <summary>
        /// Returns the entry's payload, or an empty array without an entry. GetCertificateData,
        /// ExportKeyData and GetChainBytes build on this.
        /// </summary>
        public byte[] GetRawCertBytes() {
            if (entry == null) return EmptyArrays.Bytes;
            return entry.GetPayload();
        }

        public string GetDnsNames() {
            string subjAltNames = "";
            byte[] altnames = GetExtension("2.5.29.17");
            if (altnames != null && altnames.Length != 0) {
                GeneralNames genNameSeq = new GeneralNames();
                genNameSeq.DecodeFrom(altnames);

                for (int itemCount = 0; itemCount < genNameSeq.ChildCount(); itemCount++) {
                    GeneralName2 idx = (GeneralName2)genNameSeq.GetChild(itemCount);
                    // Names without a text value are skipped, so the entries a, (no text), b give
                    // "a, b".
                    if (idx.TextValue != null) {
                        if (subjAltNames.Length > 0) subjAltNames += ", ";
                        subjAltNames += idx.TextValue;
                    }
                }
            }
            return subjAltNames;
        }

        public byte[] GetSubjectKeyId() {
            byte[] subjKeyId = GetExtension("2.5.29.14");
            if (subjKeyId != null && subjKeyId.Length != 0) {
                // A one-byte value throws. A longer one is decoded as an octet string and its
                // content returned, while an absent extension returns the empty array.
                if (subjKeyId.Length > 1) {
                    OctetStringElement asn = new OctetStringElement();
                    asn.DecodeFrom(subjKeyId);
                    return asn.RawContent;
                }
                else
                    throw new CodedException("Unrecognized subject key identifier");
            }
            else {
                return subjKeyId;
            }
        }

        public string GetSubjectAltNameText() {
            string keyUsage = "";
            byte[] usage = GetExtension("2.5.29.17");
            // Formatting is left to KeyCodec; an absent extension gives an empty string.
            if (usage != null && usage.Length != 0) keyUsage = KeyCodec.FormatSubjectAltNames(usage);

            return keyUsage;
        }

        public void SetSubjectAltNames(string headers) {
            // Parses the text into general names and stores their encoding under the subject
            // alternative name OID; SetExtension enforces isNew.
            GeneralNames gens = KeyCodec.ParseSubjectAltNames(headers);
            SetExtension("2.5.29.17", gens.GetEncodedBytes());
        }

        public byte[] GetExtension(string oid) {
            byte[] value = EmptyArrays.Bytes;

            if (extensions == null) GetExtensions();  //retrieve from keystore and place in member

            if (extensions != null) {
                for (int i = 0; i < extensions.Size(); i++) {
                    BinaryAttachment extension = (BinaryAttachment)extensions.Get(i);
                    // Extensions are matched by the OID held as the attachment's file name. The
                    // first match wins, and the empty array is returned when nothing matches or no
                    // list exists.
                    if (oid.Equals(extension.GetFileName())) {
                        value = extension.GetData();
                        break;
                    }
                }
            }
            return value;
        }

        public void SetExtension(string oid, byte[] value) {
            if (!isNew) throw new CodedException(202, "This property may not be set when a certificate is loaded.");

            if (extensions == null) GetExtensions();  //retrieve from keystore and place in member
            // Without an entry there is no list, so the value is dropped without error.
            if (extensions != null) {
                for (int i = 0; i < extensions.Size(); i++) {
                    BinaryAttachment extension = (BinaryAttachment)extensions.Get(i);
                    if (oid.Equals(extension.GetFileName())) {
                        // An existing extension is updated in place and keeps its position in the
                        // list.
                        extension.SetData(value);
                        return;
                    }
                }
                // Appended at the end only when no extension carries this OID.
                extensions.Add(new BinaryAttachment(oid, StringUtil2.CloneBytes(value), false)); //no extension found, add it
            }
        }

        public ObjectList GetExtensions() {
            // Reads the entry's details once and caches them. With no entry the field stays null
            // and is tried again on the next call.
            if (extensions == null && entry != null) extensions = entry.GetDetails();
            return extensions;
        }

        public string GetEnhancedKeyUsage() {
            string extKeyUsage = "";
            // Decodes the extended key usage extension and joins its object identifiers with ", ",
            // so two children give "1.2.3, 4.5.6".
            byte[] val = GetExtension("2.5.29.37");
            if (val != null && val.Length != 0) {
                string s_val = "";
                ExtendedKeyUsage extUsageSeq = new ExtendedKeyUsage();
                extUsageSeq.DecodeFrom(val);
                for (int itemCount = 0; itemCount < extUsageSeq.ChildCount(); itemCount++) {
                    s_val += (s_val.Length > 0 ? ", " : "") + ((ObjectIdentifierElement)extUsageSeq.GetChild(itemCount)).Value;
                }
                return s_val;
            }
            return extKeyUsage;
        }

        public void SetEnhancedKeyUsage(string extKeyUsage) {
            if (!isNew) throw new CodedException(202, "This property may not be set when a certificate is loaded.");
            ExtendedKeyUsage extUsageSeq = new ExtendedKeyUsage();
            // Splits on commas, ignoring empty pieces, and trims each piece, so " 1.2.3 ,4.5.6"
            // yields two identifiers. Input with no pieces still stores an empty sequence.
            foreach (string target in StringUtil2.SplitNonEmpty(extKeyUsage, ",")) {
                string str = target.Trim();
                ObjectIdentifierElement ident = new ObjectIdentifierElement();
                ident.Value = str;
                extUsageSeq.AddChild(ident);
            }
            SetExtension("2.5.29.37", extUsageSeq.GetEncodedBytes());
        }

        public string GetIssuer() {
            // Issuer, not-before and not-after text come from the entry's comment, title and
            // summary fields and are empty without an entry.
            if (entry == null) return "";
            return entry.GetComment();
        }

        public string GetNotBefore() {
            if (entry == null) return "";
            return entry.GetTitle();
        }

        public string GetNotAfter() {
            if (entry == null) return "";
            return entry.GetSummary();
        }

        public int GetValidityState() {
            // The current time is formatted without fractions of a second and parsed with the same
            // parser as the stored dates, so all three compare at second precision.
            DateTime now = CommandEncoder.Parse(CommandEncoder.FormatNow("dd-MMM-yyyy HH:mm:ss"));
            DateTime valFrom = CommandEncoder.Parse(GetNotBefore());
            DateTime valTo = CommandEncoder.Parse(GetNotAfter());
            // Returns -1 before the not-before time, 1 after the not-after time and 0 in between,
            // with both ends counted as valid.
            if (now.CompareTo(valFrom) < 0)
                return -1;
            if (now.CompareTo(valTo) > 0)
                return 1;
            return 0;
        }


        public string GetSubjectName() {
            // With no entry the subject passed in is returned. Otherwise dnFormat picks the label
            // (KeyStatePresent) or the reference.
            if (entry == null)
                return subject;  // send back original subject passed in
            if (dnFormat == CertificateHolder.KeyStatePresent)
                return entry.GetLabel();
            return entry.GetReference();
        }

        public string GetStoreAlias() {
            return storeAlias;
        }

        /// <summary>
        /// This method gets the issuers Distinguished name
        /// </summary>
        /// <returns>A string containing the certificate issuer</returns>
        public string GetIssuerName() {
            // Without an entry this returns an empty string, unlike GetSubjectName, which falls
            // back to the subject passed in.
            if (entry == null)
                return "";
            if (dnFormat == CertificateHolder.KeyStatePresent)
                return entry.GetAlias();
            return entry.GetAuthor();
        }

        public string NormalizeDistinguishedName() {
            // Works on the entry's alias form of the issuer, so an entry must exist.
            string inUseFormat = entry.GetAlias();
            // Null or empty names, and names with no comma, are returned unchanged.
            if (StringUtil2.IsNullOrEmpty(inUseFormat) || !inUseFormat.Contains(","))
                return inUseFormat;
            bool quoteParsing = false;
            StringBuilder buf = new StringBuilder();
            ObjectList stack = new ObjectList();
            for (int i = 0; i < inUseFormat.Length; i++) {
                char ch = inUseFormat[i];
                // Inside double quotes every character, commas included, is kept, so a quoted
                // value holding a comma stays one component.
                if (quoteParsing) {
                    if (ch == '"') {
                        quoteParsing = false;
                        buf.Append(ch);
                    }
                    else
                        buf.Append(ch);
                }
                else if (ch == '"') {
                    quoteParsing = true;
                    buf.Append(ch);
                }
                else if (ch == ',') {
                    // Consecutive commas add no empty component, because an empty buffer is not
                    // added.
                    if (buf.Length > 0) {
                        stack.Add(buf.ToString());
                        buf = new StringBuilder();
                    }

                }
                else
                    buf.Append(ch);
            }
            if (buf.Length>0) stack.Add(buf.ToString());

            StringBuilder list = new StringBuilder();
            // Components are emitted in reverse order, trimmed, with the short S= and E= prefixes
            // rewritten. For example "CN=x, O=y, S=z, E=m" becomes "emailAddress=m,ST=z,O=y,CN=x".
            for (int i=stack.Size()-1; i >= 0; i--)
            {
                string sscn = stack.Get(i).ToString().Trim();
                if (!StringUtil2.IsNullOrEmpty(sscn)) {
                    if (sscn.StartsWith("S="))
                        sscn = "ST=" + StringUtil2.Substring(sscn, 2);
                    else if (sscn.StartsWith("E="))
                        sscn = "emailAddress=" + StringUtil2.Substring(sscn, 2);
                    list.Append(sscn);
                    if (i > 0)
                        list.Append(",");

                }
            }
            return list.ToString();
        }

        public string GetKeyAlgorithmText() {
            if (store == null) return "";
            // Asks the store for the passphrase hint of the entry's tag; empty without a store.
            return store.GetPassphraseHint(entry.GetTag());
        }

        public bool HasPrivateKey() {
            if (store == null) return false;
            return store.HasPrivateKey(entry.GetTag());
        }

        public string GetEncodedPrimary() {
            // Both this and GetPemPrimary follow KeyCodec.KeyFormat: 1 picks the XML key-value
            // export, and other values pick the store's PEM text.
            if (KeyCodec.KeyFormat == 1)
                return this.ExportPemWithKey();
            return this.GetStoreKeyData();
        }

        public string GetPemPrimary() {
            if (KeyCodec.KeyFormat == 1)
                return this.ExportPemWithoutKey();
            return this.GetStoreDataText();
        }

        public string GetStoreKeyData() {
            if (store == null) return "";
            // Looks up by the entry's tag and keyPassword. GetStoreDataText looks up by subject
            // and privateKeyData instead, so the two reach the store by different keys.
            return store.GetPrivateKeyPem(entry.GetTag(), keyPassword);
        }

        public string GetStoreDataText() {
            if (store == null) return "";
            return store.GetPublicKeyPem(subject, privateKeyData);
        }

        public string ExportPemWithKey() {
            // Returns empty unless a private key is present, which lets ExportKeyData fall back to
            // the form without a key.
            if (store == null || !this.HasPrivateKey()) return "";
            return KeyCodec.ToXmlKeyValue(this, true);
        }

        public string ExportPemWithoutKey() {
            if (store == null) return "";
            return KeyCodec.ToXmlKeyValue(this, false);
        }

        public int GetKeyType() {
            if (store == null) return 0;
            // The result is cached after the first call that has a store. Without a store 0 is
            // returned and nothing is cached.
            if (keyType == -1) {
                keyType = store.GetKeyType();
                // When the store also reports -1, the entry's algorithm name decides: empty gives
                // 0, the RSA, DSA, EC and EdDSA names give 1 to 4, and any other name gives 255.
                if (keyType == -1) {
                    string alg = this.GetKeyAlgorithmName();
                    if (alg == null || alg.Length == 0)
                        keyType = 0;
                    else if (alg.Equals(KeyTypeRsa))
                        keyType = 1;
                    else if (alg.Equals(KeyTypeDsa))
                        keyType = 2;
                    else if (alg.Equals(KeyTypeEcPublic))
                        keyType = 3;
                    else if (alg.Equals(KeyTypeEdDsa))
                        keyType = 4;
                    else
                        keyType = 255;
                }
            }
            return keyType;
        }

		public string GetKeyAlgorithmName() {
            if (entry == null) return "";
            return entry.GetSource();
        }

        public void SetKeyAlgorithm(string algorithm) {
            // Writes the algorithm name into the entry, and only while isNew is true; with no
            // entry nothing changes.
            if (!isNew) throw new CodedException(202, "This property may not be set when a certificate is loaded.");
            if (entry != null) entry.SetSource(algorithm);
        }

        public int GetKeySize() {
            if (entry == null) return 0;
            return entry.GetRevision();
        }

        public string GetSerialNumberHex() {
            if (entry == null) return "";
            return entry.GetSubject();
        }

        public string GetSignatureAlgorithm() {
            if (entry == null) return "";
            return entry.GetOwner();
        }

        public string GetThumbprintMD5() {
            // The three thumbprint getters read the entry's category, version and location fields.
            return entry.GetCategory();
        }

        public string GetThumbprintSHA1() {
            return entry.GetVersion();
        }

        public string GetThumbprintSHA256() {
            return entry.GetLocation();
        }

        public string GetKeyUsageText() {
            int val = this.GetKeyUsageBits();
            string buf = "";
            if (val != 0) {

                for (int i = 0; i < KeyUsageMasks.Length; i++) {
                    // Each of the eight masks is tested and then cleared, so whatever is left
                    // after the loop lies outside the table. For example 0xA0 gives "Digital
                    // Signatures, Key Encryption".
                    if ((val & KeyUsageMasks[i]) == KeyUsageMasks[i]) {
                        if (buf.Length > 0) buf += ", ";
                        buf += KeyUsageNames[i];
                    }
                    val = val & ~KeyUsageMasks[i];
                }
            }
            // Bits outside the table are appended as hex after "Other Purposes: ".
            if (val != 0) {
                if (buf.Length > 0) buf += ", ";
                buf += "Other Purposes: " + StringUtil2.ToHex(val, 4);
            }
            return buf;
        }

        public void SetKeyUsageText(string keyUsage) {
            if (!isNew) throw new CodedException(202, "This property may not be set when a certificate is loaded.");
            int usage = 0;
            // Names are matched case-insensitively after trimming, and unknown names are ignored.
            // "key encryption, Digital Signatures" gives 0x20 | 0x80 = 0xA0, and input where
            // nothing matches gives 0, which removes the extension.
            foreach (string target in StringUtil2.SplitNonEmpty(keyUsage, ",")) {
                string str = target.Trim();
                for (int i = 0; i < KeyUsageNames.Length; i++) {
                    if (StringUtil2.EqualsIgnoreCase(str, KeyUsageNames[i])) usage |= KeyUsageMasks[i];
                }
            }
            SetKeyUsageBits(usage);
        }

        public int GetKeyUsageBits() {
            byte[] val = GetExtension("2.5.29.15");
            if (val == null || val.Length == 0) return 0;
            BitStringElement bstr = new BitStringElement();
            bstr.DecodeFrom(val);
            // Reads the key usage bit string content as an integer and keeps the low eight bits,
            // which line up with KeyUsageMasks.
            return StringUtil2.GetInt(bstr.RawContent, 0, bstr.RawContent.Length) & 0xff;
        }

        public void SetKeyUsageBits(int usage) {
            if (!isNew) throw new CodedException(202, "This property may not be set when a certificate is loaded.");
            // A positive value is stored as a two-byte big-endian bit string under the key usage
            // OID. Zero or a negative value removes the first key usage extension instead, if the
            // list exists.
            if (usage > 0) {
                BitStringElement bstr = new BitStringElement();
                bstr.RawContent = StringUtil2.ToBigEndian(usage, 2);
                SetExtension("2.5.29.15", bstr.GetEncodedBytes());
            }
            else {
                if (extensions == null) GetExtensions(); //retrieve from keystore and place in member
                if (extensions != null) {
                    for (int i = 0; i < extensions.Size(); i++) {
                        BinaryAttachment extension = (BinaryAttachment)extensions.Get(i);
                        if ("2.5.29.15".Equals(extension.GetFileName())) {
                            extensions.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
        }

        public string GetCertificateVersion() {
            if (entry == null) return "";
            return entry.GetTimestamp();
        }

        public IPrivateKey GetPrivateKey() {
            if (store == null) return null;
            // Asks the store for the entry's private key using keyPassword; null without a store.
            return store.GetPrivateKeyParameters(entry.GetTag(), keyPassword);
        }

        public CertificateObject GetAsymmetricKey() {
            if (store == null) return null;
            return store.GetPublicKeyParameters(subject, privateKeyData);
        }

        private RsaPrivateKeyStructure GetRsaPrivateKey() {
            IPrivateKey k = this.GetPrivateKey();
            // Throws code 0 for any key that is not an RsaPrivateKeyStructure, including null.
            if (!(k is RsaPrivateKeyStructure))
                throw new CodedException(0, "Private key found with algorithm other than RSA.");
            return (RsaPrivateKeyStructure)k;
        }

        public byte[] GetRsaModulusBytes() {
            // Both RSA getters return the value as unsigned big-endian bytes from the private key
            // structure.
            return this.GetRsaPrivateKey().GetModulus().ToUnsignedByteArray();
        }

        public byte[] GetRsaExponentBytes() {
            return this.GetRsaPrivateKey().GetPrivateExponent().ToUnsignedByteArray();
        }

        public IntPtr GetStoreHandle() {
            // A zero handle stands for no store.
            if (store == null) return System.IntPtr.Zero;
            return store.GetHandle();
        }

        public void SetStoreHandle(IntPtr handle) {
        }

        public string GetMd5Fingerprint() {
            // Passes "MD5", which GetFingerprint handles in its default branch.
            return GetFingerprint("MD5");
        }

        public string GetFingerprint(string algorithm) {
            string fp = "";
            try {
                PacketBuffer blob = new PacketBuffer();
                CertificateObject privk = this.GetAsymmetricKey();
                // If the store gives no public key but public key text exists, a temporary holder
                // is built from that text through the byte-array constructor and asked again.
                if (privk == null && this.GetStoreDataText().Length > 0)  // try again
                {
                    CertificateHolder pki = new CertificateHolder(StringUtil2.GetLatin1Bytes(this.GetStoreDataText()));
                    privk = pki.GetAsymmetricKey();
                }
                if (privk != null) {
                    // The blob layout depends on the key type. RSA writes "ssh-rsa", then the
                    // modulus and public exponent. DSA writes "ssh-dss", then P, Q, G and Y. EC
                    // and EdDSA keys use their own writers, and other types leave the blob empty.
                    if (this.GetKeyType() == 1) {
                        RsaKey rsapk = (RsaKey)privk;
                        if (rsapk == null && this.GetStoreDataText().Length > 0)  // try again
                        {
                            CertificateHolder pki = new CertificateHolder(StringUtil2.GetLatin1Bytes(this.GetStoreDataText()));
                            rsapk = (RsaKey)pki.GetAsymmetricKey();
                        }
                        if (rsapk != null) {
                            blob.WriteString("ssh-rsa");
                            blob.WriteBlock(rsapk.GetModulus().ToUnsignedByteArray());
                            blob.WriteBlock(rsapk.GetPublicExponent().ToUnsignedByteArray());
                        }
                    }
                    else if (this.GetKeyType() == 2) {
                        DsaKey2 dsapk = (DsaKey2)privk;
                        if (dsapk != null) {
                            blob.WriteString("ssh-dss");
                            blob.WriteBlock(dsapk.GetParameters().GetP().ToUnsignedByteArray());
                            blob.WriteBlock(dsapk.GetParameters().GetQ().ToUnsignedByteArray());
                            blob.WriteBlock(dsapk.GetParameters().GetG().ToUnsignedByteArray());
                            blob.WriteBlock(dsapk.GetY().ToUnsignedByteArray());
                        }
                    }
                    else if (this.GetKeyType() == 3) {
                        EcKey epk = (EcKey)privk;
                        if (epk != null) {
                            EcSshKeyWriter.WritePublicKey(epk, blob);
                        }
                    }
                    else if (this.GetKeyType() == 4) {
                        EdDsaEncodedPublicKey epk = (EdDsaEncodedPublicKey)privk;
                        if (epk != null) {
                            EdDsaSshKeyWriter.WritePublicKey(new DsaPublicKey { curveId = epk.GetCurve().GetCurveId(), publicKeyBytes = epk.GetKeyBytes() }, blob);
                        }
                    }
                }
                // An empty blob leaves the result as the empty string.
                if (blob.GetValidLength() > 0) {
                    byte[] bval = blob.ToArray();
                    int algoID;
                    // SHA1 and SHA256 are matched case-insensitively; any other name, MD5
                    // included, takes the default id.
                    if (StringUtil2.EqualsIgnoreCase(algorithm, "SHA1"))
                        algoID = 7;
                    else if (StringUtil2.EqualsIgnoreCase(algorithm, "SHA256"))
                        algoID = 15;
                    else
                        algoID = 6;
                    // The blob is encoded with the chosen id, and that result is encoded again
                    // with id 8; the bytes are then read as characters.
                    byte[] dgest = StringUtil2.Encode(8, StringUtil2.Encode(algoID, bval));
                    // Characters are taken two at a time with a colon between pairs, so the text
                    // "a1b2c3" becomes "a1:b2:c3".
                    int i = 0;
                    while (i < dgest.Length) {
                        fp += ((char)dgest[i++]).ToString();
                        fp += ((char)dgest[i++]).ToString();
                        if (i < dgest.Length)
                            fp += ":";
                    }
                }
            }
            catch (CodedException) {
                //ignore
            }
            // Any CodedException raised above is swallowed, so a failure also returns the empty
            // string.
            return fp;
        }

        public bool HasPrivateKeyInfo() {
            // True only when an entry exists and is enabled; unlike HasPrivateKey it does not ask
            // the store.
            return (entry != null) && entry.IsEnabled();
        }

        public string GetEcdsaCurveName() {
            // Only key type 4 yields a name, taken from the private key. Other types, or a null
            // private key, give an empty string.
            if (this.GetKeyType() == 4) {
                EdDsaEncodedPrivateKey eddsaParm = (EdDsaEncodedPrivateKey)this.GetPrivateKey();
                if (eddsaParm != null) return eddsaParm.GetAlgorithmName2();
            }
            return "";
        }

        internal static byte[] NormalizeEncoding(byte[] b) {
            // Only the first 5000 bytes are checked; a 3000-byte input is checked in full.
            int len = 5000;
            if (b.Length < 5000)
                len = b.Length;
            for (int i = 0; i < len; i++) {
                // && binds tighter than ||, so a byte fails when it is below 43 and not space, CR,
                // LF or tab, or when it is above 122. This admits '+' through 'z' plus whitespace.
                if (b[i] < 43 && b[i] != 32 && b[i] != 13 &&
                   b[i] != 10 && b[i] != 9 || b[i] > 122)
                    return b;
            }
            // When every checked byte passes, the CloneBytes result is returned; otherwise the
            // input array itself comes back.
            return StringUtil2.CloneBytes(b);
        }

        public void SetUseInternalApi(bool enableFlag) {
            useInternalApi = enableFlag;
        }

        public bool UsesInternalApi() {
            // Off Windows this reports true whatever SetUseInternalApi set.
            return useInternalApi || !AuthenticatorSettings.IsWindows;
        }

        public override Object Clone() {
            // MemberwiseClone is shallow: the clone shares the store, entry, extension list and
            // byte arrays with this holder.
            return MemberwiseClone();
        }

        /// <summary>
        /// Parallel arrays: index i pairs a mask with its name, from 0x80 down to 0x01, and both
        /// GetKeyUsageText and SetKeyUsageText depend on that pairing.
        /// </summary>
        protected internal static int[] KeyUsageMasks = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
        protected internal static String[] KeyUsageNames = new String[] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
    }
}

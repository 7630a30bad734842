/*
 * Holds one public and one secret key ring chosen from a Keyring, and offers read, export and edit
 * operations on that pair. Loading creates a fresh Keyring, fills it from files or bytes, looks up
 * the user ID, and adopts the rings of the editor that lookup returns, throwing error code 114
 * when nothing matches. Read accessors return nothing or zero when both rings are absent;
 * otherwise they delegate to GetKeyRing, which prefers the secret ring or the public ring
 * depending on the call. Edit operations rebuild signatures first, require a secret ring, and get
 * a passphrase through ResolvePassphrase. They then change the secret ring and either repeat the
 * change on the public ring or derive a public ring from the secret one. An optional monitor
 * receives status and detail callbacks, and an optional provider can replace the stored
 * passphrase.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// ユーザーの（公開鍵と秘密鍵を含む）キーリングを実装するクラス。
    /// </summary>
    internal sealed class PgpKeyEditor : CloneableBase {
        /// <summary>
        /// PGP公開鍵
        /// </summary>
        private PgpKeyRing publicKey;
        /// <summary>
        /// PGP秘密鍵
        /// </summary>
        private PgpKeyRing secretKey;
        /// <summary>
        /// GPG公開／秘密鍵リング
        /// </summary>
        private Keyring keyring;
        /// <summary>
        /// 鍵リストコールバック
        /// </summary>
        private PgpHandlerBase monitor;
        /// <summary>
        /// When set, ResolvePassphrase asks this provider for the passphrase through
        /// WriteCertificate instead of using the stored text alone; set by SetPassphraseProvider
        /// and cleared by Clear.
        /// </summary>
        private CertificatePacketBase passphraseProvider;

        /// <summary>
        /// パスフレーズを保持する。
        /// </summary>
        private ByteBuffer2 passphrase = new ByteBuffer2();
        /// <summary>
        /// PGP処理用のユーザーID文字列を保持する。
        /// </summary>
        private ByteBuffer2 queryUserId = new ByteBuffer2();
        /// <summary>
        /// toString() メソッドの結果を保持する。
        /// </summary>
        private ByteBuffer2 description = new ByteBuffer2();

        /// <summary>
        /// 空のインスタンスを初期化する。
        /// </summary>
        public PgpKeyEditor() {
            // Both rings stay null, so IsEmpty is true and the guarded accessors return nothing
            // until a load, a ring setter or CreateKeyRing fills them; the three text buffers
            // still come from their field initializers.
            this.publicKey = null;
            secretKey = null;
            keyring = null;
            monitor = null;
            passphraseProvider = null;
        }

        /// <summary>
        /// 鍵リングの場所を指定して初期化する。
        /// </summary>
        /// <param name="path">鍵リングの場所</param>
        public PgpKeyEditor(string path)
            : this(path, "*") { }

        /// <summary>
        /// バイト配列で鍵リングを指定して初期化する。
        /// </summary>
        /// <param name="data">バイナリ形式の鍵リング</param>
        public PgpKeyEditor(byte[] data)
            : this(data, "*") { }

        /// <summary>
        /// 鍵リングの場所とユーザーID を指定して初期化する。
        /// </summary>
        /// <param name="path">鍵リングの場所</param>
        /// <param name="userId">鍵リング上で鍵を識別するユーザーID</param>
        public PgpKeyEditor(string path, string userId)
            : this(path, "pubring.gpg", "secring.gpg", userId) {
        }

        /// <summary>
        /// ユーザーの鍵を表す PgpKey 実装を初期化する。
        /// </summary>
        /// <param name="path">鍵リングの場所</param>
        /// <param name="publicRing">pubring.gpg 鍵リングファイル</param>
        /// <param name="secretRing">secring.gpg 鍵リングファイル</param>
        /// <param name="userId">鍵の登録名</param>
        public PgpKeyEditor(string path, string publicRing, string secretRing, string userId) {
            // Construction fails with error code 114 when the keyring has no key for userId.
            LoadFromFiles(path, publicRing, secretRing, userId);
        }

        /// <summary>
        /// ユーザーの鍵を表す PgpKey 実装を初期化する。
        /// </summary>
        /// <param name="data">バイナリ形式の鍵リング</param>
        /// <param name="userId">鍵を識別するためのユーザーID</param>
        public PgpKeyEditor(byte[] data, string userId) {
            // data.Length is read here, so a null array throws before LoadFromBytes runs.
            LoadFromBytes(data, data.Length, userId);
        }

        /// <summary>
        /// 指定された鍵リングファイルを読み込み、ユーザーID に一致する鍵を保持する。
        /// </summary>
        /// <param name="path">鍵リングの場所</param>
        /// <param name="publicRing">pubring.gpg 鍵リングファイル</param>
        /// <param name="secretRing">secring.gpg 鍵リングファイル</param>
        /// <param name="userId">鍵の登録名</param>
        public void LoadFromFiles(string path, string publicRing, string secretRing, string userId) {
            // The query ID is stored before the lookup, so GetQueryUserId reports the requested ID
            // even when the lookup then throws.
            queryUserId.SetText(userId);
            // Each load replaces the keyring with a new one bound to the current monitor, so keys
            // from an earlier load are no longer searched.
            CreateKeyring();
            LoadKeyringFiles(path, publicRing, secretRing);
            // The lookup yields another editor; only its two rings are taken, while this instance
            // keeps its own keyring, monitor and buffers.
            PgpKeyEditor found = GetKeyRingByUserId(userId);
            if (found == null) {
                throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
            }
            // Both ring references are overwritten, with null too if the found editor lacks one of
            // them.
            CopyKeyRingsFrom(found);
        }

        /// <summary>
        /// バイナリ形式の鍵リングを読み込み、ユーザーID に一致する鍵を保持する。
        /// </summary>
        /// <param name="data">バイナリ形式の鍵リング</param>
        /// <param name="length">データの長さ</param>
        /// <param name="userId">鍵を識別するためのユーザーID</param>
        public void LoadFromBytes(byte[] data, int length, string userId) {
            // Same sequence as LoadFromFiles, reading from memory; length is passed on as given
            // and is not checked against data here.
            queryUserId.SetText(userId);
            CreateKeyring();
            LoadKeyringBytes(data, length);
            PgpKeyEditor found = GetKeyRingByUserId(userId);
            if (found == null) {
                throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
            }
            CopyKeyRingsFrom(found);
        }

        /// <summary>
        /// 登録時に使用したユーザーIDを文字列として取得する。
        /// </summary>
        /// <returns>登録時に使用されたユーザーID</returns>
        public string GetQueryUserId() {
            return queryUserId.GetText();
        }

        /// <summary>
        /// 鍵の情報を文字列として取得する。
        /// </summary>
        /// <returns>鍵情報</returns>
        public string ExportPublicKeyArmor() {
            // Like the other Export methods, this fills a fresh buffer through the matching Write
            // method and returns its text; the Write method adds nothing when both rings are
            // absent.
            ByteBuffer2 buffer = new ByteBuffer2();
            WritePublicKeyArmor(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// 鍵の情報を指定された文字列バッファに格納する。
        /// </summary>
        /// <param name="buffer"></param>
        public void WritePublicKeyArmor(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // GetKeyRing(true) picks the secret ring when present and otherwise the public ring;
            // the content is whatever that ring's WriteCreationTime emits.
            GetKeyRing(true).WriteCreationTime(buffer);
        }

        public string ExportPublicKeyBlock() {
            ByteBuffer2 buffer = new ByteBuffer2();
            this.WritePublicKeyBlock(buffer);
            return buffer.GetText();
        }

        public void WritePublicKeyBlock(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // Emits the key ID output of the secret-preferred ring.
            GetKeyRing(true).WriteKeyId(buffer);
        }

        public string ExportKeyIdentity() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteKeyIdentity(buffer);
            return buffer.GetText();
        }

        public void WriteKeyIdentity(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // This identity text is what DesignateRevoker stores for a revoker and what
            // NotifyKeyChanges reports for an issuer.
            GetKeyRing(true).WriteKeyIdentifier(buffer);
        }

        public string ExportArmoredKey() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteArmoredKey(buffer);
            return buffer.GetText();
        }

        public void WriteArmoredKey(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // The fingerprint goes into its own buffer so it can be trimmed before being appended
            // with its byte count; FormatKeyDescription and ResolvePassphrase reuse this output.
            ByteBuffer2 fingerprint = new ByteBuffer2();
            GetKeyRing(true).WriteFingerprint(fingerprint);
            PgpHelper.TrimBuffer(fingerprint);
            buffer.AppendText(fingerprint.GetText(), fingerprint.CountBytes());
        }

        public string GetPrimaryUserId() {
            // Returns the text of the passphrase buffer; ResolvePassphrase uses exactly this value
            // as the passphrase.
            return this.passphrase.GetText();
        }

        public void SetPrimaryUserId(string value) {
            // Replaces the stored passphrase that later edit operations hand to the secret ring.
            this.passphrase.SetText(value);
        }

        public string ExportKeyInfo() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteKeyInfo(buffer);
            return buffer.GetText();
        }

        public void WriteKeyInfo(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // Emits the primary user IDs of the secret-preferred ring.
            GetKeyRing(true).WritePrimaryUserIds(buffer);
        }

        public string GetKeyDescription() {
            if (IsEmpty()) {
                return "";
            }
            // Returns an empty string for an empty instance, otherwise the key ID in hex from the
            // secret-preferred ring.
            return GetKeyRing(true).GetKeyIdHex();
        }

        public int GetKeyBitStrength() {
            if (IsEmpty()) {
                return 0;
            }
            // Returns 0 when empty, otherwise the value of GetPublicKeyAlgorithm on the
            // secret-preferred ring.
            return GetKeyRing(true).GetPublicKeyAlgorithm();
        }

        public int GetKeyCreationTime() {
            if (IsEmpty()) {
                return 0;
            }
            // Returns 0 when empty, otherwise the value of GetKeyBitLength on the secret-preferred
            // ring.
            return GetKeyRing(true).GetKeyBitLength();
        }

        /// <summary>
        /// PGP秘密鍵がこのインスタンスに含まれているかを判定する
        /// </summary>
        /// <returns></returns>
        public bool HasSecretKey() {
            return secretKey != null;
        }

        /// <summary>
        /// PGP公開鍵がこのインスタンスに含まれているかを判定する
        /// </summary>
        /// <returns></returns>
        public bool HasPublicKey() {
            return this.publicKey != null;
        }

        /// <summary>
        /// 公開鍵が失効しているかを判定する。公開鍵がない場合は false を返す。
        /// </summary>
        /// <returns></returns>
        public bool IsPublicKeyRevoked() {
            // The && stops at a missing public ring, so this is false then and the secret ring is
            // never consulted.
            return this.publicKey != null && this.publicKey.IsPrimaryAbsentRevoked();
        }

        public string GetKeyTrustLabel() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteKeyTrustLabel(buffer);
            return buffer.GetText();
        }

        public void WriteKeyTrustLabel(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // The combined flags from GetKeyValidity are turned into text by AppendKeyFlags.
            PgpHelper.AppendKeyFlags(GetKeyValidity(), buffer);
        }

        public int GetKeyValidity() {
            if (IsEmpty()) {
                return 0;
            }
            // Returns 0 when empty, otherwise GetCombinedKeyFlags of the secret-preferred ring.
            return GetKeyRing(true).GetCombinedKeyFlags();
        }

        public int GetSubkeyCount() {
            if (IsEmpty()) {
                return 0;
            }
            // GetKeyRing(false) prefers the public ring and falls back to the secret ring.
            return GetKeyRing(false).GetPrimaryUsage();
        }

        public string GetSubkeyList() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteSubkeyList(buffer);
            return buffer.GetText();
        }

        public void WriteSubkeyList(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // This text is what NotifyKeyChanges and ResolvePassphrase use to describe a key to
            // the monitor and the provider.
            GetKeyRing(true).WritePrimaryUserId(buffer);
        }

        public void AddUserId(string userId) {
            // With a monitor set, the user ID is only forwarded to it and the keyring is not
            // searched, even if one is loaded.
            if (monitor != null) {
                monitor.OnUserIdentity(userId);
                return;
            }
            // Without a monitor and without a keyring, as after Clear or the default constructor,
            // nothing changes; otherwise the rings are re-selected from the loaded keyring, and
            // 114 is thrown when the ID is absent.
            if (keyring != null) {
                queryUserId.SetText(userId);
                PgpKeyEditor found = GetKeyRingByUserId(userId);
                if (found == null) {
                    throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
                }
                CopyKeyRingsFrom(found);
            }
        }

        /// <summary>
        /// 公開鍵を ASCII 外装形式で返す。
        /// </summary>
        /// <returns></returns>
        public string GetPublicKeyExport() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WritePublicKeyExport(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// 公開鍵を ASCII 外装形式で指定された文字列バッファに格納する。
        /// </summary>
        /// <param name="buffer"></param>
        public void WritePublicKeyExport(ByteBuffer2 buffer) {
            // One ring is enough, because GetOrCreatePublicKey derives a public ring from the
            // secret one when needed and keeps it in the field.
            if (!HasPublicKey() && !this.HasSecretKey()) {
                return;
            }
            ByteBuffer2 encoded = new ByteBuffer2();
            PgpKeyRing.EncodeKeyRing(GetOrCreatePublicKey(), encoded);
            // Passes armor type 1, where WriteSecretKeyExport passes 2.
            ArmoredStream.Armor(buffer, encoded.GetBuffer(), encoded.CountBytes(), 1);
        }

        /// <summary>
        /// 秘密鍵を ASCII 外装形式で返す。
        /// </summary>
        /// <returns></returns>
        public string GetSecretKeyExport() {
            ByteBuffer2 buffer = new ByteBuffer2();
            this.WriteSecretKeyExport(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// 秘密鍵を ASCII 外装形式で指定された文字列バッファに格納する。
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteSecretKeyExport(ByteBuffer2 buffer) {
            // Only the secret ring counts here; there is no fallback to the public ring.
            if (!this.HasSecretKey()) {
                return;
            }
            ByteBuffer2 encoded = new ByteBuffer2();
            PgpKeyRing.EncodeKeyRing(GetSecretKeyRing(), encoded);
            ArmoredStream.Armor(buffer, encoded.GetBuffer(), encoded.CountBytes(), 2);
        }

        /// <summary>
        /// 公開鍵と秘密鍵をバイナリ形式で返す。
        /// </summary>
        /// <returns></returns>
        public byte[] GetKeyBytes() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteKeyBytes(buffer);
            return buffer.GetBuffer();
        }

        /// <summary>
        /// 公開鍵と秘密鍵をバイナリ形式で指定されたバッファに格納する。
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteKeyBytes(ByteBuffer2 buffer) {
            // The public ring is added before the secret ring, so the encoded output keeps that
            // order; with neither ring nothing is written. GetOrCreatePublicKey is reached only
            // when a public ring already exists, so no ring is derived here.
            ObjectList rings = new ObjectList();
            if (HasPublicKey()) {
                rings.Add(GetOrCreatePublicKey());
            }
            if (this.HasSecretKey()) {
                rings.Add(GetSecretKeyRing());
            }
            if (rings.Size() <= 0) {
                return;
            }
            PgpKeyRing.EncodeKeyRings(rings, buffer);
        }

        /// <summary>
        /// バイナリ形式の鍵を読み込む。
        /// </summary>
        /// <param name="data"></param>
        public void ImportKeyBytes(byte[] data) {
            // data.Length is read first, so a null array throws here before the null check in
            // ImportKeySegment.
            this.ImportKeySegment(data, 0, data.Length);
        }

        /// <summary>
        /// バイト配列の指定された範囲から鍵を読み込む。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public void ImportKeySegment(byte[] data, int offset, int length) {
            // A null array or a length of zero or less returns without changing the current rings;
            // offset is not checked here.
            if (data == null || length <= 0) {
                return;
            }
            // Import always searches for "*" and overwrites the stored query ID, whatever ID was
            // used before.
            queryUserId.SetText("*");
            CreateKeyring();
            // The selected range is copied out, so the keyring receives a new array that starts at
            // index zero and holds length bytes.
            LoadKeyringBytes(StringUtil2.CopyRange(data, offset, length), length);
            PgpKeyEditor found = GetKeyRingByUserId("*");
            if (found == null) {
                throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
            }
            CopyKeyRingsFrom(found);
        }

        public void WriteCertifications(ByteBuffer2 buffer) {
            // This and the next two writers skip the IsEmpty check, so GetKeyRing throws error 508
            // when both rings are null.
            GetKeyRing(true).WriteFirstIdentityName(buffer);
        }

        public void WriteUserIdList(ByteBuffer2 buffer) {
            GetKeyRing(true).WriteFirstIdentityMeta(buffer);
        }

        public void WriteFingerprintInfo(ByteBuffer2 buffer) {
            GetKeyRing(true).WriteFirstIdentityFlags(buffer);
        }

        public bool HasValidSubkeys() {
            // Returns IsRevoked of the public-preferred ring; it has no empty check, so an empty
            // instance throws 508.
            return GetKeyRing(false).IsRevoked();
        }

        public string GetSubkeyInfo() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteSubkeyInfo(buffer);
            return buffer.GetText();
        }

        public void WriteSubkeyInfo(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // Emits WriteUserIds of the public-preferred ring, or nothing when empty.
            GetKeyRing(false).WriteUserIds(buffer);
        }

        public int GetSubkeyFlags() {
            if (IsEmpty()) {
                return 0;
            }
            // Returns 0 when empty, otherwise GetRevocationReasonCode of the public-preferred
            // ring.
            return GetKeyRing(false).GetRevocationReasonCode();
        }

        public string GetSubkeyDetails() {
            ByteBuffer2 buffer = new ByteBuffer2();
            WriteSubkeyDetails(buffer);
            return buffer.GetText();
        }

        public void WriteSubkeyDetails(ByteBuffer2 buffer) {
            if (IsEmpty()) {
                return;
            }
            // Emits WriteRevocationReason of the public-preferred ring, or nothing when empty.
            GetKeyRing(false).WriteRevocationReason(buffer);
        }

        /// <summary>
        /// 公開鍵および秘密鍵のどちらも含まれていないかを判定する。
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty() {
            // True only when both rings are null; a single ring of either kind is enough for the
            // guarded accessors.
            return secretKey == null && this.publicKey == null;
        }

        /// <summary>
        /// 保持している鍵および他の情報を廃棄する。
        /// </summary>
        public void Clear() {
            // Drops both rings, the keyring, the monitor and the provider, and empties the
            // passphrase and description buffers; queryUserId keeps its text.
            this.publicKey = null;
            secretKey = null;
            keyring = null;
            monitor = null;
            passphraseProvider = null;

            this.passphrase.Reset();
            description.Reset();
        }

        public void SetSecretKeyProtection(byte algorithm, OnePassSignaturePacket packet) {
            // Signatures are rebuilt before the secret-ring check, so this happens even when the
            // call then throws 114.
            RebuildKeyRingSignatures();
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            // Unlike SignUserId, this path resolves no passphrase before writing.
            GetSecretKeyRing().WriteSignedData(algorithm, packet);
        }

        public void SignUserId(HashAlgorithmBase hash, byte type, SignaturePacket signature) {
            RebuildKeyRingSignatures();
            // A null hash returns quietly after the rebuild, before the secret ring is even
            // checked.
            if (hash == null) {
                return;
            }
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            // ResolvePassphrase also applies the passphrase to the secret ring before the packet
            // is written with the same text.
            ResolvePassphrase(secret);
            GetSecretKeyRing().WriteEncryptedPacket(hash, type, secret.GetText(), signature);
        }

        /// <summary>
        /// 署名を公開鍵で検証する。
        /// </summary>
        /// <param name="signature"></param>
        /// <param name="data"></param>
        /// <param name="hash"></param>
        public bool VerifySignature(SignaturePacket signature, string data, HashAlgorithmBase hash) {
            RebuildKeyRingSignatures();
            // Null inputs give false, while a key with neither ring throws 114.
            if (signature == null || hash == null) {
                return false;
            }
            if (!HasPublicKey() && !this.HasSecretKey()) {
                throw new CodedException(114, "The public key is not available in the current key.");
            }
            // Verification may create and keep a public ring derived from the secret ring.
            return GetOrCreatePublicKey().VerifySignature(signature, data, hash);
        }

        /// <summary>
        /// 鍵リングからユーザーID で鍵を検索する。鍵リングがない場合は null を返す。
        /// </summary>
        /// <param name="userId">検索するユーザーID</param>
        /// <returns>検出された鍵</returns>
        internal PgpKeyEditor FindKeyRingByUserId(string userId) {
            // Non-throwing variant of GetKeyRingByUserId: a missing keyring gives null instead of
            // error 508.
            if (keyring == null) {
                return null;
            }
            return GetKeyRingByUserId(userId);
        }

        internal void AddRevocationSignature(EncryptedSessionKeyPacket packet) {
            RebuildKeyRingSignatures();
            if (packet == null) {
                return;
            }
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            ResolvePassphrase(secret);
            // The secret ring decrypts the packet with the passphrase just resolved.
            GetSecretKeyRing().DecryptSecretKey(packet, secret.GetText());
        }

        internal void AddPublicKeyRevocation(EncryptedSessionKeyPacket packet) {
            RebuildKeyRingSignatures();
            if (packet == null) {
                return;
            }
            if (!HasPublicKey() && !this.HasSecretKey()) {
                throw new CodedException(114, "The public key is not available in the current key.");
            }
            // A public ring is derived from the secret ring first if only the secret ring exists.
            GetOrCreatePublicKey().WriteSecretKey(packet);
        }

        /// <summary>
        /// 発行者の秘密鍵でユーザーID に署名する。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="issuer"></param>
        /// <param name="type"></param>
        internal void CertifyUserId(string userId, PgpKeyEditor issuer, byte type) {
            RebuildKeyRingSignatures();
            // The issuer must hold a secret ring, and its passphrase comes from the issuer's own
            // provider or stored text, not from this instance.
            if (!issuer.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the issuer key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            issuer.ResolvePassphrase(secret);
            // The certification is applied to each ring this key has. With only a secret ring, a
            // public ring is then derived from it, so it includes the new certification.
            if (HasPublicKey()) {
                GetOrCreatePublicKey().SignUserIdentity(issuer.GetSecretKeyRing(), secret.GetText(), type, userId);
            }
            if (this.HasSecretKey()) {
                GetSecretKeyRing().SignUserIdentity(issuer.GetSecretKeyRing(), secret.GetText(), type, userId);
                if (!HasPublicKey()) {
                    // After SetPublicKeyRing the field is non-null, so GetOrCreatePublicKey
                    // returns that new ring and the secret ring copies itself into it.
                    SetPublicKeyRing(new PgpKeyRing());
                    GetSecretKeyRing().CopyTo(GetOrCreatePublicKey());
                }
            }
        }

        /// <summary>
        /// サブキーの情報をモニターへ通知する。
        /// </summary>
        internal void NotifyUserIdSignatures() {
            // A monitor is required and 508 is thrown without one, after the rebuild has already
            // run.
            RebuildKeyRingSignatures();
            if (monitor == null) {
                throw new CodedException(508, "No UserIdSetMonitor, should not happen!");
            }
            // The three buffers are shared across iterations and reset each time, so values from
            // one entry never carry into the next.
            ByteBuffer2 date = new ByteBuffer2();
            ByteBuffer2 created = new ByteBuffer2();
            ByteBuffer2 flags = new ByteBuffer2();
            // Every element returned by GetUserIds is cast to PgpSubkey; an element of another
            // type throws InvalidCastException.
            ObjectList subkeys = GetKeyRing(true).GetUserIds();
            for (int i = 0; i < subkeys.Size(); i++) {
                PgpSubkey subkey = (PgpSubkey)subkeys.Get(i);
                long creationTime = subkey.GetKeyCreationTime();
                date.Reset();
                created.Reset();
                flags.Reset();
                PgpHelper.AppendKeyFlags(subkey.GetBindingAlgorithm(), flags);
                PgpHelper.AppendFormattedDate(creationTime, "dd-MMM-yyyy HH:mm:ss", date);
                PgpHelper.AppendCreationTime(subkey.GetBindingSignatureType(), creationTime, created);
                // One OnSignatureDetails callback is made per element, with flags, creation date
                // and creation text formatted just above.
                monitor.OnSignatureDetails(subkey.GetKeyFingerprint(), subkey.GetKeyIdHex(), PgpHelper.GetPublicKeyName(subkey.GetKeyLength()), subkey.GetKeyVersion(), subkey.GetBindingAlgorithm(), flags.GetText(), date.GetText(), created.GetText(), subkey.HasEncryptionSubkey());
            }
        }

        /// <summary>
        /// 失効情報と署名を検証し、その情報をモニターへ通知する。
        /// </summary>
        internal void NotifyKeyChanges() {
            // Works in two passes over the public-preferred ring: first its direct signatures,
            // then each identity with its own signature and its certifications, making one
            // OnKeyDetails call per reported item.
            RebuildKeyRingSignatures();
            if (monitor == null) {
                throw new CodedException(508, "No UserIdSetMonitor, should not happen!");
            }
            ByteBuffer2 date = new ByteBuffer2();
            ByteBuffer2 keyText = new ByteBuffer2();
            ByteBuffer2 idText = new ByteBuffer2();
            PgpKeyRing ring = GetKeyRing(false);
            ObjectList revocations = ring.GetDirectSignatures();
            ObjectList identities;
            for (int i = 0; i < revocations.Size(); i++) {
                keyText.Reset();
                idText.Reset();
                KeyRevocationInfo revocation = (KeyRevocationInfo)revocations.Get(i);
                // The issuer is sought through the monitor first, then in the loaded keyring; if
                // both fail, the raw details become the ID text and the status is set to 3.
                PgpKeyEditor issuer = monitor.OpenSession(revocation.GetRevocationDetails());
                if (issuer == null && keyring != null) {
                    issuer = GetKeyRingByUserId(revocation.GetRevocationDetails());
                }
                if (issuer == null) {
                    idText.SetText(revocation.GetRevocationDetails());
                    revocation.SetRevocationStatus(3);
                } else {
                    issuer.WriteSubkeyList(keyText);
                    issuer.WriteKeyIdentity(idText);
                    // Entries whose status is already 2 or 4 keep it; any other status is verified
                    // again and set to 2 on success or 1 on failure.
                    if (revocation.GetRevocationStatus() != 2 && revocation.GetRevocationStatus() != 4) {
                        SignaturePacket signature = revocation.GetRevocationSignature();
                        PublicKeyPacket revokedKey = revocation.GetRevocationKey();
                        // Verification uses this key's public ring, derived if needed, against the
                        // issuer's public ring.
                        if (GetOrCreatePublicKey().VerifyCertification(issuer.GetOrCreatePublicKey(), signature, revokedKey)) {
                            revocation.SetRevocationStatus(2);
                        } else {
                            revocation.SetRevocationStatus(1);
                        }
                    }
                }
                date.Reset();
                PgpHelper.AppendFormattedDate(revocation.GetRevocationTime(), "dd-MMM-yyyy HH:mm:ss", date);
                // keyText is not reset here, so this key's subkey list is appended after the
                // issuer's text, and the combined text is passed as both the first and the third
                // argument.
                WriteSubkeyList(keyText);
                monitor.OnKeyDetails(keyText.GetText(), idText.GetText(), keyText.GetText(), PgpHelper.GetPublicKeyName(revocation.GetRevocationVersion()), PgpHelper.GetHashName(revocation.GetRevocationHashAlgorithm()), date.GetText(), revocation.GetRevocationType(), revocation.GetRevocationStatus());
            }
            identities = ring.GetIdentities();
            for (int i = 0; i < identities.Size(); i++) {
                UserIdentity identity = (UserIdentity)identities.Get(i);
                string userId = identity.GetUserIdString();
                // Only identities with a signature get this report, sent with the literal type 19
                // and level 2.
                if (identity.HasSignature()) {
                    idText.Reset();
                    WriteArmoredKey(idText);
                    keyText.Reset();
                    WriteSubkeyList(keyText);
                    date.Reset();
                    PgpHelper.AppendFormattedDate(identity.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", date);
                    monitor.OnKeyDetails(userId, idText.GetText(), keyText.GetText(), PgpHelper.GetPublicKeyName(identity.GetHashAlgorithm()), PgpHelper.GetHashName(identity.GetKeyAlgorithm()), date.GetText(), 19, 2);
                }
                for (int j = 0; j < identity.GetCertificationCount(); j++) {
                    // Only certifications at level 0 are resolved and verified; entries at other
                    // levels are reported with the level and comment they already carry.
                    if (identity.GetCertificationLevel(j) == 0) {
                        PgpKeyEditor certifier = monitor.OpenSession(identity.GetCertificationDetails(j));
                        if (certifier == null && keyring != null) {
                            certifier = GetKeyRingByUserId(identity.GetCertificationDetails(j));
                        }
                        if (certifier == null) {
                            // When no certifier is found the level becomes 3 and the comment is
                            // left unchanged.
                            identity.SetCertificationLevel(j, 3);
                        } else {
                            SignaturePacket certification = identity.GetCertification(j);
                            UserIdPacket userIdPacket = identity.GetUserId();
                            if (GetOrCreatePublicKey().VerifyCertification(certifier.GetOrCreatePublicKey(), certification, userIdPacket)) {
                                identity.SetCertificationLevel(j, 2);
                            } else {
                                identity.SetCertificationLevel(j, 1);
                            }
                            keyText.Reset();
                            certifier.WriteSubkeyList(keyText);
                            // The certifier's subkey list text is stored as the certification
                            // comment, which the report below passes on.
                            identity.SetCertificationComment(j, keyText.GetText());
                        }
                    }
                    date.Reset();
                    PgpHelper.AppendFormattedDate(identity.GetCertificationTime(j), "dd-MMM-yyyy HH:mm:ss", date);
                    // Each certification is reported, whatever its level.
                    monitor.OnKeyDetails(userId, identity.GetCertificationDetails(j), identity.GetCertificationComment(j), PgpHelper.GetPublicKeyName(identity.GetCertificationHashAlgorithm(j)), PgpHelper.GetHashName(identity.GetCertificationCipherAlgorithm(j)), date.GetText(), identity.GetCertificationKeyType(j), identity.GetCertificationLevel(j));
                }
            }
        }

        /// <summary>
        /// 秘密鍵の有効期限を指定された時間へ変更する。
        /// </summary>
        /// <param name="seconds"></param>
        internal void ChangeExpirationTime(int seconds) {
            // The status message is sent before the secret-ring check, so a monitor sees it even
            // if the call throws; seconds = 3600 gives Changing expiration time to "3600 sec".
            ByteBuffer2 message = new ByteBuffer2();
            RebuildKeyRingSignatures();
            message.SetText("Changing expiration time to \"");
            message.AppendNumber(seconds);
            message.AppendString(" sec\"");
            ReportStatus(message.GetText());
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            ResolvePassphrase(secret);
            // The secret ring acts as both the key being changed and the signing key.
            GetSecretKeyRing().ApplyTrustSignature(GetSecretKeyRing(), secret.GetText(), seconds);
            // With a public ring the change is repeated on it; without one, a public ring is built
            // by copying the updated secret ring.
            if (HasPublicKey()) {
                GetOrCreatePublicKey().ApplyTrustSignature(GetSecretKeyRing(), secret.GetText(), seconds);
            } else {
                SetPublicKeyRing(new PgpKeyRing());
                GetSecretKeyRing().CopyTo(GetOrCreatePublicKey());
            }
            ReportStatus("The expiration time is changed");
        }

        internal void SetUserIdTrust(string userId, byte level) {
            RebuildKeyRingSignatures();
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            // The user ID must pass MatchesArmorHeader or error 121 is thrown; this runs after the
            // secret-ring check and before any passphrase is resolved.
            if (!PgpHelper.MatchesArmorHeader(userId)) {
                throw new CodedException(121, PgpHelper.GetPgpPacketError(121));
            }
            ByteBuffer2 secret = new ByteBuffer2();
            ResolvePassphrase(secret);
            GetSecretKeyRing().CertifyUserId(GetSecretKeyRing(), secret.GetText(), level, userId);
            if (HasPublicKey()) {
                GetOrCreatePublicKey().CertifyUserId(GetSecretKeyRing(), secret.GetText(), level, userId);
                // Returning here skips deriving a public ring, which only the key without one
                // needs.
                return;
            }
            SetPublicKeyRing(new PgpKeyRing());
            GetSecretKeyRing().CopyTo(GetOrCreatePublicKey());
        }

        /// <summary>
        /// このインスタンスが指しているユーザーへ、引数で取られた鍵の秘密鍵の持ち主を Designated Revoker として登録する。
        /// </summary>
        /// <param name="revoker"></param>
        /// <param name="sensitive"></param>
        /// <param name="revocationClass"></param>
        internal void DesignateRevoker(PgpKeyEditor revoker, bool sensitive, byte revocationClass) {
            // The revoker's rings are rebuilt and its identity written before this key is checked;
            // an empty revoker leaves revokerId without text.
            ByteBuffer2 revokerId = new ByteBuffer2();
            RebuildKeyRingSignatures();
            revoker.RebuildKeyRingSignatures();
            revoker.WriteKeyIdentity(revokerId);
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            // A revoker already designated is rejected with 114 before a passphrase is asked for.
            if (GetSecretKeyRing().IsRevoker(revokerId.GetText())) {
                throw new CodedException(114, "This key has already been designated as a revoker");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            ResolvePassphrase(secret);
            GetSecretKeyRing().AddRevoker(GetSecretKeyRing(), secret.GetText(), revocationClass, revokerId.GetText(), sensitive);
            if (HasPublicKey()) {
                GetOrCreatePublicKey().AddRevoker(GetSecretKeyRing(), secret.GetText(), revocationClass, revokerId.GetText(), sensitive);
                return;
            }
            SetPublicKeyRing(new PgpKeyRing());
            GetSecretKeyRing().CopyTo(GetOrCreatePublicKey());
        }

        internal void ApplyRevocationCertificate(PgpKeyEditor certificate) {
            // The certificate must have a public ring that reports IsPrimaryAbsentRevoked;
            // otherwise error 508 is thrown.
            if (!certificate.IsPublicKeyRevoked() || !certificate.HasPublicKey()) {
                throw new CodedException(508, "Not revocation cert key, should not happen!");
            }
            if (HasPublicKey()) {
                // The revocation is copied into each ring this key already has; no public ring is
                // derived here.
                this.publicKey.CopyRevocationFrom(certificate.GetOrCreatePublicKey());
            }
            if (this.HasSecretKey()) {
                secretKey.CopyRevocationFrom(certificate.GetOrCreatePublicKey());
            }
        }

        /// <summary>
        /// Same flow as CertifyUserId, but both sides' signatures are rebuilt first and
        /// RevokeUserId also takes a level and a comment.
        /// </summary>
        internal void AddUserIdSignature(PgpKeyEditor signer, string userId, byte type, int level, string comment) {
            RebuildKeyRingSignatures();
            signer.RebuildKeyRingSignatures();
            if (!signer.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            signer.ResolvePassphrase(secret);
            if (HasPublicKey()) {
                GetOrCreatePublicKey().RevokeUserId(signer.GetSecretKeyRing(), secret.GetText(), userId, type, level, comment);
            }
            if (this.HasSecretKey()) {
                GetSecretKeyRing().RevokeUserId(signer.GetSecretKeyRing(), secret.GetText(), userId, type, level, comment);
                if (!HasPublicKey()) {
                    SetPublicKeyRing(new PgpKeyRing());
                    GetSecretKeyRing().CopyTo(GetOrCreatePublicKey());
                }
            }
        }

        /// <summary>
        /// Generates a revocation certificate for a given public key and public key user id.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="buffer"></param>
        internal void ExportRevocationCertificate(string userId, ByteBuffer2 buffer) {
            // A revoker entry for userId must exist in either ring, or 508 is thrown; the
            // certificate is then written from the public ring, derived if needed.
            if (!HasRevocationCertificate(userId)) {
                throw new CodedException(508, "Cannot generate revocation cert, should not happen!");
            }
            GetOrCreatePublicKey().WriteRevocationCertificate(userId, buffer);
        }

        /// <summary>
        /// Set the key's passphrase.
        /// </summary>
        /// <param name="newPassphrase"></param>
        internal void ChangePassphrase(string newPassphrase) {
            RebuildKeyRingSignatures();
            // An empty status message is sent before the secret-ring check.
            ReportStatus("");
            if (!this.HasSecretKey()) {
                throw new CodedException(114, "The secret key is not available in the current key.");
            }
            ByteBuffer2 secret = new ByteBuffer2();
            ResolvePassphrase(secret);
            // The current passphrase from ResolvePassphrase unlocks the ring before the new one is
            // set; the stored passphrase buffer is not updated.
            GetSecretKeyRing().SetPassphraseAndSalt(secret.GetText(), newPassphrase);
            ReportStatus("The passphrase is changed");
        }

        internal void ResolvePassphrase(ByteBuffer2 buffer) {
            // Signatures are rebuilt here again, even though each caller shown has just rebuilt
            // them. The secret ring is used without a null check, so callers check HasSecretKey
            // first.
            RebuildKeyRingSignatures();
            // With a provider, the stored passphrase seeds a one-element array the provider may
            // overwrite. The resulting value is applied to the secret ring and copied into buffer,
            // while the stored passphrase stays as it was.
            if (passphraseProvider != null) {
                buffer.SetText(GetPrimaryUserId());
                string[] result = new string[] { buffer.GetText() };
                ByteBuffer2 keyText = new ByteBuffer2();
                ByteBuffer2 idText = new ByteBuffer2();
                WriteSubkeyList(keyText);
                WriteArmoredKey(idText);
                // The key text and fingerprint tell the provider which key the passphrase is for.
                passphraseProvider.WriteCertificate(keyText.GetText(), idText.GetText(), result);
                GetSecretKeyRing().SetPassphrase(result[0]);
                buffer.SetText(result[0]);
                return;
            }
            // Without a provider the stored passphrase is applied and returned as is.
            GetSecretKeyRing().SetPassphrase(GetPrimaryUserId());
            buffer.SetText(GetPrimaryUserId());
        }

        /// <summary>
        /// Attempt to parse the string to see if it is a valid passphrase.
        /// </summary>
        /// <param name="candidate"></param>
        internal bool TryUnlockSecretKey(string candidate) {
            RebuildKeyRingSignatures();
            // Returns false with no secret ring or when SetPassphrase throws any exception; on
            // success the candidate stays set on the ring.
            if (GetSecretKeyRing() == null) {
                return false;
            }
            try {
                GetSecretKeyRing().SetPassphrase(candidate);
            } catch (System.Exception) {
                return false;
            }
            return true;
        }

        internal PgpKeyRing GetOrCreatePublicKey() {
            // The derived public ring is cached in the field, so later HasPublicKey calls return
            // true; with neither ring this returns null.
            if (this.publicKey == null && this.HasSecretKey()) {
                this.publicKey = new PgpKeyRing();
                GetSecretKeyRing().CopyTo(this.publicKey);
            }
            return this.publicKey;
        }

        internal void SetPublicKeyRing(PgpKeyRing ring) {
            // Ring setters only replace the reference; they do not copy or rebuild anything.
            this.publicKey = ring;
        }

        internal PgpKeyRing GetSecretKeyRing() {
            return secretKey;
        }

        internal void SetSecretKeyRing(PgpKeyRing ring) {
            secretKey = ring;
        }

        internal void SetKeyMonitor(PgpHandlerBase handler) {
            // CreateKeyring hands the monitor to each new keyring, so it must be set before
            // loading for the keyring to use it.
            monitor = handler;
        }

        internal void SetPassphraseProvider(CertificatePacketBase provider) {
            passphraseProvider = provider;
        }

        /// <summary>
        /// Try to determine if this key matches the identifier.
        /// </summary>
        /// <param name="userId"></param>
        internal bool ContainsUserId(string userId) {
            // The secret ring is checked first; either ring matching is enough.
            if (secretKey != null && secretKey.HasUserId(userId)) {
                return true;
            }
            if (this.publicKey != null && this.publicKey.HasUserId(userId)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether or not this key has a revoker with the identifier.
        /// </summary>
        /// <param name="userId"></param>
        internal bool HasRevocationCertificate(string userId) {
            // True when either ring has a revoker entry for userId; ExportRevocationCertificate
            // requires this.
            if (secretKey != null && secretKey.HasRevoker(userId)) {
                return true;
            }
            if (this.publicKey != null && this.publicKey.HasRevoker(userId)) {
                return true;
            }
            return false;
        }

        internal void MergeKeyRings(int direction) {
            // Acts only when both rings exist: direction 1 copies identity state from the secret
            // ring into the public ring, 2 copies the other way, and any other value changes
            // nothing.
            if (HasPublicKey() && this.HasSecretKey()) {
                if (direction == 1) {
                    this.publicKey.CopyIdentityState(secretKey);
                    return;
                }
                if (direction == 2) {
                    secretKey.CopyIdentityState(this.publicKey);
                }
            }
        }

        /// <summary>
        /// Return the PGP key, favoring the secret key if (preferSecret == true)</summary>
        private PgpKeyRing GetKeyRing(bool preferSecret) {
            // For example, with both rings true gives the secret ring and false the public ring;
            // with only one ring that ring is returned either way; with none error 508 is thrown.
            if (preferSecret && secretKey != null) {
                return secretKey;
            }
            if (this.publicKey != null) {
                return this.publicKey;
            }
            if (secretKey != null) {
                return secretKey;
            }
            throw new CodedException(508, "No PGPKey, should not happen!");
        }

        private void CopyKeyRingsFrom(PgpKeyEditor other) {
            // The ring references are shared with the other editor, so later edits through either
            // editor change the same ring objects.
            SetSecretKeyRing(other.secretKey);
            SetPublicKeyRing(other.publicKey);
        }

        private void RebuildKeyRingSignatures() {
            // Each ring present rebuilds its signatures; a missing ring is skipped.
            if (this.publicKey != null) {
                this.publicKey.RebuildSignatures();
            }
            if (secretKey != null) {
                secretKey.RebuildSignatures();
            }
        }

        private void ReportStatus(string message) {
            // Without a monitor, status messages are dropped.
            if (monitor != null) {
                monitor.OnFingerprint(message);
            }
        }

        /// <summary>
        /// Creates the keyring.
        /// </summary>
        internal void CreateKeyring() {
            // The new keyring receives the current monitor, which may be null.
            keyring = new Keyring();
            keyring.SetListener(monitor);
        }

        /// <summary>
        /// 指定された鍵リングファイルを確認して読み込む。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="publicRing"></param>
        /// <param name="secretRing"></param>
        internal void LoadKeyringFiles(string path, string publicRing, string secretRing) {
            if (keyring == null) {
                throw new CodedException(508, "keyring is null, should not happen!");
            }
            // The files are checked before they are loaded, so a failing check stops the load.
            keyring.CheckKeyring(path, publicRing, secretRing);
            keyring.LoadKeyring(path, publicRing, secretRing);
        }

        /// <summary>
        /// バイナリ形式の鍵リングを読み込む。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        internal void LoadKeyringBytes(byte[] data, int length) {
            if (keyring == null) {
                throw new CodedException(508, "keyring is null, should not happen!");
            }
            keyring.LoadKeyringFromData(data, length);
        }

        /// <summary>
        /// 鍵リングからユーザーID で鍵を検索する。
        /// </summary>
        /// <param name="userId"></param>
        internal PgpKeyEditor GetKeyRingByUserId(string userId) {
            // Throws 508 without a keyring, otherwise returns what FindKey gives, which the
            // loaders treat as no match when null.
            if (keyring == null) {
                throw new CodedException(508, "keyring is null, should not happen!");
            }
            return keyring.FindKey(userId);
        }

        /// <summary>
        /// 保持している公開鍵および秘密鍵の内容を文字列で返す。
        /// </summary>
        public string FormatKeyDescription(bool detailed, bool includePublic, bool includeSecret) {
            // description is a field that is reset on each call, so the text returned holds only
            // this call's output.
            description.Reset();
            description.AppendString("[KeyId: ");
            // The trimmed fingerprint fills the brackets; an empty instance writes nothing between
            // them.
            WriteArmoredKey(description);
            description.AppendString("]\r\n");
            // For example, includeSecret true without a secret ring writes ">No Secret Key" and no
            // packets.
            if (includeSecret) {
                if (secretKey != null) {
                    description.AppendString(">Secret Key:\r\n");
                    ObjectList secretPackets = new ObjectList();
                    PgpKeyRing.CollectPackets(secretKey, false, secretPackets);
                    PgpPacket.WriteAllPackets(description, secretPackets, detailed);
                } else {
                    description.AppendString(">No Secret Key\r\n");
                }
            }
            if (includePublic) {
                if (this.publicKey != null & includePublic) {
                    description.AppendString(">Public Key:\r\n");
                    ObjectList publicPackets = new ObjectList();
                    PgpKeyRing.CollectPackets(this.publicKey, false, publicPackets);
                    PgpPacket.WriteAllPackets(description, publicPackets, detailed);
                } else {
                    description.AppendString(">No Public Key\r\n");
                }
            }
            return description.GetText();
        }

        public override string ToString() {
            // Formats with full packet detail and both rings included.
            return FormatKeyDescription(true, true, true);
        }

        /// <summary>
        /// 新しい鍵を生成する。
        /// </summary>
        /// <returns>生成された鍵</returns>
        public static PgpKeyEditor CreateKeyRing(string userId, string passphrase, int keySize, byte keyAlgorithm, byte cipherAlgorithm, byte hashAlgorithm, int subkeySize, int subkeyAlgorithm, int expiration, bool createSubkey, bool protect) {
            PgpKeyEditor editor = new PgpKeyEditor();
            editor.publicKey = new PgpKeyRing();
            // The secret ring is generated first, the passphrase is stored for later
            // ResolvePassphrase calls, and the public ring is filled by copying from the secret
            // ring.
            editor.secretKey = PgpKeyRing.CreateKey(userId, passphrase, keySize, keyAlgorithm, cipherAlgorithm, hashAlgorithm, subkeySize, subkeyAlgorithm, expiration, createSubkey, protect);
            editor.passphrase.SetText(passphrase);
            editor.secretKey.CopyTo(editor.publicKey);
            return editor;
        }
    }
}

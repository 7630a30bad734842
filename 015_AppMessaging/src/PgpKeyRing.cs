/*
 * Holds one key ring (a primary key packet, its revocation and revoker entries, user identities
 * with their signatures, user attributes and subkeys) and runs key-level operations on it.
 * ParseKeyRings builds rings from a packet stream with a state machine that reads primary,
 * revocations, user ids, attributes and subkeys in that order. CollectPackets writes them back in
 * the same order, so encoded rings match what the parser expects. The signing, certifying,
 * revoking and session-key methods first call CheckNotRevoked on one of the rings involved, and
 * most then pick a key through FindKey, which builds on FindUserIdIndex, FindKeyIndex and
 * IsUsable. The user-id text cache is built lazily by UpdateUserIdCache and rebuilt when
 * CertifyUserId adds an identity.
 */
using System;

namespace App.Messaging {
    internal sealed class PgpKeyRing : CloneableBase {
        /// <summary>
        /// Values 0 to 6 name the states ParseKeyRings steps through: start of a ring, after the
        /// primary key, expecting a user id, inside user ids and their signatures, user attributes,
        /// subkeys, and a ring that opens with a revocation signature.
        /// </summary>
        private const int StateStart = 0;
        
        private const int StatePrimaryKey = 1;
        
        private const int StateUserId = 2;
        
        private const int StateUserIdSignatures = 3;
        
        private const int StateUserAttributes = 4;
        
        private const int StateSubkeys = 5;
        
        private const int StateRevocation = 6;
        
        /// <summary>
        /// Null only for a ring parsed from a stream that began with a signature instead of a key
        /// packet; a tag 5 packet makes it a SecretKeyPacket, which is what HasSecretKey tests.
        /// </summary>
        private PublicKeyPacket primaryKey;
        
        private bool flag;
        
        /// <summary>
        /// Each entry holds a subkey packet with its binding and other signatures; subkeys[i] is
        /// what FindKeyIndex reports as index i + 1.
        /// </summary>
        private ObjectList subkeys = new ObjectList();
        
        /// <summary>
        /// Identities in stream order; GetCombinedKeyFlags, FindKey, WriteKeyId and the preference
        /// writers read index 0 as the identity describing the primary key.
        /// </summary>
        private ObjectList userIds = new ObjectList();
        
        /// <summary>
        /// Holds entries for signatures that directly follow the primary key, plus revocations and
        /// revoker designations added later; FindRevocationIndex treats the first entry whose
        /// IsKeyRevocation is true as the ring's revocation.
        /// </summary>
        private ObjectList revocations = new ObjectList();
        
        /// <summary>
        /// Attribute entries; ParseKeyRings attaches each following signature to the last one.
        /// </summary>
        private ObjectList userAttributes = new ObjectList();
        
        /// <summary>
        /// Lazy cache filled by UpdateUserIdCache with the newest identity's text; an empty buffer
        /// means it has not been built yet.
        /// </summary>
        private ByteBuffer2 primaryUserId = new ByteBuffer2();
        
        /// <summary>
        /// Comma-separated text of every identity other than the newest, filled in the same pass as
        /// primaryUserId.
        /// </summary>
        private ByteBuffer2 otherUserIds = new ByteBuffer2();

        public PgpKeyRing() {
            this.primaryKey = null;
            this.flag = false;
        }

        public bool HasSecretKey() {
            // Tag 5 is the tag ParseKeyRings turns into a SecretKeyPacket, so this is true for
            // rings whose primary packet reports that tag.
            return (this.primaryKey != null) && (this.primaryKey.GetTag() == 5);
        }

        public bool IsPrimaryMissing() {
            return (this.primaryKey == null);
        }

        /// <summary>
        /// True for a ring whose stream began with a revocation signature: no primary key, but at
        /// least one key revocation entry. In this case WriteFingerprint and WriteKeyIdentifier
        /// output the revocation's details instead of primary key data.
        /// </summary>
        public bool IsPrimaryAbsentRevoked() {
            return ((this.primaryKey == null) && (this.FindRevocationIndex() >= 0));
        }

        /// <summary>
        /// Needs a primary key; formats the value MarkDirty returns with a day, month-name, year
        /// and time pattern.
        /// </summary>
        public void WriteCreationTime(ByteBuffer2 output) {
            PgpHelper.AppendFormattedDate(this.primaryKey.MarkDirty(), "dd-MMM-yyyy HH:mm:ss", output);
        }

        /// <summary>
        /// Branches on the value IsSubpacket returns. With 4, the first identity's GetSignatureType
        /// value is used, so at least one identity must exist. With 3, the primary key's expiration
        /// days are converted to seconds. Any other value throws 508.
        /// </summary>
        public void WriteKeyId(ByteBuffer2 output) {
            if (this.primaryKey.IsSubpacket() == 4) {
                PgpHelper.AppendCreationTime(((UserIdentity) (this.userIds.Get(0))).GetSignatureType(), this.primaryKey.MarkDirty(), output);
            }
            else if (this.primaryKey.IsSubpacket() == 3) {
                PgpHelper.AppendCreationTime(PgpHelper.DaysToSeconds(this.primaryKey.GetExpirationDays()), this.primaryKey.MarkDirty(), output);
            }
            else {
                throw new CodedException(508, "Unknown version, should not happen!");
            }
        }

        /// <summary>
        /// Renders the primary key's GetFingerprint bytes as text through AppendSaltString. For a
        /// revocation-only ring it falls back to WriteFingerprint, so both writers then give the
        /// revocation details. FindKeyIndex and RevokeUserId match key ids against this text.
        /// </summary>
        public void WriteKeyIdentifier(ByteBuffer2 output) {
            ByteBuffer2 buffer = new ByteBuffer2();
            if (this.IsPrimaryAbsentRevoked()) {
                this.WriteFingerprint(output);
            }
            else {
                this.primaryKey.GetFingerprint(buffer);
                PgpHelper.AppendSaltString(buffer.GetBuffer(), buffer.CountBytes(), output);
            }
        }

        /// <summary>
        /// Renders the primary key's GetKeyId bytes. In a revocation-only ring there is no primary,
        /// so the output is set to the first key revocation's details instead.
        /// </summary>
        public void WriteFingerprint(ByteBuffer2 output) {
            ByteBuffer2 buffer = new ByteBuffer2();
            if (this.IsPrimaryAbsentRevoked()) {
                KeyRevocationInfo revocation = (KeyRevocationInfo) (this.revocations.Get(this.FindRevocationIndex()));
                output.SetText(revocation.GetRevocationDetails());
            }
            else {
                this.primaryKey.GetKeyId(buffer);
                PgpHelper.AppendSaltString(buffer.GetBuffer(), buffer.CountBytes(), output);
            }
        }

        public void WritePrimaryUserIds(ByteBuffer2 output) {
            // Builds the cache on first use, then appends the identities other than the newest; a
            // ring with a single identity adds nothing here.
            this.UpdateUserIdCache(false);
            output.AppendText(this.otherUserIds.GetText(), this.otherUserIds.CountBytes());
        }

        public string GetKeyIdHex() {
            // A value of 3 or below from IsSubpacket always maps to the name for 255; otherwise
            // the name is looked up from the primary key's algorithm.
            if (this.primaryKey.IsSubpacket() <= 3) {
                return PgpHelper.GetPublicKeyName(255);
            }
            return PgpHelper.GetPublicKeyName(this.primaryKey.GetAlgorithm());
        }

        public int GetPublicKeyAlgorithm() {
            // The value comes from the primary packet's GetKeyBitLength.
            return this.primaryKey.GetKeyBitLength();
        }

        public int GetKeyBitLength() {
            // Multiplies the length GetFourthMpiLength returns by 8; 256 gives 2048.
            return (this.primaryKey.GetFourthMpiLength() * 8);
        }

        /// <summary>
        /// ORs the first identity's GetSignatureAlgorithm value with each subkey's
        /// GetBindingAlgorithm value. For example, 2 from the identity and 12 from one subkey give
        /// 14. CertifyUserId passes the result to AddUserId, which requires bit 2.
        /// </summary>
        public int GetCombinedKeyFlags() {
            int flags = ((UserIdentity) (this.userIds.Get(0))).GetSignatureAlgorithm();
            for (int i = 0; i < this.subkeys.Size(); i++) {
                PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(i));
                flags |= subkey.GetBindingAlgorithm();
            }
            return flags;
        }

        public int GetPrimaryUsage() {
            return ((UserIdentity) (this.userIds.Get(0))).GetSignatureExpiry();
        }

        public void WritePrimaryUserId(ByteBuffer2 output) {
            // Builds the cache on first use; with one identity the text is that identity,
            // otherwise the one IsNewerThan ranked newest.
            this.UpdateUserIdCache(false);
            output.AppendText(this.primaryUserId.GetText(), this.primaryUserId.CountBytes());
        }

        /// <summary>
        /// This writer and the two after it read only the first identity in list order, not the
        /// newest one chosen by UpdateUserIdCache.
        /// </summary>
        public void WriteFirstIdentityName(ByteBuffer2 output) {
            ((UserIdentity) (this.userIds.Get(0))).WriteHashPreferences(output);
        }

        public void WriteFirstIdentityMeta(ByteBuffer2 output) {
            ((UserIdentity) (this.userIds.Get(0))).WriteCipherPreferences(output);
        }

        public void WriteFirstIdentityFlags(ByteBuffer2 output) {
            ((UserIdentity) (this.userIds.Get(0))).WriteCompressionPreferences(output);
        }

        /// <summary>
        /// Lists every entry that is not a key revocation, such as a revoker added by AddRevoker,
        /// trimmed and comma-separated. The separator test looks at the whole output, so a
        /// non-empty buffer passed in gets a comma before the first item.
        /// </summary>
        public void WriteUserIds(ByteBuffer2 output) {
            ByteBuffer2 buffer = new ByteBuffer2();
            for (int i = 0; i < this.revocations.Size(); i++) {
                KeyRevocationInfo revocation = (KeyRevocationInfo) (this.revocations.Get(i));
                if (!revocation.IsKeyRevocation()) {
                    if (output.CountBytes() > 0) {
                        output.AppendString(", ");
                    }
                    buffer.SetText(revocation.GetRevocationFingerprint());
                    PgpHelper.TrimBuffer(buffer);
                    output.AppendString(buffer.GetText());
                }
            }
        }

        public bool IsRevoked() {
            return (this.FindRevocationIndex() >= 0);
        }

        /// <summary>
        /// Returns 0 when the ring is not revoked; otherwise returns the GetRevocationKeyId value
        /// of the first key revocation, which CheckNotRevoked compares with 1 and 3.
        /// </summary>
        public int GetRevocationReasonCode() {
            if (!this.IsRevoked()) {
                return 0;
            }
            return ((KeyRevocationInfo) (this.revocations.Get(this.FindRevocationIndex()))).GetRevocationKeyId();
        }

        public void WriteRevocationReason(ByteBuffer2 output) {
            // Clearing first means an unrevoked ring leaves output empty rather than holding
            // earlier text.
            output.Reset();
            if (!this.IsRevoked()) {
                return;
            }
            ((KeyRevocationInfo) (this.revocations.Get(this.FindRevocationIndex()))).WriteRevocationKey(output);
        }

        /// <summary>
        /// Returns the live subkey list itself; CopyIdentityState reads a target's subkeys through
        /// it, and changes made by callers change this ring.
        /// </summary>
        public ObjectList GetUserIds() {
            return this.subkeys;
        }

        /// <summary>
        /// Returns the live identity list, not a copy.
        /// </summary>
        public ObjectList GetIdentities() {
            return this.userIds;
        }

        /// <summary>
        /// Returns the live revocation list; CopyIdentityState clears and refills a target's list
        /// through this.
        /// </summary>
        public ObjectList GetDirectSignatures() {
            return this.revocations;
        }

        /// <summary>
        /// The primary always becomes a PublicKeyPacket built from the same body, even when this
        /// ring holds a secret key. Subkeys are copied with PgpSubkey.CopyTo and the other entries
        /// with Clone. Items are appended, so entries already in target stay. Any exception from
        /// the copies is rewrapped as a CodedException. The user-id cache is not carried over and
        /// is rebuilt on first use.
        /// </summary>
        public void CopyTo(PgpKeyRing target) {
            target.primaryKey = new PublicKeyPacket();
            ((PublicKeyPacket) (target.primaryKey)).SetBody(((PgpPacket) (this.primaryKey)).GetBody(), this.primaryKey.GetBodyLength2());
            try {
                for (int i = 0; i < this.subkeys.Size(); i++) {
                    PgpSubkey source = (PgpSubkey) (this.subkeys.Get(i));
                    PgpSubkey copy = new PgpSubkey();
                    source.CopyTo(copy, true);
                    target.subkeys.Add(copy);
                }
                for (int i = 0; i < this.userIds.Size(); i++) {
                    target.userIds.Add(((UserIdentity) (this.userIds.Get(i))).Clone());
                }
                for (int i = 0; i < this.revocations.Size(); i++) {
                    target.revocations.Add(((KeyRevocationInfo) (this.revocations.Get(i))).Clone());
                }
                for (int i = 0; i < this.userAttributes.Size(); i++) {
                    target.userAttributes.Add(((UserAttributeEntry) (this.userAttributes.Get(i))).Clone());
                }
            }
            catch (Exception ex) {
                throw new CodedException(ex);
            }
        }

        public bool HasUserId(string userId) {
            // True when FindUserIdIndex finds a prefix match or a bracketed match containing '@'.
            return (this.FindUserIdIndex(userId) > -1);
        }

        public bool HasRevoker(string keyId) {
            // Looks the id up among this ring's own primary and subkeys with FindKeyIndex, so any
            // case-insensitive suffix of their identifiers counts as a match.
            return (this.FindKeyIndex(keyId) > -1);
        }

        /// <summary>
        /// Requires a secret primary, otherwise throws 508. Only the primary packet's secret data
        /// is decrypted; subkey packets are not touched.
        /// </summary>
        public void SetPassphrase(string passphrase) {
            if (!this.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            ((SecretKeyPacket) (this.primaryKey)).DecryptSecretData(passphrase);
        }

        /// <summary>
        /// Decrypts with the old passphrase before encrypting with the new one, so if decryption
        /// throws, the new passphrase is never applied. Only the primary packet is handled; subkey
        /// packets are not touched.
        /// </summary>
        public void SetPassphraseAndSalt(string oldPassphrase, string newPassphrase) {
            if (!this.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            SecretKeyPacket secretKey = (SecretKeyPacket) (this.primaryKey);
            secretKey.DecryptSecretData(oldPassphrase);
            secretKey.EncryptSecretData(newPassphrase);
        }

        /// <summary>
        /// Adds userId to this ring as a new identity signed with signer's secret primary. Key
        /// flags come from GetCombinedKeyFlags and the expiration argument from the first
        /// identity's GetSignatureType. AddUserId checks this ring for revocation, not signer. The
        /// forced cache rebuild lets the new identity become the primary text if IsNewerThan ranks
        /// it newest.
        /// </summary>
        public void CertifyUserId(PgpKeyRing signer, string passphrase, byte hashAlgorithm, string userId) {
            if ((signer == null) || !signer.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            UserIdentity identity = (UserIdentity) (this.userIds.Get(0));
            this.AddUserId(userId, ((SecretKeyPacket) (signer.primaryKey)), passphrase, this.GetCombinedKeyFlags(), hashAlgorithm, identity.GetSignatureType());
            this.UpdateUserIdCache(true);
        }

        /// <summary>
        /// Signs every identity and then every subkey of this ring with the first signing-capable
        /// key FindKey finds on signer. If a step throws part way, the identities and subkeys
        /// already signed keep their new signatures.
        /// </summary>
        public void ApplyTrustSignature(PgpKeyRing signer, string passphrase, int expiration) {
            if ((signer == null) || !signer.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            signer.CheckNotRevoked(0L);
            // "*" asks FindKey for signer's primary if it can sign, otherwise the first subkey
            // that can.
            SecretKeyPacket secretKey = ((SecretKeyPacket) (signer.FindKey("*", false, true)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            for (int i = 0; i < this.userIds.Size(); i++) {
                ((UserIdentity) (this.userIds.Get(i))).SignUserId(secretKey, passphrase, expiration);
            }
            for (int i = 0; i < this.subkeys.Size(); i++) {
                ((PgpSubkey) (this.subkeys.Get(i))).SignSubkey(secretKey, passphrase, expiration);
            }
        }

        /// <summary>
        /// Fills the one-pass packet from this ring's own signing key: the algorithm and key id of
        /// whichever key FindKey picks, which may be a subkey rather than the primary.
        /// </summary>
        public void WriteSignedData(byte signatureType, OnePassSignaturePacket packet) {
            if (!this.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            this.CheckNotRevoked(0L);
            SecretKeyPacket secretKey = ((SecretKeyPacket) (this.FindKey("*", false, true)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            ByteBuffer2 keyId = new ByteBuffer2();
            packet.EnsureAvailable(signatureType);
            packet.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
            packet.SetTag(0);
            secretKey.GetKeyId(keyId);
            packet.SetKeyId(keyId.GetBuffer(), keyId.CountBytes());
        }

        /// <summary>
        /// Uses the same key selection as WriteSignedData; the chosen secret key and passphrase are
        /// then handed to the signature object.
        /// </summary>
        public void WriteEncryptedPacket(HashAlgorithmBase hashAlgorithm, byte signatureType, string passphrase, SignaturePacket signature) {
            if (!this.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            this.CheckNotRevoked(0L);
            SecretKeyPacket secretKey = ((SecretKeyPacket) (this.FindKey("*", false, true)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            signature.c(0);
            signature.t(0);
            signature.EnsureAvailable(signatureType);
            signature.d(((int) (secretKey.GetAlgorithm())));
            signature.c(secretKey, passphrase, hashAlgorithm);
        }

        public bool VerifySignature(SignaturePacket signature, string keyId, HashAlgorithmBase hashAlgorithm) {
            // Unlike the signing methods, this passes the value signature.HR() returns as the
            // reference time. A ring revoked with reason code 1 or 3 can therefore still verify,
            // depending on IsRevokedBefore. keyId picks a signing-capable key by user id or key-id
            // suffix, and no match throws 128.
            this.CheckNotRevoked(signature.HR());
            PublicKeyPacket publicKey = this.FindKey(keyId, false, true);
            if (publicKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            return signature.O(publicKey, hashAlgorithm);
        }

        /// <summary>
        /// Takes the first encryption-capable key, checking the primary first and then the subkeys.
        /// It writes that key's id and algorithm into packet, then encrypts with its public
        /// parameters. Only a CryptoException is rewrapped, as code 123.
        /// </summary>
        public void WriteSecretKey(EncryptedSessionKeyPacket packet) {
            this.CheckNotRevoked(0L);
            PublicKeyPacket publicKey = this.FindKey("*", true, false);
            if (publicKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            ByteBuffer2 keyId = new ByteBuffer2();
            publicKey.GetKeyId(keyId);
            packet.SetKeyId(keyId.GetBuffer(), keyId.CountBytes());
            packet.SetPublicKeyAlgorithm(((int) (publicKey.GetAlgorithm())));
            try {
                object parameters = publicKey.GetPublicKeyParameters();
                packet.EncryptSessionKey(parameters);
            }
            catch (CryptoException ex) {
                throw new CodedException(((Exception) (ex)), 123, "Cannot encrypt secret key.");
            }
        }

        public void DecryptSecretKey(EncryptedSessionKeyPacket packet, string passphrase) {
            if (!this.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            ByteBuffer2 keyId = new ByteBuffer2();
            // The packet's 8 key-id bytes are rendered with AppendSaltString, the same rendering
            // WriteFingerprint uses for the primary key id. FindKey tries this text as a user-id
            // prefix before matching it as a key-id suffix.
            PgpHelper.AppendSaltString(packet.GetKeyId(), 8, keyId);
            this.CheckNotRevoked(0L);
            // The key FindKey returns is cast to SecretKeyPacket, because reading its parameters
            // needs the passphrase.
            SecretKeyPacket secretKey = ((SecretKeyPacket) (this.FindKey(keyId.GetText(), true, false)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            try {
                object parameters = secretKey.GetKeyParameters(passphrase);
                packet.DecryptSessionKey(parameters);
            }
            catch (CryptoException ex) {
                throw new CodedException(((Exception) (ex)), 130, "Cannot decrypt secret key.");
            }
        }

        /// <summary>
        /// "*" signs every identity. Any other value must match one identity through
        /// FindUserIdIndex, otherwise 508 is thrown before anything is signed. Each identity in
        /// range gets a new signature from signer's first signing-capable key, stored as a
        /// certification.
        /// </summary>
        public void SignUserIdentity(PgpKeyRing signer, string passphrase, byte hashAlgorithm, string userId) {
            if ((signer == null) || !signer.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            signer.CheckNotRevoked(0L);
            int start = 0;
            int end = 0;
            ByteBuffer2 userIdBuffer = new ByteBuffer2();
            userIdBuffer.SetText(userId);
            // start and end form a half-open index range; a match at index 2 gives 2 to 3, which
            // signs exactly one identity.
            if (!userIdBuffer.TextEquals("*")) {
                start = this.FindUserIdIndex(userId);
                if (start <= -1) {
                    throw new CodedException(508, "No user id, should not happen!");
                }
                end = (start + 1);
            }
            else {
                start = 0;
                end = this.userIds.Size();
            }
            signer.CheckNotRevoked(0L);
            SecretKeyPacket secretKey = ((SecretKeyPacket) (signer.FindKey("*", false, true)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            while (start < end) {
                UserIdentity identity = (UserIdentity) (this.userIds.Get(start));
                SignaturePacket signature = new SignaturePacket();
                signature.c(16);
                signature.t(16);
                signature.EnsureAvailable(hashAlgorithm);
                signature.d(((int) (secretKey.GetAlgorithm())));
                signature.p(secretKey, this.primaryKey, passphrase, ((PgpPacket) (identity.GetUserId())));
                identity.AddCertification(signature, 2);
                start++;
            }
        }

        /// <summary>
        /// Returns false rather than throwing in these cases: the signature is null, signer was
        /// revoked as of the signature's time, the leading bytes of signature.Hx() differ from
        /// signer's primary key id, or the final check throws.
        /// </summary>
        public bool VerifyCertification(PgpKeyRing signer, SignaturePacket signature, PgpPacket target) {
            if (signature == null) {
                return false;
            }
            try {
                signer.CheckNotRevoked(signature.HR());
            }
            catch (Exception) {
                return false;
            }
            ByteBuffer2 keyId = new ByteBuffer2();
            signer.primaryKey.GetKeyId(keyId);
            if (!keyId.ContentEquals(signature.Hx(), keyId.CountBytes())) {
                return false;
            }
            try {
                return signature.k(signer.primaryKey, this.primaryKey, target);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Re-checks every revocation entry, then every identity's self-signature, then every
        /// subkey binding against the primary key. There is no try block here, so an exception from
        /// any check propagates and stops the pass.
        /// </summary>
        public void RebuildSignatures() {
            for (int i = 0; i < this.revocations.Size(); i++) {
                ((KeyRevocationInfo) (this.revocations.Get(i))).CheckRevocation(this.primaryKey);
            }
            for (int i = 0; i < this.userIds.Size(); i++) {
                ((UserIdentity) (this.userIds.Get(i))).VerifyUserIdSignature(this.primaryKey);
            }
            for (int i = 0; i < this.subkeys.Size(); i++) {
                ((PgpSubkey) (this.subkeys.Get(i))).VerifySubkeyBinding(this.primaryKey);
            }
        }

        /// <summary>
        /// Revokes either the primary key or one subkey of this ring, chosen by keyId. A keyId that
        /// names one of signer's own keys is accepted as is. Otherwise signer's WriteKeyIdentifier
        /// text must appear as a revoker in this ring through IsRevoker, or 140 is thrown.
        /// </summary>
        public void RevokeUserId(PgpKeyRing signer, string passphrase, string keyId, byte hashAlgorithm, int reasonCode, string reason) {
            // A ring that already has a key revocation is refused with 139, even when only a
            // subkey is being revoked.
            if (this.FindRevocationIndex() >= 0) {
                throw new CodedException(139, "The key is revoked already.");
            }
            if ((signer == null) || !signer.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            signer.CheckNotRevoked(0L);
            if (!signer.HasRevoker(keyId)) {
                ByteBuffer2 signerKeyId = new ByteBuffer2();
                signer.WriteKeyIdentifier(signerKeyId);
                if (!this.IsRevoker(signerKeyId.GetText())) {
                    throw new CodedException(140, "The secret key is not revoker of target key.");
                }
            }
            SecretKeyPacket secretKey = ((SecretKeyPacket) (signer.FindKey("*", false, true)));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            SignaturePacket signature = new SignaturePacket();
            // Index 0 is the primary and n is subkeys[n - 1]. A keyId that matches nothing gives
            // -1, which also takes the primary branch. For example, index 2 targets subkeys[1] and
            // uses 40 where the primary uses 32.
            int keyIndex = this.FindKeyIndex(keyId);
            bool isSubkey = (keyIndex >= 1);
            signature.c((isSubkey ? 40 : 32));
            signature.t((isSubkey ? 40 : 32));
            signature.EnsureAvailable(hashAlgorithm);
            signature.d(((int) (secretKey.GetAlgorithm())));
            signature.PP(reasonCode);
            signature.PX(reason);
            PgpPacket target = null;
            if (isSubkey) {
                target = ((PgpSubkey) (this.subkeys.Get(keyIndex - 1))).GetKeyPacket();
            }
            else {
                target = this.primaryKey;
            }
            signature.p(secretKey, this.primaryKey, passphrase, target);
            // A subkey revocation is stored on the subkey itself. A primary revocation becomes a
            // new entry initialized with signer's primary key and status 2.
            if (isSubkey) {
                ((PgpSubkey) (this.subkeys.Get(keyIndex - 1))).AddSubkeySignature(signature);
            }
            else {
                KeyRevocationInfo revocation = new KeyRevocationInfo();
                revocation.Initialize(signer.primaryKey, signature);
                revocation.SetRevocationStatus(2);
                this.revocations.Add(revocation);
            }
        }

        /// <summary>
        /// Throws 508 when keyId matches nothing, when it selects the primary of an unrevoked ring,
        /// or when the chosen subkey's HasEncryptionSubkey is false. For a subkey, and for a
        /// primary whose last entry's details don't match one of this ring's own keys, the whole
        /// ring is encoded. Otherwise only that last entry's signature packet is written.
        /// </summary>
        public void WriteRevocationCertificate(string keyId, ByteBuffer2 output) {
            int keyIndex = this.FindKeyIndex(keyId);
            bool isSubkey = (keyIndex >= 1);
            PgpSubkey subkey = null;
            if (isSubkey) {
                subkey = ((PgpSubkey) (this.subkeys.Get(keyIndex - 1)));
            }
            if ((keyIndex < 0) || ((!isSubkey && !this.IsRevoked()) || (isSubkey && !subkey.HasEncryptionSubkey()))) {
                throw new CodedException(508, "Cannot generate revocation cert, should not happen!");
            }
            bool writeWholeKey = true;
            KeyRevocationInfo revocation;
            if (!isSubkey) {
                // Uses the last entry in the list, which need not be the entry FindRevocationIndex
                // finds.
                revocation = ((KeyRevocationInfo) (this.revocations.Get((this.revocations.Size() - 1))));
                writeWholeKey = !this.HasRevoker(revocation.GetRevocationDetails());
            }
            if (writeWholeKey) {
                PgpKeyRing.EncodeKeyRing(this, output);
                return;
            }
            KeyRevocationInfo lastRevocation = ((KeyRevocationInfo) (this.revocations.Get((this.revocations.Size() - 1))));
            PacketCodec.EncodePackets(new ObjectList() { 
                lastRevocation.GetRevocationSignature() }, output);
        }

        /// <summary>
        /// Records revoker as allowed to revoke this ring. Empty or already listed revokers are
        /// rejected, and revoker's text is converted to bytes with AppendSaltFromString. The
        /// designation is signed with signer's first signing-capable key as a type 31 entry bound
        /// to this primary. The entry goes into revocations, where IsRevoker and WriteUserIds find
        /// it.
        /// </summary>
        public void AddRevoker(PgpKeyRing signer, string passphrase, byte hashAlgorithm, string revoker, bool sensitive) {
            if ((signer == null) || !signer.HasSecretKey()) {
                throw new CodedException(508, "No secret key, should not happen!");
            }
            if (PgpHelper.IsNullOrEmpty(revoker)) {
                throw new CodedException(508, "Revoker is empty, should not happen!");
            }
            if (this.IsRevoker(revoker)) {
                throw new CodedException(508, "Revoker already exist, should not happen!");
            }
            signer.CheckNotRevoked(0L);
            SecretKeyPacket secretKey = (SecretKeyPacket) (signer.FindKey("*", false, true));
            if (secretKey == null) {
                throw new CodedException(128, PgpHelper.GetPgpPacketError(128));
            }
            SignaturePacket signature = new SignaturePacket();
            ByteBuffer2 fingerprint = new ByteBuffer2();
            PgpHelper.AppendSaltFromString(revoker, fingerprint);
            signature.c(31);
            signature.t(31);
            signature.EnsureAvailable(hashAlgorithm);
            signature.d(((int) (secretKey.GetAlgorithm())));
            signature.A(fingerprint.GetBuffer(), fingerprint.CountBytes());
            signature.Z(sensitive);
            signature.PI(false);
            signature.u(secretKey, passphrase, ((PgpPacket) (this.primaryKey)));
            KeyRevocationInfo revocation = new KeyRevocationInfo();
            revocation.Initialize(this.primaryKey, signature);
            revocation.SetRevocationStatus(2);
            this.revocations.Add(revocation);
        }

        /// <summary>
        /// Compares the whole text, ignoring case, against each entry's GetRevocationFingerprint,
        /// key revocations included; null or empty input never matches.
        /// </summary>
        public bool IsRevoker(string fingerprint) {
            if (PgpHelper.IsNullOrEmpty(fingerprint)) {
                return false;
            }
            ByteBuffer2 buffer = new ByteBuffer2();
            for (int i = 0; i < this.revocations.Size(); i++) {
                KeyRevocationInfo revocation = ((KeyRevocationInfo) (this.revocations.Get(i)));
                buffer.SetText(revocation.GetRevocationFingerprint());
                if (buffer.TextEqualsIgnoreCase(fingerprint)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies source's first key revocation, for example one from a revocation-only ring, onto
        /// this ring; throws 508 when source has none.
        /// </summary>
        public void CopyRevocationFrom(PgpKeyRing source) {
            int index = source.FindRevocationIndex();
            if (index < 0) {
                throw new CodedException(508, "Not revocation cert key, should not happen!");
            }
            KeyRevocationInfo sourceRevocation = ((KeyRevocationInfo) (source.revocations.Get(index)));
            KeyRevocationInfo revocation = null;
            revocation = new KeyRevocationInfo();
            // The entry is added to the list only after Initialize and the check succeed.
            // For a secret key a public packet copy is built from the same body, and the
            // revocation is bound to it.
            if (this.HasSecretKey()) {
                PublicKeyPacket publicKey = new PublicKeyPacket();
                publicKey.SetBody(((PgpPacket) (this.primaryKey)).GetBody(), this.primaryKey.GetBodyLength2());
                revocation.Initialize(publicKey, sourceRevocation.GetRevocationSignature());
            }
            else {
                revocation.Initialize(this.primaryKey, sourceRevocation.GetRevocationSignature());
            }
            // The check always uses this ring's own primary packet, even when the entry was
            // initialized with the public copy above.
            revocation.CheckRevocation(this.primaryKey);
            this.revocations.Add(revocation);
        }

        /// <summary>
        /// Replaces target's revocation list with this ring's entries, the same objects rather than
        /// clones, so both rings then share them. Subkey signatures are copied pairwise by
        /// position, so target needs at least as many subkeys as this ring, in the same order.
        /// </summary>
        public void CopyIdentityState(PgpKeyRing target) {
            ObjectList targetRevocations = target.GetDirectSignatures();
            ObjectList sourceRevocations = this.revocations;
            targetRevocations.Clear();
            for (int i = 0; i < sourceRevocations.Size(); i++) {
                targetRevocations.Add(((KeyRevocationInfo) (sourceRevocations.Get(i))));
            }
            ObjectList targetSubkeys = target.GetUserIds();
            ObjectList sourceSubkeys = this.subkeys;
            for (int i = 0; i < sourceSubkeys.Size(); i++) {
                ((PgpSubkey) (this.subkeys.Get(i))).CopySubkeySignatures(((PgpSubkey) (targetSubkeys.Get(i))));
            }
        }

        /// <summary>
        /// Returns the index of the first entry whose IsKeyRevocation is true, or -1; every revoked
        /// test in this class goes through it.
        /// </summary>
        private int FindRevocationIndex() {
            for (int i = 0; i < this.revocations.Size(); i++) {
                if (((KeyRevocationInfo) (this.revocations.Get(i))).IsKeyRevocation()) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Rejects key flags without bit 2, which IsUsable requires for signing, and rejects a
        /// revoked ring. The identity is added only after signing over the new user-id packet
        /// returns, so a signature that throws adds nothing.
        /// </summary>
        private void AddUserId(string userId, SecretKeyPacket secretKey, string passphrase, int keyFlags, byte hashAlgorithm, int expiration) {
            if ((keyFlags & 2) == 0) {
                throw new CodedException(508, "The key cannot be used to signature, should not happen!");
            }
            this.CheckNotRevoked(0L);
            UserIdPacket userIdPacket = new UserIdPacket();
            userIdPacket.SetUserId(userId);
            UserIdentity identity = new UserIdentity();
            identity.SetUserId(userIdPacket);
            SignaturePacket signature = new SignaturePacket();
            signature.c(19);
            signature.t(19);
            signature.u(keyFlags);
            signature.EnsureAvailable(hashAlgorithm);
            signature.v(expiration);
            signature.d(((int) (secretKey.GetAlgorithm())));
            signature.u(secretKey, passphrase, ((PgpPacket) (userIdPacket)));
            identity.SetSelfSignature(signature, 2);
            this.userIds.Add(identity);
        }

        /// <summary>
        /// With keyFlags above 0 only the flags decide: encryption needs bit 4 or 8, signing needs
        /// bit 2. With 0 or less the algorithm decides: 17 and 3 can't encrypt, 16 and 2 can't
        /// sign. For example, flags 12 asked for signing give false, and flags -1 with algorithm 17
        /// asked for encryption give false. With neither purpose requested every key passes.
        /// </summary>
        private bool IsUsable(int algorithm, int keyFlags, bool forEncryption, bool forSigning) {
            if (keyFlags > 0) {
                if (forEncryption && (((keyFlags & 4) == 0) && ((keyFlags & 8) == 0))) {
                    return false;
                }
                if (forSigning && ((keyFlags & 2) == 0)) {
                    return false;
                }
            }
            else {
                if (forEncryption) {
                    if (((algorithm == 17) || (algorithm == 3))) {
                        return false;
                    }
                }
                if (forSigning) {
                    if (((algorithm == 16) || (algorithm == 2))) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empty or "*" returns the primary if it is usable, otherwise the first usable subkey
        /// whose HasEncryptionSubkey is false. The primary is tested with the first identity's
        /// flags, or with the algorithm rule when that self-signature is invalid. Any other id is
        /// tried as a user id, which selects the primary, then as a key-id suffix. Returns null
        /// when nothing fits; callers turn that into 128.
        /// </summary>
        private PublicKeyPacket FindKey(string keyId, bool forEncryption, bool forSigning) {
            ByteBuffer2 keyIdBuffer = new ByteBuffer2();
            keyIdBuffer.SetText(keyId);
            UserIdentity identity = null;
            PgpSubkey subkey = null;
            if ((keyIdBuffer.CountBytes() <= 0) || keyIdBuffer.TextEquals("*")) {
                identity = ((UserIdentity) (this.userIds.Get(0)));
                if (this.IsUsable(((int) (this.primaryKey.GetAlgorithm())), (identity.IsSelfSignatureValid() ? identity.GetSignatureAlgorithm() : -1), forEncryption, forSigning)) {
                    return this.primaryKey;
                }
                for (int i = 0; i < this.subkeys.Size(); i++) {
                    subkey = ((PgpSubkey) (this.subkeys.Get(i)));
                    if (!subkey.HasEncryptionSubkey()) {
                        if (this.IsUsable(subkey.GetKeyLength(), (subkey.IsBindingValid() ? subkey.GetBindingAlgorithm() : -1), forEncryption, forSigning)) {
                            return subkey.GetKeyPacket();
                        }
                    }
                }
            }
            else {
                int index = (this.HasUserId(keyId) ? 0 : -1);
                if (index <= -1) {
                    index = this.FindKeyIndex(keyId);
                }
                if (index == 0) {
                    identity = ((UserIdentity) (this.userIds.Get(0)));
                    // A primary picked by name or id is tested with flags -1, so only the
                    // algorithm rule applies and the self-signature flags are ignored.
                    if (this.IsUsable(((int) (this.primaryKey.GetAlgorithm())), -1, forEncryption, forSigning)) {
                        return this.primaryKey;
                    }
                }
                else {
                    if (index > 0) {
                        subkey = ((PgpSubkey) (this.subkeys.Get(index - 1)));
                        if (!subkey.HasEncryptionSubkey()) {
                            if (this.IsUsable(subkey.GetKeyLength(), (subkey.IsBindingValid() ? subkey.GetBindingAlgorithm() : -1), forEncryption, forSigning)) {
                                return subkey.GetKeyPacket();
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// time 0 means no reference time, so any key revocation throws 139. With a time, reason
        /// codes 1 and 3 throw only when IsRevokedBefore(time) is false; every other code throws.
        /// For example, code 3 with IsRevokedBefore true lets the call go on.
        /// </summary>
        private void CheckNotRevoked(long time) {
            if (!this.IsRevoked()) {
                return;
            }
            int reasonCode = this.GetRevocationReasonCode();
            bool revoked = false;
            if (time != 0) {
                if (((reasonCode == 1) || (reasonCode == 3))) {
                    revoked = !(((KeyRevocationInfo) (this.revocations.Get(this.FindRevocationIndex()))).IsRevokedBefore(time));
                }
                else {
                    revoked = true;
                }
            }
            else {
                revoked = true;
            }
            if (revoked) {
                throw new CodedException(139, "The key is revoked.");
            }
        }

        /// <summary>
        /// Signs the subkey packet with the primary secret key and stores the result as the binding
        /// before adding the subkey. Unlike AddUserId, it checks neither key flags nor revocation.
        /// </summary>
        private void AddSubkey(PgpSubkey subkey, SecretKeyPacket secretKey, string passphrase, int keyFlags, byte hashAlgorithm, int expiration) {
            SignaturePacket signature = new SignaturePacket();
            signature.c(24);
            signature.t(24);
            signature.u(keyFlags);
            signature.EnsureAvailable(hashAlgorithm);
            signature.v(expiration);
            signature.d(((int) (secretKey.GetAlgorithm())));
            signature.u(secretKey, passphrase, ((PgpPacket) (subkey.GetKeyPacket())));
            subkey.SetBindingSignature(signature);
            this.subkeys.Add(subkey);
        }

        /// <summary>
        /// Without force, a non-empty primary cache is reused. With no identities both buffers stay
        /// empty, so every later non-forced call rebuilds. One identity fills only the primary
        /// text. With more, the pick is replaced only when IsNewerThan returns true, and the rest
        /// are joined with commas in list order.
        /// </summary>
        private void UpdateUserIdCache(bool force) {
            if (!force && (this.primaryUserId.CountBytes() > 0)) {
                return;
            }
            this.primaryUserId.Reset();
            this.otherUserIds.Reset();
            if (this.userIds.Size() <= 0) {
                return;
            }
            UserIdentity identity = null;
            if (this.userIds.Size() == 1) {
                identity = ((UserIdentity) (this.userIds.Get(0)));
                this.primaryUserId.SetText(identity.GetUserIdString());
                return;
            }
            UserIdentity newest = null;
            for (int i = 0; i < this.userIds.Size(); i++) {
                identity = ((UserIdentity) (this.userIds.Get(i)));
                if ((newest == null) || identity.IsNewerThan(newest)) {
                    newest = identity;
                }
            }
            if (newest == null) {
                return;
            }
            this.primaryUserId.SetText(newest.GetUserIdString());
            for (int i = 0; i < this.userIds.Size(); i++) {
                identity = ((UserIdentity) (this.userIds.Get(i)));
                if (((object) (identity)) != ((object) (newest))) {
                    if (this.otherUserIds.CountBytes() > 0) {
                        this.otherUserIds.AppendString(", ");
                    }
                    this.otherUserIds.AppendString(identity.GetUserIdString());
                }
            }
        }

        /// <summary>
        /// Returns the first identity whose text starts with userId, so a name such as "Ann"
        /// matches "Ann Lee &lt;...&gt;". If userId holds '@' past its first character, an identity
        /// containing userId wrapped in angle brackets after its start also matches. Null or empty
        /// input gives -1.
        /// </summary>
        private int FindUserIdIndex(string userId) {
            if (PgpHelper.IsNullOrEmpty(userId)) {
                return -1;
            }
            ByteBuffer2 bracketed = new ByteBuffer2();
            bracketed.AppendChar('<');
            bracketed.AppendString(userId);
            bracketed.AppendChar('>');
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(userId);
            bool isEmail = (buffer.IndexOf("@") > 0);
            for (int i = 0; i < this.userIds.Size(); i++) {
                UserIdentity identity = ((UserIdentity) (this.userIds.Get(i)));
                buffer.SetText(identity.GetUserIdString());
                if (buffer.StartsWith(userId)) {
                    return i;
                }
                if ((isEmail && (buffer.IndexOf(bracketed.GetText()) > 0))) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns 0 for the primary, i + 1 for subkeys[i] and -1 for no match. Each key's two
        /// texts get a case-insensitive suffix test: WriteKeyIdentifier and WriteFingerprint for
        /// the primary, GetKeyIdHex and GetKeyFingerprint for subkeys. A short tail of a key id is
        /// therefore enough, and the primary wins when several keys share it.
        /// </summary>
        private int FindKeyIndex(string keyId) {
            if (PgpHelper.IsNullOrEmpty(keyId)) {
                return -1;
            }
            ByteBuffer2 identifier = new ByteBuffer2();
            this.WriteKeyIdentifier(identifier);
            ByteBuffer2 fingerprint = new ByteBuffer2();
            this.WriteFingerprint(fingerprint);
            if ((identifier.EndsWithIgnoreCase(keyId) || fingerprint.EndsWithIgnoreCase(keyId))) {
                return 0;
            }
            for (int i = 0; i < this.subkeys.Size(); i++) {
                PgpSubkey subkey = ((PgpSubkey) (this.subkeys.Get(i)));
                identifier.SetText(subkey.GetKeyIdHex());
                fingerprint.SetText(subkey.GetKeyFingerprint());
                if ((identifier.EndsWithIgnoreCase(keyId) || fingerprint.EndsWithIgnoreCase(keyId))) {
                    return (i + 1);
                }
            }
            return -1;
        }

        /// <summary>
        /// Attaches to the most recently parsed subkey, which relies on ParseKeyRings reading
        /// packets in stream order. Types 24 and 25 replace that subkey's binding signature, and 32
        /// and 40 are appended. Any other type is dropped silently, before the missing-packet
        /// checks.
        /// </summary>
        private void AttachSubkeySignature(SignaturePacket signature) {
            if ((((signature.H() != 24) && (signature.H() != 25)) && ((signature.H() != 40) && (signature.H() != 32)))) {
                return;
            }
            if (this.primaryKey == null) {
                throw new CodedException(119, "Missing Primary key packet.");
            }
            if (this.subkeys.Size() <= 0) {
                throw new CodedException(119, "Missing User Id packet.");
            }
            PgpSubkey subkey = ((PgpSubkey) (this.subkeys.Get((this.subkeys.Size() - 1))));
            if (((signature.H() == 24) || (signature.H() == 25))) {
                subkey.SetBindingSignature(signature);
                return;
            }
            subkey.AddSubkeySignature(signature);
        }

        /// <summary>
        /// Only types 16 to 19 are kept, attached to the most recent identity. If the first 8 bytes
        /// of signature.Hx() equal the primary key id, the signature becomes the self-signature;
        /// otherwise it is stored as a certification. Other types are dropped silently.
        /// </summary>
        private void AttachUserIdSignature(SignaturePacket signature) {
            if ((signature.H() < 16) || (signature.H() > 19)) {
                return;
            }
            if (this.primaryKey == null) {
                throw new CodedException(119, "Missing Primary key packet.");
            }
            if (this.userIds.Size() <= 0) {
                throw new CodedException(119, "Missing User Id packet.");
            }
            UserIdentity identity = ((UserIdentity) (this.userIds.Get((this.userIds.Size() - 1))));
            ByteBuffer2 keyId = new ByteBuffer2();
            this.primaryKey.GetKeyId(keyId);
            if (keyId.ContentEquals(signature.Hx(), 8)) {
                identity.SetSelfSignature(signature, 0);
                return;
            }
            identity.AddCertification(signature, 0);
        }

        /// <summary>
        /// Appends each complete ring found in the first length bytes of data to keyRings, skipping
        /// tag 12 packets. A ring is handed over when the next ring's first packet is seen, and the
        /// last one at the end if it reached the user-id state. With ignoreErrors, a broken ring is
        /// reported to errors and parsing resumes at the next tag 5 or 6 packet; without it the
        /// first error throws.
        /// </summary>
        public static void ParseKeyRings(byte[] data, int length, ObjectList keyRings, bool ignoreErrors, StringList errors) {
            if (((data == null) || (length <= 0))) {
                return;
            }
            ObjectList packets = new ObjectList();
            PacketCodec.ParseFrom(packets, data, length);
            if (packets.Size() <= 0) {
                return;
            }
            // State values follow the constants above. Steps that set a new state and decrement
            // index re-read the same packet under that state.
            int state = 0;
            PgpKeyRing keyRing = null;
            ByteBuffer2 message = new ByteBuffer2();
            for (int index = 0; index < packets.Size(); index++) {
                PgpPacket packet = ((PgpPacket) (packets.Get(index)));
                if (packet.GetTag() == 12) {
                    continue;
                }
                try {
                    switch (state) {
                        // Starts a ring and keeps the previous one, if any. Tag 6 or 5 becomes the
                        // primary. A leading tag 2 opens a revocation-only ring in state 6 that
                        // re-reads the packet.
                        case 0:
                            if (keyRing != null) {
                                keyRings.Add(keyRing);
                            }
                            keyRing = new PgpKeyRing();
                            if (((packet.GetTag() == 6) || (packet.GetTag() == 5))) {
                                // A fresh packet of the class matching the tag receives the parsed
                                // body.
                                keyRing.primaryKey = ((packet.GetTag() == 6) ? new PublicKeyPacket() : new SecretKeyPacket());
                                keyRing.primaryKey.SetBody(packet.GetBody(), packet.GetBodyLength());
                                state = 1;
                                break;
                            }
                            if (packet.GetTag() == 2) {
                                state = 6;
                                index--;
                                break;
                            }
                            // With ignoreErrors the message is only recorded here; the recovery
                            // block below then skips to the next key packet.
                            message.SetText("Invalid key data. Unexpected packet type.");
                            if (!ignoreErrors) {
                                throw new CodedException(117, message.GetText());
                            }
                            break;
                        // Signatures right after the primary become revocation entries. In state 6
                        // the first one moves straight to the subkey state, so a revocation-only
                        // ring takes no user ids. Any other packet moves on to user ids.
                        case 1:
                        case 6:
                            if (packet.GetTag() == 2) {
                                KeyRevocationInfo revocation = null;
                                revocation = new KeyRevocationInfo();
                                revocation.Initialize(keyRing.primaryKey, ((SignaturePacket) (packet)));
                                keyRing.revocations.Add(revocation);
                                if (state == 6) {
                                    state = 5;
                                }
                                break;
                            }
                            state = 2;
                            index--;
                            break;
                        // State 2 requires a user id; state 3 accepts further user ids and their
                        // signatures, and anything else there moves on to attributes.
                        case 2:
                        case 3:
                            if (packet.GetTag() == 13) {
                                UserIdentity identity = null;
                                identity = new UserIdentity();
                                identity.SetUserId(((UserIdPacket) (packet)));
                                keyRing.userIds.Add(identity);
                                state = 3;
                                break;
                            }
                            if (((state != 2) && (packet.GetTag() == 2))) {
                                keyRing.AttachUserIdSignature(((SignaturePacket) (packet)));
                                break;
                            }
                            if (state == 2) {
                                message.SetText("Invalid key data. Expected User Id packet.");
                                if (!ignoreErrors) {
                                    throw new CodedException(117, message.GetText());
                                }
                                break;
                            }
                            state = 4;
                            index--;
                            break;
                        // A signature in this state always follows an attribute, because state 4
                        // is entered only on a packet that is neither tag 13 nor tag 2. Tag 13
                        // goes back to user ids, and anything else moves on to subkeys.
                        case 4:
                            if (packet.GetTag() == 17) {
                                UserAttributeEntry attribute = null;
                                attribute = new UserAttributeEntry();
                                attribute.SetAttributePacket(((UserAttributePacket) (packet)));
                                keyRing.userAttributes.Add(attribute);
                                break;
                            }
                            if (packet.GetTag() == 2) {
                                ((UserAttributeEntry) (keyRing.userAttributes.Get((keyRing.userAttributes.Size() - 1)))).AddSignature(((SignaturePacket) (packet)));
                                break;
                            }
                            if (packet.GetTag() == 13) {
                                state = 3;
                                index--;
                                break;
                            }
                            state = 5;
                            index--;
                            break;
                        // Takes subkey packets (tag 14 or 7) and their signatures; any other
                        // packet ends the ring and is re-read in state 0 as the start of the next
                        // one.
                        case 5:
                            if (((packet.GetTag() == 14) || (packet.GetTag() == 7))) {
                                PgpSubkey subkey = null;
                                subkey = new PgpSubkey();
                                subkey.SetKeyPacket(((PublicKeyPacket) (packet)));
                                keyRing.subkeys.Add(subkey);
                                break;
                            }
                            if (packet.GetTag() == 2) {
                                keyRing.AttachSubkeySignature(((SignaturePacket) (packet)));
                                break;
                            }
                            state = 0;
                            index--;
                            break;
                    }
                }
                catch (CodedException error) {
                    // A CodedException from a step either propagates or, with ignoreErrors, is
                    // added to the message; other exception types always propagate.
                    if (!ignoreErrors) {
                        throw error;
                    }
                    message.AppendString(error.GetText());
                }
                // Scans forward to the next tag 6 or 5 packet, stepping back one so the loop's
                // increment lands on it. If one exists, the broken ring is reported and dropped.
                // If the scan reaches the end, nothing is reported here; state 0 then makes the
                // final check report it.
                if ((ignoreErrors && (message.CountBytes() > 0))) {
                    index++;
                    while (index < packets.Size()) {
                        packet = ((PgpPacket) (packets.Get(index)));
                        if (((packet.GetTag() == 6) || (packet.GetTag() == 5))) {
                            index--;
                            break;
                        }
                        index++;
                    }
                    if (index != packets.Size()) {
                        ReportLoadError(keyRing, message.GetText(), errors);
                        if (keyRing != null) {
                            keyRing = null;
                        }
                    }
                    state = 0;
                    message.Reset();
                }
            }
            // A last ring that never reached state 2, or no ring at all, counts as invalid data:
            // reported when ignoring errors, thrown as 117 otherwise. This also covers a stream
            // whose packets were all skipped.
            if (((keyRing == null) || (state < 2))) {
                if (ignoreErrors) {
                    ReportLoadError(keyRing, "Invalid key data.", errors);
                    return;
                }
                throw new CodedException(117, "Invalid key data.");
            }
            keyRings.Add(keyRing);
        }

        /// <summary>
        /// Validates the ring and encodes it in the packet order ParseKeyRings reads.
        /// </summary>
        public static void EncodeKeyRing(PgpKeyRing keyRing, ByteBuffer2 output) {
            ObjectList packets = new ObjectList();
            PgpKeyRing.CollectPackets(keyRing, true, packets);
            PacketCodec.EncodePackets(packets, output);
        }

        /// <summary>
        /// Collects every ring's packets before encoding once, so a ring that fails validation
        /// throws before anything is written to output. A null or empty list writes nothing.
        /// </summary>
        public static void EncodeKeyRings(ObjectList keyRings, ByteBuffer2 output) {
            if (((keyRings == null) || (keyRings.Size() <= 0))) {
                return;
            }
            ObjectList packets = new ObjectList();
            for (int i = 0; i < keyRings.Size(); i++) {
                PgpKeyRing.CollectPackets(((PgpKeyRing) (keyRings.Get(i))), true, packets);
            }
            PacketCodec.EncodePackets(packets, output);
        }

        /// <summary>
        /// Emits, in the order ParseKeyRings reads them: the primary, the revocation signatures,
        /// each user id with its packets, each attribute with its signatures, then each subkey with
        /// its signatures. With validate, a missing primary or an empty identity list throws 118.
        /// The identity check runs after the primary and revocations are already in packets.
        /// </summary>
        public static void CollectPackets(PgpKeyRing keyRing, bool validate, ObjectList packets) {
            if (validate && (keyRing.primaryKey == null)) {
                throw new CodedException(118, "Invalid key structure. Key must has primary key packet.");
            }
            packets.Add(keyRing.primaryKey);
            for (int i = 0; i < keyRing.revocations.Size(); i++) {
                KeyRevocationInfo revocation = ((KeyRevocationInfo) (keyRing.revocations.Get(i)));
                packets.Add(revocation.GetRevocationSignature());
            }
            if (validate && (keyRing.userIds.Size() <= 0)) {
                throw new CodedException(118, "Invalid key structure. Key must has one user id packet at least.");
            }
            for (int i = 0; i < keyRing.userIds.Size(); i++) {
                UserIdentity identity = ((UserIdentity) (keyRing.userIds.Get(i)));
                packets.Add(identity.GetUserId());
                identity.CollectPackets(packets);
            }
            for (int i = 0; i < keyRing.userAttributes.Size(); i++) {
                UserAttributeEntry attribute = ((UserAttributeEntry) (keyRing.userAttributes.Get(i)));
                packets.Add(attribute.GetAttributePacket());
                attribute.CollectSignatures(packets);
            }
            for (int i = 0; i < keyRing.subkeys.Size(); i++) {
                PgpSubkey subkey = ((PgpSubkey) (keyRing.subkeys.Get(i)));
                packets.Add(subkey.GetKeyPacket());
                subkey.CollectSignatures(packets);
            }
        }

        /// <summary>
        /// Creates a secret primary key with either one signed identity, or an identity plus one
        /// encryption subkey. The subkey path needs keyFlags bit 4 or 8, and an algorithm of 17, or
        /// 1 with separateEncryptionKey. There the identity gets keyFlags &amp; -13, which clears
        /// bits 4 and 8, and the binding gets keyFlags &amp; 12; flags 14 give 2 and 12. AddUserId
        /// needs bit 2, so flags 12 alone on that path throw 508.
        /// </summary>
        public static PgpKeyRing CreateKey(string userId, string passphrase, int keyFlags, byte hashAlgorithm, byte symmetricAlgorithm, byte publicKeyAlgorithm, int keySize, int subkeySize, int expiration, bool legacyFormat, bool separateEncryptionKey) {
            byte subkeyAlgorithm;
            PgpKeyRing keyRing = new PgpKeyRing();
            keyRing.primaryKey = new SecretKeyPacket();
            keyRing.primaryKey.SetPublicKeyParameters(PgpHelper.CreatePublicKeyAlgorithm(((int) (publicKeyAlgorithm)), keySize));
            ((SecretKeyPacket) (keyRing.primaryKey)).SetSymmetricAlgorithm(symmetricAlgorithm);
            ((SecretKeyPacket) (keyRing.primaryKey)).SetVersion((legacyFormat ? 3 : 4));
            // legacyFormat selects version 3, which also stores the expiration, converted from
            // seconds to days, on the key packet.
            if (legacyFormat) {
                ((SecretKeyPacket) (keyRing.primaryKey)).SetExpirationDays(PgpHelper.SecondsToDays(expiration));
            }
            ((SecretKeyPacket) (keyRing.primaryKey)).EncryptSecretData(passphrase);
            if (((publicKeyAlgorithm == 17) || ((publicKeyAlgorithm == 1) & separateEncryptionKey)) && (((keyFlags & 4) != 0) || ((keyFlags & 8) != 0))) {
                keyRing.AddUserId(userId, ((SecretKeyPacket) (keyRing.primaryKey)), passphrase, (keyFlags & -13), hashAlgorithm, expiration);
                SecretSubkeyPacket subkeyPacket = new SecretSubkeyPacket();
                PgpSubkey subkey = new PgpSubkey();
                // A 17 primary gets a 16 subkey; a primary with algorithm 1 gets a subkey with
                // algorithm 1.
                subkeyAlgorithm = ((publicKeyAlgorithm == 17) ? ((byte) (16)) : publicKeyAlgorithm);
                subkeyPacket.SetPublicKeyParameters(PgpHelper.CreatePublicKeyAlgorithm(((int) (subkeyAlgorithm)), subkeySize));
                ((PublicKeyPacket) (subkeyPacket)).IsPartialLengthByte(subkeyAlgorithm);
                subkeyPacket.EncryptSecretData(passphrase);
                subkey.SetKeyPacket(subkeyPacket);
                keyRing.AddSubkey(subkey, ((SecretKeyPacket) (keyRing.primaryKey)), passphrase, (keyFlags & 12), hashAlgorithm, expiration);
            }
            else {
                keyRing.AddUserId(userId, ((SecretKeyPacket) (keyRing.primaryKey)), passphrase, keyFlags, hashAlgorithm, expiration);
            }
            return keyRing;
        }

        /// <summary>
        /// Writes "Failed to load key." followed by the reason. When the ring has a primary and
        /// WriteFingerprint succeeds, the key id is appended. Exceptions from that lookup are
        /// swallowed so the report is still written. A revocation-only ring has no primary, so no
        /// id is added.
        /// </summary>
        private static void ReportLoadError(PgpKeyRing keyRing, string reason, StringList errors) {
            ByteBuffer2 keyId = new ByteBuffer2();
            ByteBuffer2 message = new ByteBuffer2();
            if (((keyRing != null) && !keyRing.IsPrimaryMissing())) {
                try {
                    keyRing.WriteFingerprint(keyId);
                }
                catch (Exception) {
                }
            }
            message.SetText("Failed to load key. ");
            message.AppendString(reason);
            if (keyId.CountBytes() > 0) {
                message.AppendString(" Key Id: ");
                message.AppendText(keyId.GetText(), keyId.CountBytes());
            }
            errors.Append(message.GetText(), message.CountBytes());
        }
    }
}

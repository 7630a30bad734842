/*
 * Builds and uses per-connection key material for a TLS-style handshake. CreateHandshakeState
 * seeds a TlsSessionState with a fresh random and any resumable session data.
 * ProcessHandshakeState splits a derived key block into read and write keys, and ProcessMessage
 * produces verify bytes for a label using one of three schemes chosen by protocol version. Both
 * read WriteKeyMaterial of the state they receive as the master secret, and intermediate values go
 * to WriteHexDump along the way. IsSupportedVersion gates protocol versions by flag checks.
 */
namespace DataAccess
{
    internal sealed partial class HandshakeSession : IStreamCodec
    {
        /// <summary>
        /// Returns verify bytes for label over the buffered handshake bytes. The SSL3 check runs
        /// first, so an SSL3 state takes the two-hash path of DeriveKeys with label as the sender
        /// bytes. A TLS 1.3 state hashes the transcript with one direction's cipher, and every
        /// other version falls through to DecryptKeyBlock.
        /// </summary>
        private byte[] ProcessMessage(TlsSessionState state, byte[] label, bool isWrite)
        {
            byte[] masterSecret = state.WriteKeyMaterial;
            byte[] handshakeData = GetBufferedBytes() as byte[];
            this.WriteHexDump(ResponseParser.DecodeStringFromTable(7, 851931161, '¸'), masterSecret);
            this.WriteHexDump(DaemonDataSourceFactory.ResolveName('Ö', 4, 1485176016, typeof(EvdeFen.Sql.INextPageWatcher)), handshakeData);
            if (state.IsSsl3())
            {
                return DeriveKeys(label, masterSecret, handshakeData);
            }

            if (state.IsTls13())
            {
                // isWrite picks which direction's cipher is used; its IV is only dumped, and the
                // result is cipher.ComputeHash over the transcript hash.
                byte[] transcriptHash = state.ComputeFinishedHash(handshakeData) as byte[];
                this.WriteHexDump(ResponseParser.DecodeStringAlternate(6, 333551276, 'A'), transcriptHash);
                CryptoContext2 cipher = state.SelectCipherKey(isWrite) as CryptoContext2;
                this.WriteHexDump(MelmeTro.Formatters.toitalic.Ⴃ(991522309, '\u0096', 2), cipher.GetInitVector());
                return cipher.ComputeHash(transcriptHash) as byte[];
            }

            // The output length comes from keyContext.GetPosition(). The write cipher's context is
            // preferred, and the read cipher's is used when the write side's Inner is not a
            // CryptoContext2.
            byte[] seed = state.ComputeFinishedHash(handshakeData) as byte[];
            CryptoContext2 keyContext = state.WriteCipher.Inner as CryptoContext2;
            if (keyContext == null)
            {
                keyContext = state.ReadCipher.Inner as CryptoContext2;
            }

            return state.DecryptKeyBlock(masterSecret, label, seed, keyContext.GetPosition()) as byte[];
        }

        /// <summary>
        /// Nests two hashes per algorithm. The inner one covers handshakeData, the optional sender
        /// and masterSecret followed by the first pad; the outer one covers masterSecret, the
        /// second pad and the inner digest. The two hashers' results are joined first then second,
        /// so the length is the sum of both digest sizes.
        /// </summary>
        private byte[] DeriveKeys(byte[] sender, byte[] masterSecret, byte[] handshakeData)
        {
            System.Security.Cryptography.HashAlgorithm firstHash = ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079458853, 3, 8, 15L), 487, 'ƻ') as System.Security.Cryptography.HashAlgorithm;
            System.Security.Cryptography.HashAlgorithm secondHash = ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079448480, 11, 3, 15L), 195, '\u009F') as System.Security.Cryptography.HashAlgorithm;
            ByteBuffer3 buffer = new ByteBuffer3();
            buffer.WriteBytes(handshakeData);
            // A null sender is skipped, so the inner input is then just handshakeData followed by
            // masterSecret.
            if (sender != null)
            {
                buffer.WriteBytes(sender);
            }

            buffer.WriteBytes(masterSecret);
            // Each hasher pairs its own pads: EntropyA and EntropyC for the first, EntropyB and
            // EntropyD for the second.
            byte[] first = ComputeHmacFinal(firstHash, masterSecret, CryptoContext2.EntropyC, ComputeHmac(firstHash, buffer.ToArray(), CryptoContext2.EntropyA));
            byte[] second = ComputeHmacFinal(secondHash, masterSecret, CryptoContext2.EntropyD, ComputeHmac(secondHash, buffer.ToArray(), CryptoContext2.EntropyB));
            return CipherTables.ConcatBytes(first, second) as byte[];
        }

        /// <summary>
        /// Stores 48 bytes derived from handshakeData in LastSegment.WriteKeyMaterial. It uses the
        /// labelled seed of ComputeSessionHash when IsTls10OrLater holds and the unlabelled seed of
        /// ComputeFinishedHash otherwise.
        /// </summary>
        private void WriteCertificateVerify(byte[] handshakeData)
        {
            this.WriteHexDump(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '1', 278936740), handshakeData);
            context.LastSegment.WriteKeyMaterial = context.LastSegment.IsTls10OrLater() ? this.ComputeSessionHash(handshakeData) : this.ComputeFinishedHash(handshakeData);
            this.WriteHexDump(MelmeTro.Formatters.toitalic.Ⴃ(991522351, 'Ã', 3), context.LastSegment.WriteKeyMaterial);
            this.FireStatus(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u008E', 278936755));
        }

        /// <summary>
        /// Seed is KeyMaterialB, then MacSecret, then PreMasterSecret; the extra label makes the
        /// seed differ from ComputeFinishedHash for the same segment.
        /// </summary>
        private byte[] ComputeSessionHash(byte[] data)
        {
            byte[] label = CipherTables.KeyMaterialB as byte[];
            byte[] macSecret = context.LastSegment.MacSecret;
            this.WriteHexDump(ResponseParser.DecodeStringFromTable(3, 851931180, '\u001B'), macSecret);
            byte[] preMasterSecret = context.LastSegment.PreMasterSecret;
            this.WriteHexDump(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675224308), preMasterSecret);
            byte[] seed = CipherTables.ConcatThreeBytes(label, macSecret, preMasterSecret) as byte[];
            return context.LastSegment.DecryptWithMode(data, seed, 48) as byte[];
        }

        /// <summary>
        /// Seed is MacSecret followed by PreMasterSecret with no label; DecryptWithMode is asked
        /// for 48 bytes.
        /// </summary>
        private byte[] ComputeFinishedHash(byte[] data)
        {
            byte[] macSecret = context.LastSegment.MacSecret;
            this.WriteHexDump(ResponseParser.DecodeStringFromTable(2, 851931181, '\u0002'), macSecret);
            byte[] preMasterSecret = context.LastSegment.PreMasterSecret;
            this.WriteHexDump(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 4, 675224307), preMasterSecret);
            byte[] seed = CipherTables.ConcatBytes(macSecret, preMasterSecret) as byte[];
            return context.LastSegment.DecryptWithMode(data, seed, 48) as byte[];
        }

        /// <summary>
        /// Resets hash, passes data and then pad to it, and returns the digest, which
        /// ComputeHmacFinal takes as its innerHash.
        /// </summary>
        private byte[] ComputeHmac(System.Security.Cryptography.HashAlgorithm hash, byte[] data, byte[] pad)
        {
            MelmeTro.Formatters.toupper.InitializeHash(hash, 989, 'ϙ');
            PushPatternMocker.TransformHashBlock(hash, data, 0, data.Length, data, 0, 'Ĳ', 268);
            execmodel.VariableRange.ComputeHashBytes(hash, pad, 0, pad.Length, 704, 735);
            return CryptoHelpers.ComputeHashBytes(hash) as byte[];
        }

        private byte[] ComputeHmacFinal(System.Security.Cryptography.HashAlgorithm hash, byte[] secret, byte[] pad, byte[] innerHash)
        {
            MelmeTro.Formatters.toupper.InitializeHash(hash, 351, 'ś');
            PushPatternMocker.TransformHashBlock(hash, secret, 0, secret.Length, secret, 0, 'ȥ', 539);
            PushPatternMocker.TransformHashBlock(hash, pad, 0, pad.Length, pad, 0, 'Ϸ', 969);
            // TransformFinalBlock closes the hash with innerHash as the last input, so the digest
            // covers secret, pad and innerHash in that order.
            hash.TransformFinalBlock(innerHash, 0, innerHash.Length);
            return CryptoHelpers.ComputeHashBytes(hash) as byte[];
        }

        /// <summary>
        /// Builds a fresh state with fixed cipher preferences and ProtocolVersion 769 (0x0301).
        /// Session data is resumed from FirstSegment or, failing that, from checksum. A new random
        /// is stored in MacSecret when context.IsActive and in PreMasterSecret otherwise.
        /// </summary>
        private TlsSessionState CreateHandshakeState()
        {
            TlsSessionState state = new TlsSessionState();
            state.ReadCipher.SetPreferFull(context.IsHidden);
            state.WriteCipher.SetPreferFull(context.IsHidden);
            state.IsInitialized = context.IsActive;
            state.ProtocolVersion = 769;
            state.PeerPublicKey = certificate;
            // FirstSegment takes precedence. The checksum path applies only when there is no
            // FirstSegment and all four of its conditions hold; otherwise SessionId and
            // WriteKeyMaterial stay as the new state left them.
            if (context.FirstSegment != null)
            {
                state.SessionId = context.FirstSegment.SessionId;
                state.LocalPublicKey = context.FirstSegment.LocalPublicKey;
                state.WriteKeyMaterial = context.FirstSegment.WriteKeyMaterial;
            }
            else if (checksum != null && checksum.IsExpired() && isReady && checksum.MatchesLabel(context.Label))
            {
                state.SessionId = checksum.GetKey();
                state.WriteKeyMaterial = checksum.GetNonce();
            }

            ByteBuffer3 random = new ByteBuffer3();
            // Milliseconds are divided down to whole seconds, e.g. 5000999 ms gives 5000, which is
            // written ahead of 28 bytes from the system random number generator.
            random.WriteLong32(TimeHelper.GetUnixTimeMilliseconds() / 1000L);
            byte[] randomBytes = new byte[28];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }

            random.WriteBytes(randomBytes);
            if (context.IsActive)
            {
                state.MacSecret = random.ToArray();
            }
            else
            {
                state.PreMasterSecret = random.ToArray();
            }

            return state;
        }

        /// <summary>
        /// Expands the master secret into keys for both directions. The seed puts PreMasterSecret
        /// before MacSecret, the reverse of ComputeFinishedHash's order, and the label is empty for
        /// SSL3.
        /// </summary>
        private void ProcessHandshakeState(TlsSessionState state)
        {
            byte[] masterSecret = state.WriteKeyMaterial;
            CryptoContext2 cipher = (CryptoContext2)state.ReadCipher.Inner;
            byte[] label = state.IsSsl3() ? DataChannelBase.EmptyBytes : CipherTables.KeyMaterialE;
            byte[] seed = CipherTables.ConcatBytes(state.PreMasterSecret, state.MacSecret) as byte[];
            ByteBuffer3 reader;
            // When the encryptor is ready, only keys and 4-byte salts are taken, with no MAC
            // secrets. With a block size of 16 the request is 2 * (16 + 4) = 40 bytes, read as 16,
            // 16, 4 and 4. The ciphers get empty IVs, and the salts go to SetCipherIvs.
            if (cipher.IsEncryptorReady())
            {
                byte[] aeadBlock = state.DecryptKeyBlock(masterSecret, label, seed, 2 * (cipher.GetBlockSize() + 4)) as byte[];
                this.WriteHexDump(DaemonDataSourceFactory.ResolveName('\u001F', 5, 1485176007, typeof(SelectStatementRewriter)), aeadBlock);
                reader = new ByteBuffer3(aeadBlock);
                byte[] readKey = reader.ReadByteArray(cipher.GetBlockSize()) as byte[];
                byte[] writeKey = reader.ReadByteArray(cipher.GetBlockSize()) as byte[];
                byte[] readSalt = reader.ReadByteArray(4) as byte[];
                byte[] writeSalt = reader.ReadByteArray(4) as byte[];
                state.ReinitializeCiphers(readKey, DataChannelBase.EmptyBytes);
                state.InitializeCiphers(writeKey, DataChannelBase.EmptyBytes);
                state.SetCipherIvs(readSalt, writeSalt);
                return;
            }

            // Otherwise a 256-byte block is read in order: two MAC secrets of GetHashSize, two
            // keys of GetBlockSize and, unless replaced below, two IVs of GetKeySize. Sizes 20, 16
            // and 16 consume 104 bytes.
            byte[] keyBlock = state.DecryptKeyBlock(masterSecret, label, seed, 256) as byte[];
            this.WriteHexDump(DaemonDataSourceFactory.ResolveName('\u0013', 4, 1485176006, typeof(PreLoginHandler)), keyBlock);
            reader = new ByteBuffer3(keyBlock);
            byte[] readMacSecret = reader.ReadByteArray(cipher.GetHashSize()) as byte[];
            this.WriteHexDump(StringResolver.DecodeString(6L, null, 994092061, 6), readMacSecret);
            byte[] writeMacSecret = reader.ReadByteArray(cipher.GetHashSize()) as byte[];
            this.WriteHexDump(DaemonDataSourceFactory.ResolveName('U', 4, 1485176626, typeof(MelmeTro.core.MIRORELXmlWriter)), writeMacSecret);
            byte[] readCipherKey = reader.ReadByteArray(cipher.GetBlockSize()) as byte[];
            byte[] writeCipherKey = reader.ReadByteArray(cipher.GetBlockSize()) as byte[];
            // When IsFinalized holds, each key is re-derived from itself with its own label and a
            // seed of MacSecret then PreMasterSecret, sized by GetPaddingMode. The IVs then come
            // from a separate 2 * GetKeySize block under KeyMaterialH instead of the rest of the
            // 256 bytes.
            if (cipher.IsFinalized())
            {
                seed = CipherTables.ConcatBytes(state.MacSecret, state.PreMasterSecret) as byte[];
                readCipherKey = state.DecryptKeyBlock(readCipherKey, CipherTables.KeyMaterialF, seed, cipher.GetPaddingMode()) as byte[];
                writeCipherKey = state.DecryptKeyBlock(writeCipherKey, CipherTables.KeyMaterialG, seed, cipher.GetPaddingMode()) as byte[];
                reader = new ByteBuffer3(state.DecryptKeyBlock(DataChannelBase.EmptyBytes, CipherTables.KeyMaterialH, seed, 2 * cipher.GetKeySize()));
            }

            byte[] readIv = reader.ReadByteArray(cipher.GetKeySize()) as byte[];
            byte[] writeIv = reader.ReadByteArray(cipher.GetKeySize()) as byte[];
            this.WriteHexDump(MelmeTro.Formatters.toitalic.Ⴃ(991522408, '\u0003', 5), readCipherKey);
            this.WriteHexDump(ResponseParser.DecodeStringFromTable(4, 851931195, '£'), writeCipherKey);
            this.WriteHexDump(DaemonDataSourceFactory.ResolveName('m', 3, 1485176612, typeof(DateDifferenceFunction)), readIv);
            this.WriteHexDump(StringResolver.DecodeString(8L, null, 994092036, 0), writeIv);
            // MAC secrets are installed before the read and write ciphers are keyed.
            state.SwapCipherKeys(readMacSecret, writeMacSecret);
            state.ReinitializeCiphers(readCipherKey, readIv);
            state.InitializeCiphers(writeCipherKey, writeIv);
        }

        /// <summary>
        /// Each of 768 to 771 (0x0300 to 0x0303) is accepted at once when its own flag check
        /// passes. Otherwise the result falls to HasTimeoutFlags, and if that holds, 771 or any
        /// version IsTls13Version accepts is allowed. So 771 with HasRetryFlags false is still
        /// accepted when HasTimeoutFlags holds.
        /// </summary>
        private bool IsSupportedVersion(short version)
        {
            if (version == 768 && HasSessionFlags())
            {
                return true;
            }

            if (version == 769 && HasCipherFlags())
            {
                return true;
            }

            if (version == 770 && HasVerifyFlags())
            {
                return true;
            }

            if (version == 771 && HasRetryFlags())
            {
                return true;
            }

            if (!this.HasTimeoutFlags())
            {
                return false;
            }

            return TlsSessionState.IsTls13Version(version) || version == 771;
        }
    }
}

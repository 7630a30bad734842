/*
 * Splits a derived key block into per-direction MAC secrets, keys, IVs or salts and installs them
 * in a CryptoKeyStore, and also decides whether a version number is accepted from per-version
 * flags. ProcessKeyExchange derives bytes through DecryptRsaPayload, slices them with BinaryBuffer
 * in a fixed order, and hands the slices to the store's Process*Blocks methods.
 */
using MelmeTro.Formatters;

namespace DataAccess
{
    internal sealed partial class ChannelSession4
    {
        private void ProcessKeyExchange(CryptoKeyStore keyStore)
        {
            byte[] sessionKey = keyStore.SessionKey;
            object cipher = keyStore.WriteCipher.Ⴐ;
            // The label is empty when IsVersion768 holds and QuaternaryTable otherwise, and the
            // seed is MacKey followed by Nonce.
            byte[] label = keyStore.IsVersion768() ? DeferredResult.EmptyBytes : ResourceTables.QuaternaryTable;
            byte[] random = ResourceTables.ConcatBytes(keyStore.MacKey, keyStore.Nonce);
            byte[] keyBlock;
            BinaryBuffer buffer;
            if (((CacheEntry)cipher).IsBlockMode())
            {
                // The length covers two keys plus two 4-byte salts. For example, 16-byte keys give
                // 40 bytes, read as 16, 16, 4 and 4. The keys go in with empty IVs, and the salts
                // go to ProcessMacBlocks.
                keyBlock = keyStore.DecryptRsaPayload(sessionKey, label, random, 2 * (((CacheEntry)cipher).GetKeyBytes() + 4));
                this.LogHexDump(DaemonDataSourceFactory.ResolveName('è', 5, 1485176007, typeof(TDS.Core.TDS_COLMETADATA)), keyBlock);
                buffer = new BinaryBuffer(keyBlock);
                byte[] writeKey = buffer.ReadBytes(((CacheEntry)cipher).GetKeyBytes());
                byte[] readKey = buffer.ReadBytes(((CacheEntry)cipher).GetKeyBytes());
                byte[] writeSalt = buffer.ReadBytes(4);
                byte[] readSalt = buffer.ReadBytes(4);
                keyStore.ProcessWriteBlocks(writeKey, DeferredResult.EmptyBytes);
                keyStore.ProcessReadBlocks(readKey, DeferredResult.EmptyBytes);
                keyStore.ProcessMacBlocks(writeSalt, readSalt);
                return;
            }
            // A fixed 256 bytes are derived and sliced in order: write MAC, read MAC, write key,
            // read key, then two IVs. For example, 20+20+16+16+16+16 = 104 bytes, and the rest
            // stays unread.
            keyBlock = keyStore.DecryptRsaPayload(sessionKey, label, random, 256);
            this.LogHexDump(DaemonDataSourceFactory.ResolveName('Í', 0, 1485176002, typeof(SocketChannel2)), keyBlock);
            buffer = new BinaryBuffer(keyBlock);
            byte[] writeMac = buffer.ReadBytes(((CacheEntry)cipher).GetHashLength());
            this.LogHexDump(StringResolver.DecodeString(2L, null, 994092060, 7), writeMac);
            byte[] readMac = buffer.ReadBytes(((CacheEntry)cipher).GetHashLength());
            this.LogHexDump(DaemonDataSourceFactory.ResolveName('²', 4, 1485176626, typeof(LookupTables.FixedBlock6228)), readMac);
            byte[] writeKeyBytes = buffer.ReadBytes(((CacheEntry)cipher).GetKeyBytes());
            byte[] readKeyBytes = buffer.ReadBytes(((CacheEntry)cipher).GetKeyBytes());
            if (((CacheEntry)cipher).IsTextType())
            {
                // For text-type ciphers the seed order is reversed and each key slice is
                // re-derived to GetIvSize bytes. The IVs then come from a fresh derivation with an
                // empty secret rather than from the rest of the key block.
                random = ResourceTables.ConcatBytes(keyStore.Nonce, keyStore.MacKey);
                writeKeyBytes = keyStore.DecryptRsaPayload(writeKeyBytes, ResourceTables.QuinaryTable, random, ((CacheEntry)cipher).GetIvSize());
                readKeyBytes = keyStore.DecryptRsaPayload(readKeyBytes, ResourceTables.SenaryTable, random, ((CacheEntry)cipher).GetIvSize());
                buffer = new BinaryBuffer(keyStore.DecryptRsaPayload(DeferredResult.EmptyBytes, ResourceTables.SeptenaryTable, random, 2 * ((CacheEntry)cipher).GetBlockSizeBytes()));
            }
            byte[] writeIv = buffer.ReadBytes(((CacheEntry)cipher).GetBlockSizeBytes());
            byte[] readIv = buffer.ReadBytes(((CacheEntry)cipher).GetBlockSizeBytes());
            this.LogHexDump(toitalic.Ⴃ(991522409, '»', 4), writeKeyBytes);
            this.LogHexDump(ResponseParser.DecodeStringFromTable(2, 851931197, '÷'), readKeyBytes);
            this.LogHexDump(DaemonDataSourceFactory.ResolveName('Å', 5, 1485176610, typeof(EvdeFen.Sql.AddColumnAction)), writeIv);
            this.LogHexDump(StringResolver.DecodeString(13L, null, 994092038, 2), readIv);
            // The MAC secrets are installed before the write and read keys.
            keyStore.ProcessCombinedBlocks(writeMac, readMac);
            keyStore.ProcessWriteBlocks(writeKeyBytes, writeIv);
            keyStore.ProcessReadBlocks(readKeyBytes, readIv);
        }

        private bool IsSupportedMessageType(short version)
        {
            // A version from 768 to 771 whose own flag is clear still falls through to the final
            // check. Any other version is accepted only when HasFlagE holds and
            // CryptoKeyStore.IsSupportedVersion agrees.
            if (version == 768 && HasFlagA())
            {
                return true;
            }
            if (version == 769 && HasFlagB())
            {
                return true;
            }
            if (version == 770 && HasFlagC())
            {
                return true;
            }
            if (version == 771 && HasFlagD())
            {
                return true;
            }
            return HasFlagE() && CryptoKeyStore.IsSupportedVersion(version);
        }
    }
}

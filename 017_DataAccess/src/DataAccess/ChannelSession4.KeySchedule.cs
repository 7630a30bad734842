/*
 * Derives traffic keys from the handshake state and installs them on context.Transform, using one
 * method that runs a switch-based state machine. Each state does one step, such as a derivation
 * through CacheEntry, a LogHexDump of the value, or a call that pushes keys into the transform,
 * and then picks the next state. The steps share their results through method locals, so a state
 * that reads a value depends on an earlier state having set it. Two key blocks yield a key, an IV
 * and a MAC block each, and these reach the transform before both ciphers are activated. The
 * method ends in state 40, after session is either set to context.Transform or copies its state.
 */
namespace DataAccess
{
    using System.Security.Cryptography;

    internal sealed partial class ChannelSession4 : ChannelBase2
    {
        /// <summary>
        /// Returns only from state 40 and has no other exit from the loop; an exception thrown by
        /// any step (for example a failed cast or a null suite) leaves the transform partly
        /// updated.
        /// </summary>
        private void ProcessTokenEncryption()
        {
            // These locals are typed as object and cast at each use, and their values carry across
            // loop passes. A state that casts one still null gets null, or an exception when it
            // calls a member on it.
            object handshakeDigest = null;
            object suite = null;
            byte[] secret = null;
            object seedHash = null;
            object digest = null;
            object keyMaterial = null;
            bool altVersion = false;
            object masterSecret = null;
            object sessionHash = null;
            object firstBlock = null;
            object secondBlock = null;
            object firstKey = null;
            object firstIv = null;
            object secondKey = null;
            object secondIv = null;
            object firstMac = null;
            object secondMac = null;
            object altBlock;
            bool hasWriteKey = false;

            // Snapshots of static arrays; many states compute their next state as one of these
            // elements minus a constant, read at run time.
            byte[] readerCodes = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.Codes;
            byte[] pathCodes = MelmeTro.Formatters.fullpath.Codes;
            int[] modifierNumbers = MelmeTro.core.ADOValuesModifier.Numbers;
            byte[] adapterBuffer = Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer;
            int[] loggerTable = RollingFileLogger.lookupTable;
            char[] charTable = CharTable.Chars;
            char[] shellChars = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer;
            int[] optionCodes = MelmeTro.core.ConnectionStringPrps.Codes;
            int[] comparerOffsets = KeyComparer.OffsetTable;
            int[] matcherTable = PatternMatcher.LookupTable;
            char[] delimiterTable = QueryExecutor2.delimiters;

            // Entry state 17 has no case of its own and runs the shared case 17/default branch.
            int state = 17;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        state = 20;
                        break;
                    case 1:
                        // When no session exists yet, state 25 assigns one; otherwise the next
                        // state comes from the table.
                        state = session != null ? modifierNumbers[62] - 49711 : 25;
                        break;
                    case 2:
                    case 11:
                        // Reuses label table G and digest, as state 7 does, but keys the
                        // derivation with masterSecret instead of seedHash.
                        altBlock = CacheEntry.ComputeKeyBlock(((CacheEntry)suite).GetMode(), masterSecret as byte[], ResourceTables.BlockTableG, digest as byte[], altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        // Under altVersion the session key is keyed with masterSecret directly and
                        // altBlock goes unused; otherwise altBlock is used. Both paths run over
                        // the hash-length buffer from state 13.
                        context.Transform.SessionKey = CacheEntry.ComputeHmac(((CacheEntry)suite).GetMode(), altVersion ? (byte[])masterSecret : (byte[])altBlock, secret as byte[]);
                        this.LogHexDump(MelmeTro.Formatters.toitalic.DecodeString(991521017, 'E', 8), context.Transform.SessionKey);
                        state = matcherTable[476] - 22836;
                        break;
                    case 3:
                        // The second block's key length is GetKeyBytes of the suite. The final
                        // argument, repeated in every derivation, picks BlockTableI under
                        // altVersion and BlockTableH otherwise.
                        secondKey = CacheEntry.DeriveBlock((suite as CacheEntry).GetMode(), secondBlock as byte[], ByteConverter.LoadDefaultBytes(DaemonDataSourceFactory.ResolveName('ð', 1, 1485134845, typeof(MethodResolver))), DeferredResult.EmptyBytes, (suite as CacheEntry).GetKeyBytes(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(StringResolver.DecodeString(0L, null, 994091717, 5), (byte[])secondKey);
                        state = comparerOffsets[104] - 27836;
                        break;
                    case 4:
                        // The IV length is the suite's GetBlockSizeBytes rather than its key
                        // length.
                        secondIv = CacheEntry.DeriveBlock((suite as CacheEntry).GetMode(), (byte[])secondBlock, ByteConverter.LoadDefaultBytes(ResponseParser.DecodeStringAlternate(2, 333551369, '\u0018')), DeferredResult.EmptyBytes, (suite as CacheEntry).GetBlockSizeBytes(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(ReturnValueCommand.DecodeTableEntry(1079433631, 17, 1, 2L), (byte[])secondIv);
                        state = shellChars[186] - 41373;
                        break;
                    case 5:
                        this.LogHexDump(ResponseParser.DecodeStringAlternate(1, 333551546, ','), (byte[])seedHash);
                        state = 23;
                        break;
                    case 6:
                        firstIv = CacheEntry.DeriveBlock((suite as CacheEntry).GetMode(), (byte[])firstBlock, ByteConverter.LoadDefaultBytes(ResponseParser.DecodeStringAlternate(2, 333551369, 'X')), DeferredResult.EmptyBytes, (suite as CacheEntry).GetBlockSizeBytes(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(DaemonDataSourceFactory.ResolveName('¬', 5, 1485175401, typeof(MessageBase2)), firstIv as byte[]);
                        state = 3;
                        break;
                    case 7:
                        keyMaterial = CacheEntry.ComputeKeyBlock((suite as CacheEntry).GetMode(), seedHash as byte[], ResourceTables.BlockTableG, digest as byte[], altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        state = 34;
                        break;
                    case 8:
                        // The read side gets the second block's key and IV, and state 12 gives the
                        // first block's pair to the write side. Swapping them would mismatch the
                        // directions.
                        context.Transform.ProcessReadBlocks((byte[])secondKey, (byte[])secondIv);
                        state = 30;
                        break;
                    case 9:
                        // Receives the two IVs, not the MAC blocks, which go to
                        // ProcessCombinedBlocks in state 16.
                        context.Transform.ProcessMacBlocks(firstIv as byte[], (byte[])secondIv);
                        state = 35;
                        break;
                    case 10:
                        // With no prior write key, the fresh hash-length buffer becomes the write
                        // key, so state 14 uses the same array for both inputs.
                        context.Transform.WriteKey = secret;
                        state = pathCodes[463] - pathCodes[15];
                        break;
                    case 12:
                        context.Transform.ProcessWriteBlocks(firstKey as byte[], firstIv as byte[]);
                        state = 8;
                        break;
                    case 13:
                        // Needs suite, which state 15 sets from the write cipher. The buffer
                        // length follows the suite's hash length.
                        secret = new byte[(suite as CacheEntry).GetHashLength()];
                        // The result is recorded before WriteKey can change, because state 10 may
                        // overwrite it.
                        hasWriteKey = context.Transform.WriteKey != null;
                        state = 31;
                        break;
                    case 14:
                        // The result seeds keyMaterial in state 19 or, through state 7, a further
                        // derivation.
                        seedHash = CacheEntry.ComputeHmac(((CacheEntry)suite).GetMode(), context.Transform.WriteKey, secret);
                        state = 5;
                        break;
                    case 15:
                        context.Transform.UpdateKeyKind();
                        // Only the write cipher's suite is read, and every later derivation uses
                        // it for both directions.
                        suite = context.Transform.WriteCipher.Suite;
                        state = 13;
                        break;
                    case 16:
                        context.Transform.ProcessCombinedBlocks((byte[])firstMac, secondMac as byte[]);
                        state = optionCodes[72] - 17259;
                        break;
                    case 18:
                        this.LogHexDump(DaemonDataSourceFactory.ResolveName('~', 2, 1485175302, typeof(MelmeTro.core.XmlStreamCore)), (byte[])masterSecret);
                        state = charTable[158] - 11140;
                        break;
                    case 19:
                        keyMaterial = (byte[])seedHash;
                        // altVersion is true only when Version equals 32530. It chooses the
                        // alternate label tables in every later derivation and changes the paths
                        // in states 11 and 22.
                        altVersion = context.Transform.Version == 32530;
                        state = readerCodes[140] - readerCodes[372];
                        break;
                    case 20:
                        {
                            int mode = (suite as CacheEntry).GetMode();
                            byte[] master = (byte[])masterSecret;
                            bool useHeader = altVersion;
                            // Writes back into a shared static char table that other code may
                            // read.
                            SessionConnectorBase.CharTable[178] = (char)((uint)SessionConnectorBase.CharTable[178] - (uint)SessionConnectorBase.CharTable[62] & 238u);
                            // secondBlock uses HeaderTableE under altVersion and BlockTableD
                            // otherwise, and both use sessionHash as context, so state 29 must
                            // have run first.
                            secondBlock = CacheEntry.ComputeKeyBlock(mode, master, useHeader ? ResourceTables.HeaderTableE : ResourceTables.BlockTableD, sessionHash as byte[], altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                            this.LogHexDump(MelmeTro.Formatters.toitalic.DecodeString(991520986, '°', 0), (byte[])secondBlock);
                            state = optionCodes[96] - 61567;
                            break;
                        }
                    case 21:
                        this.LogHexDump(StringResolver.DecodeString(14L, null, 994091705, 0), context.Transform.WriteKey);
                        state = 14;
                        break;
                    case 22:
                        // Under altVersion, keyMaterial keeps the seedHash value from state 19 and
                        // skips the state 7 derivation.
                        state = altVersion ? 34 : adapterBuffer[78] - 75;
                        break;
                    case 23:
                        // Hashes the empty byte array with an algorithm created from the suite's
                        // cipher name, giving a fixed per-suite digest that states 7 and 11 reuse.
                        digest = MelmeTro.Formatters.md5hash.ComputeDigest<HashAlgorithm>(CryptoHelper.CreateHashAlgorithm((suite as CacheEntry).GetCipherName()), DeferredResult.EmptyBytes, 716, 668);
                        state = 39;
                        break;
                    case 24:
                        state = shellChars[54] - 37297;
                        break;
                    case 25:
                        // The transform itself becomes the session, so later changes to
                        // context.Transform are seen through session.
                        session = context.Transform;
                        state = 40;
                        break;
                    case 26:
                        secondMac = CacheEntry.DeriveBlock(((CacheEntry)suite).GetMode(), (byte[])secondBlock, ResourceTables.HeaderTableJ, DeferredResult.EmptyBytes, ((CacheEntry)suite).GetHashLength(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(nsoftware.IPWorks.ECertMgr.DecodeString(11, 2, 675224086), (byte[])secondMac);
                        state = optionCodes[131] - 35830;
                        break;
                    case 27:
                        this.LogHexDump(StringResolver.DecodeString(1L, null, 994091702, 1), outputBuffer.ToArray());
                        state = 29;
                        break;
                    case 28:
                        // An existing session takes a copy of the transform's state instead of
                        // being replaced.
                        session.CopyStateFrom(context.Transform);
                        state = 40;
                        break;
                    case 29:
                        // sessionHash covers outputBuffer as it stands now. Bytes appended later
                        // are not included.
                        sessionHash = context.Transform.ComputeHash(outputBuffer.ToArray());
                        state = shellChars[54] - 37297;
                        break;
                    case 30:
                        firstMac = CacheEntry.DeriveBlock(((CacheEntry)suite).GetMode(), firstBlock as byte[], ResourceTables.HeaderTableJ, DeferredResult.EmptyBytes, (suite as CacheEntry).GetHashLength(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(DaemonDataSourceFactory.ResolveName('¶', 8, 1485175390, typeof(AliasResolver)), (byte[])firstMac);
                        state = delimiterTable[81] - 35360;
                        break;
                    case 31:
                        // Branches on the flag taken in state 13, not on the current WriteKey.
                        state = hasWriteKey ? 21 : 10;
                        break;
                    case 32:
                        // The first block uses HeaderTableD under altVersion and BlockTableC
                        // otherwise. It differs from secondBlock only in its label, so the two
                        // directions get distinct material.
                        firstBlock = CacheEntry.ComputeKeyBlock(((CacheEntry)suite).GetMode(), masterSecret as byte[], altVersion ? ResourceTables.HeaderTableD : ResourceTables.BlockTableC, (byte[])sessionHash, altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(StringResolver.DecodeString(7L, null, 994091688, 3), (byte[])firstBlock);
                        state = 20;
                        break;
                    case 33:
                        this.LogHexDump(DaemonDataSourceFactory.ResolveName('S', 0, 1485174845, typeof(ProtocolException)), (byte[])sessionHash);
                        state = 32;
                        break;
                    case 34:
                        this.LogHexDump(TDS.Core.TDS_Token.DecodeCachedString(typeof(ICryptoBlockTransform), 3, 1094138109), keyMaterial as byte[]);
                        state = loggerTable[352] - 45073;
                        break;
                    case 35:
                        // Both ciphers are activated only after the write, read, MAC and combined
                        // setters have run.
                        context.Transform.WriteCipher.Activate();
                        context.Transform.ReadCipher.Activate();
                        state = matcherTable[316] - 33156;
                        break;
                    case 36:
                        // keyMaterial and handshakeDigest must both be set by earlier states. The
                        // result feeds both key blocks and the session key.
                        masterSecret = CacheEntry.ComputeHmac(((CacheEntry)suite).GetMode(), (byte[])keyMaterial, (byte[])handshakeDigest);
                        state = 18;
                        break;
                    case 37:
                        // Taken after Handshake.ProcessBlock in the entry state and logged
                        // straight away.
                        handshakeDigest = context.Transform.Handshake.EncodeResult();
                        this.LogHexDump(MelmeTro.core.ConnectionOption.DecodeString(14, 1116060198, 3), handshakeDigest as byte[]);
                        state = readerCodes[73];
                        break;
                    case 38:
                        // Mirrors state 3 for the first block, using the same suite key length.
                        firstKey = CacheEntry.DeriveBlock(((CacheEntry)suite).GetMode(), (byte[])firstBlock, ByteConverter.LoadDefaultBytes(DaemonDataSourceFactory.ResolveName('_', 8, 1485134836, typeof(execmodel.BaseValue.IntArithmeticOperation))), DeferredResult.EmptyBytes, ((CacheEntry)suite).GetKeyBytes(), altVersion ? ResourceTables.BlockTableI : ResourceTables.BlockTableH);
                        this.LogHexDump(ResponseParser.DecodeStringFromTable(5, 851931509, 'Ñ'), firstKey as byte[]);
                        state = adapterBuffer[79] - 236;
                        break;
                    case 39:
                        this.LogHexDump(MelmeTro.core.ConnectionOption.DecodeString(6, 1116060239, 8), digest as byte[]);
                        state = modifierNumbers[21] - 31174;
                        break;
                    case 40:
                        // The only exit, reached from states 25 and 28 after session has been
                        // settled.
                        return;
                    case 17:
                    default:
                        // WriteKey is cleared on entry. State 13 later tests it to choose between
                        // logging it (21) and replacing it (10).
                        context.Transform.WriteKey = null;
                        context.Transform.Handshake.ProcessBlock();
                        state = 37;
                        break;
                }
            }
        }
    }
}

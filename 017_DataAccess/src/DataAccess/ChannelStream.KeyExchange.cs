/*
 * Runs a Diffie-Hellman style key exchange over this channel. ReadNegotiation parses the peer's
 * lists of algorithm names and picks one from each. PrepareExchange then loads the group for the
 * chosen algorithm and sends Exponent raised to a random secret modulo Modulus. BuildHashInput
 * hashes both identities, the stored blobs and the exchanged numbers with the chosen hash; the
 * first result is kept as the session hash. DeriveKeys turns that hash into six per-purpose keys,
 * and FinishExchange drives the event loop until the state reaches 4.
 */
using System.Security.Cryptography;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
    internal abstract partial class ChannelStream : ProtocolSession2
    {
        public abstract void Load();

        /// <summary>
        /// Picks the group and hash from KeyAlgorithmName, then starts the exchange. If no name
        /// matches, keySize stays 0 and Modulus, Exponent and ExchangeHash keep whatever values
        /// they had before the call.
        /// </summary>
        public void PrepareExchange()
        {
            int keySize = 0;
            try
            {
                if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.SecondKeyword, '\u0005', 'k'))
                {
                    // The modulus text is parsed in base 16 and the exponent text in base 10.
                    // Every branch follows this same pattern and differs only in the strings and
                    // the key size.
                    this.Modulus = new BigNumber(ECertMgr.DecodeString(15, 2, 675231736), 16);
                    this.Exponent = new BigNumber(MIMEPart.DecodeString(null, 1, '\u0096', 278967179), 10);
                    keySize = 1024;
                    this.ExchangeHash = CryptoHelpers.CreateHash(ReturnValueCommand.DecodeTableEntry(1079448483, 17, 0, 9L));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.FirstKeyword, 'i', '\u0007'))
                {
                    this.Modulus = new BigNumber(ConnectionOption.DecodeString(11, 1116057497, 1), 16);
                    this.Exponent = new BigNumber(MIMEPart.DecodeString(null, 7, '/', 278967181), 10);
                    keySize = 2048;
                    this.ExchangeHash = CryptoHelpers.CreateHash(ReturnValueCommand.DecodeTableEntry(1079448487, 20, 4, 0L));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.AliasText, 'Ϡ', 'Ύ'))
                {
                    this.Modulus = new BigNumber(ConnectionOption.DecodeString(6, 1116057503, 7), 16);
                    this.Exponent = new BigNumber(MIMEPart.DecodeString(null, 0, '´', 278967178), 10);
                    keySize = 2048;
                    this.ExchangeHash = CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(3, 333546374, '_'));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.LabelText, 'Ϧ', 'Έ'))
                {
                    this.Modulus = new BigNumber(StringResolver.DecodeString(4L, null, 994112037, 7), 16);
                    this.Exponent = new BigNumber(MIMEPart.DecodeString(null, 4, 'l', 278967182), 10);
                    keySize = 4096;
                    this.ExchangeHash = CryptoHelpers.CreateHash(toitalic.DecodeString(991511226, '\u0082', 0));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(this.KeyAlgorithmName, KeywordCatalog.TitleText, 'è', '\u0086'))
                {
                    this.Modulus = new BigNumber(ResponseParser.DecodeStringFromTable(4, 851914938, 'Ò'), 16);
                    this.Exponent = new BigNumber(MIMEPart.DecodeString(null, 1, 'D', 278967179), 10);
                    keySize = 8192;
                    this.ExchangeHash = CryptoHelpers.CreateHash(toitalic.DecodeString(991511224, 'à', 2));
                }
            }
            catch (CryptographicException ex)
            {
                // Only a CryptographicException, for example one raised while creating the hash,
                // is wrapped as error 1006. Failures of other kinds pass through unchanged.
                throw new AppException(1006, QueryPreparationStatement.ConcatenateValues<string, string>(TDS_Token.DecodeCachedString(typeof(NativeMethods.VersionQueryCallback), 7, 1094155248), AppException.GetMessage(ex), 777, 799));
            }
            // The secret has keySize / 8 random bytes, so the 1024-bit group gets a 128-byte
            // secret and the 8192-bit group gets a 1024-byte one.
            this.SendKeyExchange(new BigNumber(1, CryptoHelpers.CreateRandomBytes(keySize / 8)));
        }

        /// <summary>
        /// Keeps the secret in ParentNode so the caller can reuse it later. Sends Exponent^secret
        /// mod Modulus, which means Modulus and Exponent must already be set by PrepareExchange.
        /// </summary>
        public void SendKeyExchange(BigNumber secret)
        {
            this.ParentNode = secret;
            this.SendPacket(this.Exponent.ModPow(this.ParentNode, this.Modulus));
        }

        /// <summary>
        /// The algorithm both sides use from our list and the peer's: the client's first choice
        /// that the server also offers (the client and the server side put the lists in that
        /// order for FindFirstDifference).
        /// </summary>
        protected internal abstract string RunScript(string[] local, string[] remote);

        /// <summary>
        /// The first name of the client's list that the server's list holds, or null.
        /// </summary>
        public static object FindFirstDifference(string[] client, string[] server)
        {
            // The outer loop runs over the client's list, so the client's order decides the
            // result. For client {a, b} and server {b, a} the result is a. An empty list on either
            // side returns null.
            for (int i = 0; i < client.Length; i++)
            {
                for (int j = 0; j < server.Length; j++)
                {
                    if (StringDecoder.EqualsIgnoreCase(client[i], server[j]))
                    {
                        return client[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the fields in a fixed order: 16 skipped bytes, ten name lists and a flag. Each
        /// ReadText consumes one list, so no read can be removed or reordered without shifting
        /// every later field.
        /// </summary>
        protected internal virtual void ReadNegotiation(ByteBuffer3 buffer)
        {
            this.Log(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxRelease), 3, 1094155162));
            // The whole payload is kept before any reading starts, and it is kept unchanged.
            this.SetPayload2(buffer.ToArray());
            buffer.ReadByteArray(16);
            string[] serverKexAlgorithms = StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(4, 7, 675265677));
            string[] serverHostKeyAlgorithms = StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(8, 2, 675265672));
            // Each ResolveCommand call pairs one of our lists with the peer's list. The last
            // argument differs per field.
            this.KeyAlgorithmName = this.ResolveCommand(this.State.Headers, serverKexAlgorithms, ConnectionOption.DecodeString(11, 1116075456, 7));
            this.ServerAlgorithmList = this.ResolveCommand(this.State.Values, serverHostKeyAlgorithms, TDS_Token.DecodeCachedString(typeof(CryptoUtils), 6, 1094155190));
            this.HostKeyType = this.ResolveCommand(this.ClientKexAlgorithms, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(14, 4, 675265678)), ResponseParser.DecodeStringAlternate(7, 333565449, 'W'));
            this.MacAlgorithm = this.ResolveCommand(this.ClientKexAlgorithms, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(0, 0, 675265674)), MIMEPart.DecodeString(null, 5, 'n', 279019541));
            // When HostKeyType is a name IsKnownName accepts, the next list is still read to keep
            // the position in step. Its content is ignored, and CipherName gets a fixed value
            // instead.
            if (this.IsKnownName(this.HostKeyType))
            {
                buffer.ReadText();
                this.CipherName = ResponseParser.DecodeStringFromTable(3, 851951739, '¬');
            }
            else
            {
                this.CipherName = this.ResolveCommand(this.ParameterTypes, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(0, 5, 675265679)), ReturnValueCommand.DecodeTableEntry(1079319289, 22, 3, 7L));
            }
            // Handles the MacAlgorithm side the same way as the HostKeyType side above, this time
            // deciding CompressionAlgorithm.
            if (this.IsKnownName(this.MacAlgorithm))
            {
                buffer.ReadText();
                this.CompressionAlgorithm = ResponseParser.DecodeStringFromTable(4, 851951740, '\u0018');
            }
            else
            {
                this.CompressionAlgorithm = this.ResolveCommand(this.ParameterTypes, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(15, 6, 675265676)), DaemonDataSourceFactory.ResolveName('\u0095', 4, 1485157557, typeof(execmodel.VariablePropagation)));
            }
            this.KeyExchangeMethod = this.ResolveCommand(this.Names, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(14, 6, 675265676)), toitalic.DecodeString(991507465, '~', 5));
            this.HostKeyFingerprint = this.ResolveCommand(this.Names, StringDecoder.SplitStringSimple(buffer.ReadText(), ECertMgr.DecodeString(11, 4, 675265678)), ConnectionOption.DecodeString(13, 1116075509, 3));
            // These two lists are read only to advance past them.
            buffer.ReadText();
            buffer.ReadText();
            this.IsReceiveComplete = false;
            // If the flag is set, IsReceiveComplete becomes true only when the negotiated key
            // algorithm or server algorithm differs from the first entry of the matching server
            // list. A flag that is unset or matches leaves it false.
            if (buffer.ReadBool())
            {
                bool guessMatched = StringDecoder.EqualsIgnoreCase(this.KeyAlgorithmName, serverKexAlgorithms[0]) && StringDecoder.EqualsIgnoreCase(this.ServerAlgorithmList, serverHostKeyAlgorithms[0]);
                if (!guessMatched)
                {
                    this.IsReceiveComplete = true;
                }
            }
            this.Log(MIMEPart.DecodeString(null, 4, '\u001C', 279019616));
        }

        public void SetSending(bool value)
        {
            this.IsSending = value;
        }

        public bool GetSending()
        {
            bool b = this.IsSending;
            return b;
        }

        public void SetSequence(long value)
        {
            // The sequence value is stored in State.Position rather than in a field of its own.
            this.State.Position = value;
        }

        public long GetSequence()
        {
            long b = this.State.Position;
            return b;
        }

        /// <summary>
        /// Requires IsStateComplete both before starting and on every loop pass, and throws error
        /// 1001 as soon as it fails.
        /// </summary>
        protected internal void FinishExchange()
        {
            if (!this.IsStateComplete())
            {
                throw new AppException(1001, ReturnValueCommand.DecodeTableEntry(1079453102, 15, 4, 14L));
            }
            object syncRoot;
            // The same Payload object is passed to QueryParser3.Release here and again in finally,
            // so the closing call runs even when BuildRequest or ProcessEvents throws.
            QueryParser3.Release<object>(syncRoot = this.Payload, 499, 471);
            try
            {
                this.Log(StringResolver.DecodeString(10L, null, 994113116, 1));
                this.BuildRequest();
                this.SetTransportEnabled(true);
                // Keeps handling events until state reaches 4. Nothing here ends the loop in any
                // other way, except the exception thrown when the state check fails.
                while (this.state != 4)
                {
                    if (!this.IsStateComplete())
                    {
                        throw new AppException(1001, ECertMgr.DecodeString(11, 1, 675238710));
                    }
                    this.ProcessEvents();
                }
            }
            finally
            {
                QueryParser3.Release<object>(syncRoot, 405, 432);
            }
        }

        /// <summary>
        /// Searches the upper-cased identity but takes the substring from the original, so the
        /// letter case is kept. A match at index 5 drops the first five characters. A match at 0,
        /// or no match, returns the identity unchanged.
        /// </summary>
        private string FormatIdentity(string identity)
        {
            int x = IndexEncoder.IndexOfSequence<string, string>(InfoConsts.ToUpperText<string>(identity, 934, 'Ο'), TDS_Token.DecodeCachedString(typeof(DaemonManager.UserEntry), 1, 1094154791), 162, 189);
            string result;
            if (x > 0)
            {
                result = StringDecoder.SubstringFrom(identity, x);
            }
            else
            {
                result = identity;
            }
            return result;
        }

        /// <summary>
        /// Load must fill the blobs and numbers before they are written, which is why it runs
        /// first. The write order defines the hash input, so any reordering changes the hash.
        /// </summary>
        protected internal void BuildHashInput()
        {
            this.Load();
            ByteBuffer3 buffer = new ByteBuffer3();
            buffer.WriteString(this.FormatIdentity(this.ClientIdentity));
            buffer.WriteString(this.FormatIdentity(this.ServerIdentity));
            buffer.WriteBlob(this.ChunkBuffer2);
            buffer.WriteBlob(this.ChunkKey);
            buffer.WriteBlob(this.HostKeyBlob);
            // Only for algorithms IsHeaderMatch accepts: MinimumBits is always written, while
            // MaximumBits and PreferredBits are written only while IsHashReady is false. The
            // group's Modulus and Exponent follow.
            if (KeywordCatalog.IsHeaderMatch(this.KeyAlgorithmName))
            {
                if (!this.IsHashReady)
                {
                    buffer.WriteInt32(this.MaximumBits);
                }
                buffer.WriteInt32(this.MinimumBits);
                if (!this.IsHashReady)
                {
                    buffer.WriteInt32(this.PreferredBits);
                }
                buffer.WriteBlob(this.Modulus.ToByteArray());
                buffer.WriteBlob(this.Exponent.ToByteArray());
            }
            buffer.WriteBlob(this.ClientCookie.ToByteArray());
            buffer.WriteBlob(this.ContextNode.ToByteArray());
            buffer.WriteBlob(this.ChildNode.ToByteArray());
            try
            {
                // ExchangeHash must already be set by PrepareExchange. A CryptographicException
                // raised here is wrapped as error 1011.
                this.ComputedHash = md5hash.ComputeHash<HashAlgorithm>(this.ExchangeHash, buffer.ToArray(), 351, 271);
            }
            catch (CryptographicException ex)
            {
                throw new AppException(1011, QueryPreparationStatement.ConcatenateValues<string, string>(ECertMgr.DecodeString(7, 7, 675238723), AppException.GetMessage(ex), 538, 524));
            }
            // Only the first hash computed becomes ExpectedHash. Later rebuilds replace
            // ComputedHash but leave the session hash as it was.
            if (this.ExpectedHash == null)
            {
                this.ExpectedHash = this.ComputedHash;
            }
        }

        /// <summary>
        /// Builds the hash only when none exists yet. Otherwise it returns the stored ComputedHash
        /// without recomputing it.
        /// </summary>
        public byte[] GetHashOutput()
        {
            if (this.ComputedHash == null)
            {
                this.BuildHashInput();
            }
            return this.ComputedHash;
        }

        /// <summary>
        /// Returns the first hash ever computed, building it on demand if there is none yet.
        /// </summary>
        public byte[] GetSessionHash()
        {
            if (this.ExpectedHash == null)
            {
                this.BuildHashInput();
            }
            return this.ExpectedHash;
        }

        /// <summary>
        /// HostKeyType drives the blocks with letters A, C and E, and MacAlgorithm drives B, D and
        /// F. ValueChecker decides each length from the algorithm name. The E and F blocks are
        /// skipped when IsKnownName accepts the name, matching the fixed names chosen in
        /// ReadNegotiation.
        /// </summary>
        protected internal void DeriveKeys()
        {
            this.IntegrityKey = this.ComputeBlock('A', ValueChecker.Classify(this.HostKeyType));
            this.EncryptionKey = this.ComputeBlock('C', ValueChecker.Categorize(this.HostKeyType));
            if (!this.IsKnownName(this.HostKeyType))
            {
                this.ClientCipherKey = this.ComputeBlock('E', ValueChecker.Evaluate(this.CipherName, this.isHalted));
            }
            this.ClientMacKey = this.ComputeBlock('B', ValueChecker.Classify(this.MacAlgorithm));
            this.ClientIv = this.ComputeBlock('D', ValueChecker.Categorize(this.MacAlgorithm));
            if (!this.IsKnownName(this.MacAlgorithm))
            {
                this.ReceiveBuffer = this.ComputeBlock('F', ValueChecker.Evaluate(this.CompressionAlgorithm, this.isHalted));
            }
        }
    }
}

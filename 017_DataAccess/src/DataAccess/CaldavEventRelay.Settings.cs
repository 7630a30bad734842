using System.Collections.Generic;

namespace DataAccess
{
    internal sealed partial class CaldavEventRelay : WebdavClient
    {
        /// <summary>
        /// Dispatches on the setting name carried by the parser. With no separator the request is a
        /// read and returns the current value; otherwise it stores the parsed text and returns a
        /// fixed reply string. Names not matched here fall through to the base class.
        /// </summary>
        protected internal override string ReadValue(QueryParser parser)
        {
            IEnumerable<char> result;
            if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('º', 5, 1485165380, typeof(CommandHeader))))
            {
                result = QueryPreparationStatement.ConcatenateValues<string, string>(StringDecoder.BytesToUtf8(Data), StringDecoder.BytesToUtf8(base.Header2.ႠႥ()), 382, 360);
            }
            else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991498539, '\u001F', 2)))
            {
                // Five pieces are passed to one join call, so their order is the order of the
                // output text.
                string[] parts = new string[5];
                parts[0] = this.GetConnectionInfo();
                parts[1] = DaemonDataSourceFactory.ResolveName('§', 2, 1485138188, typeof(nsoftware.IPWorks.EAtom));
                parts[2] = this.IsAuthenticated();
                parts[3] = DaemonDataSourceFactory.ResolveName('S', 1, 1485138191, typeof(IChecksumSink));
                parts[4] = StringDecoder.BytesToUtf8(this.GetRetryCount());
                result = nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 858, 889);
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('Ü', 6, 1485123351, typeof(AddressSizeReader))))
            {
                if (parser.HasNoSeparator())
                {
                    result = Payload4;
                }
                else
                {
                    Payload4 = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(8, 333513050, '\u008E');
                }
            }
            else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CreateSchema), 0, 1094140567)))
            {
                if (parser.HasNoSeparator())
                {
                    result = Title2;
                }
                else
                {
                    Title2 = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0004');
                }
            }
            else if (parser.ContainsValue(StringResolver.DecodeString(8L, null, 994089397, 6)))
            {
                if (parser.HasNoSeparator())
                {
                    result = sessionState.Name;
                }
                else
                {
                    sessionState.Name = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(6, 333513044, 'é');
                }
            }
            else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116069266, 3)))
            {
                if (parser.HasNoSeparator())
                {
                    result = tableName;
                }
                else
                {
                    tableName = parser.GetSourceText();
                    result = ResponseParser.DecodeStringAlternate(2, 333513040, '0');
                }
            }
            else if (parser.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'v', 278951218)))
            {
                if (parser.HasNoSeparator())
                {
                    // A read reports the flag as one of two fixed strings rather than as its bool
                    // text.
                    result = Enabled ? nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675263343) : MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0093', 278968234);
                }
                else
                {
                    // This boolean setting is stored from the parser's token check, not from the
                    // raw source text.
                    Enabled = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0012');
                }
            }
            else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851907435, 'Á')))
            {
                if (parser.HasNoSeparator())
                {
                    result = SubExpressionWrapper.ToText<object>((object)this.IsFlagSet(), 'Ħ', 357);
                }
                else
                {
                    // This setting is stored from the character count of the request, not from its
                    // text.
                    this.SetCurrentStream(parser.GetCharCount());
                    result = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ê');
                }
            }
            else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333557269, 'ý')))
            {
                if (parser.HasNoSeparator())
                {
                    result = sessionState.IsComplete ? nsoftware.IPWorks.ECertMgr.Ⴍ(12, 5, 675263339) : MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0016', 278968235);
                }
                else
                {
                    sessionState.IsComplete = parser.ValidateTokens();
                    result = ResponseParser.DecodeStringAlternate(7, 333513045, 'Ó');
                }
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('\u0013', 0, 1485165495, typeof(ZipStreamCodec))))
            {
                // A read of this setting resets Stream2 and then writes the select clauses and a
                // header into it, so a later request that finishes the buffer starts from these
                // contents. A write does not touch the buffer.
                if (parser.HasNoSeparator())
                {
                    Stream2.Clear();
                    this.AppendSelectClauses(Stream2, false);
                    this.AppendHeader(Stream2);
                    result = ResponseParser.DecodeStringAlternate(0, 333513042, 'ù');
                }
                else
                {
                    result = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0096');
                }
            }
            else if (parser.ContainsValue(StringResolver.DecodeString(3L, null, 994089380, 3)))
            {
                // A read appends one more header to the buffer without resetting it. Repeated
                // reads therefore add repeated headers. Both branches return the same reply.
                if (parser.HasNoSeparator())
                {
                    this.AppendHeader(Stream2);
                }
                result = ResponseParser.DecodeStringAlternate(0, 333513042, 'ù');
            }
            else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079322492, 26, 7, 5L)))
            {
                // A read appends the terminator and returns the buffer's contents. Reading twice
                // appends a second terminator.
                if (parser.HasNoSeparator())
                {
                    this.AppendTerminator(Stream2);
                    result = Stream2.GetText();
                }
                else
                {
                    result = ResponseParser.DecodeStringAlternate(8, 333513050, 'w');
                }
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('±', 3, 1485165476, typeof(nsoftware.core.IRexecEvents))))
            {
                if (parser.HasNoSeparator())
                {
                    result = Tokens.GetTagList();
                }
                else
                {
                    // Stored through Tokens, so the value read back comes from Tokens.GetTagList,
                    // not from a field here.
                    Tokens.SetTagList(parser.GetSourceText());
                    result = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0081');
                }
            }
            else
            {
                result = base.ReadValue(parser);
            }
            // The cast goes through object, so result must already be a string at run time, or
            // this throws InvalidCastException.
            return (string)(object)result;
        }

        /// <summary>
        /// Runs once per type before first use, so the resolver is registered before any setting
        /// name is looked up.
        /// </summary>
        static CaldavEventRelay()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    /// <summary>
    /// Key/value pair. When no values are given, the parameterless constructor fills both fields
    /// with fixed default strings.
    /// </summary>
    internal sealed class CredentialPair
    {
        private string key;
        private string value;

        public CredentialPair() : this(ResponseParser.DecodeStringAlternate(2, 333513040, '\u0095'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u0015')) { }

        public CredentialPair(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public string GetKey()
        {
            return key;
        }

        public string GetValue()
        {
            return value;
        }

        /// <summary>
        /// Returns null for null input. For input that is not a CredentialPair it returns a pair
        /// holding the defaults, not null. Strings are immutable, so sharing the field references
        /// is enough for a copy.
        /// </summary>
        public static CredentialPair Clone(object source)
        {
            if (source == null)
            {
                return null;
            }
            CredentialPair copy = new CredentialPair();
            if (source is CredentialPair)
            {
                CredentialPair other = (CredentialPair)source;
                copy.key = other.key;
                copy.value = other.value;
            }
            return copy;
        }

        /// <summary>
        /// A null argument is compared as a default pair, so null equals a pair that still holds
        /// the defaults. A non-null argument that is not a CredentialPair throws
        /// InvalidCastException. The key is compared first, and the value only when the keys match.
        /// </summary>
        public static bool AreEqual(object first, object second)
        {
            CredentialPair left = first != null ? (CredentialPair)first : new CredentialPair();
            CredentialPair right = second != null ? (CredentialPair)second : new CredentialPair();
            if (!SmpSessionTable.KeysEqual<string, string>(left.key, right.key, 'µ', 'Û'))
            {
                return false;
            }
            return SmpSessionTable.KeysEqual<string, string>(left.value, right.value, 'Ϡ', 'Ύ');
        }

        static CredentialPair()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Field holder with no behaviour. Every field starts at its default value: null, false or
        /// 0.
        /// </summary>
        internal sealed class ConnectionState2
        {
            internal ByteBuffer6 Host;
            internal ByteBuffer6 UserName;
            internal ByteBuffer6 Password;
            internal bool IsSecure;
            internal ByteBuffer6 Database;
            internal int Timeout;
            internal ByteBuffer6 Domain;
            internal ByteBuffer6 Realm;
            internal int RetryCount;
            internal NetworkEventSink Proxy;
            internal nsoftware.core.IKerberosEvents KerberosEvents;
            internal int MaxPacketSize;

            internal ConnectionState2()
            {
            }
        }
    }
}

using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.Text;
using TDS.Core;

namespace DataAccess
{
    internal class DataSourceSettings {
        protected static bool IsReady;

        public static byte[] EmptyBytes;

        public static char[] EmptyChars;

        public static byte[] CarriageReturn;

        public static byte[] LineFeed;

        public static byte[] CrLf;

        public static byte[] DoubleCrLf;

        public static string EncodedPayload;

        public static byte[] PayloadBytes;

        public static string TokenName;

        public static bool ApplyDefaults;
        public static bool IsRunning;

        internal bool IsDirty;

        internal bool IsClosed;

        internal bool IsSealed;
        public bool HasPending;

        protected internal ConfigReader2 ValueBox = new ConfigReader2(false);

        protected internal ProtocolException PendingError;

        protected internal ProtocolException PendingFault;

        protected internal bool IsLocked;

        protected internal object StateObject;

        static DataSourceSettings()
        {
            QueryNormalizer2.RegisterResourceResolver();
            IsReady = false;
            EmptyBytes = new byte[0];
            EmptyChars = new char[0];
            // The line-ending arrays are sized here and filled below with bytes 13 (CR) and 10
            // (LF): CrLf is {13,10} and DoubleCrLf is {13,10,13,10}.
            CarriageReturn = new byte[1];
            LineFeed = new byte[1];
            CrLf = new byte[2];
            DoubleCrLf = new byte[4];
            ApplyDefaults = true;
            IsRunning = false;
            CarriageReturn[0] = 13;
            LineFeed[0] = 10;
            CrLf[0] = 13;
            CrLf[1] = 10;
            DoubleCrLf[0] = 13;
            DoubleCrLf[1] = 10;
            DoubleCrLf[2] = 13;
            DoubleCrLf[3] = 10;
            EncodedPayload = DaemonDataSourceFactory.ResolveName('é', 7, 1485138185, typeof(FileSession));
            PayloadBytes = ByteConverter.EncodeUtf8Bytes(EncodedPayload);
            TokenName = TDS_Token.DecodeCachedString(typeof(SessionCommandHandler), 6, 1094167585);
            // Any exception from this call is swallowed, so static initialisation always goes on
            // to the readiness check below.
            try
            {
                islower.Apply<string>(ResponseParser.DecodeStringAlternate(3, 333513041, '\u008C'), 'Ǜ', 394);
            }
            catch (Exception)
            {
            }
            try
            {
                // Only a successful lookup that returns non-null marks the class ready and turns
                // defaults off; a TypeLoadException leaves both at their initial values, false and
                // true.
                if ((object)toutc.Lookup<string>(ConnectionOption.DecodeString(3, 1116041344, 1), '˼', 692) != null)
                {
                    IsReady = true;
                    ApplyDefaults = false;
                }
            }
            catch (TypeLoadException)
            {
            }
        }

        protected internal DataSourceSettings(object state)
        {
            AssignState(state);
            // Runs after AssignState, so a null state throws before the count is set.
            SetCount(GetEncodingFlag());
        }

        public void AssignState(object state)
        {
            if (state == null)
            {
                throw new ProtocolException(202, ResponseParser.DecodeStringAlternate(2, 333539969, 'í'));
            }
            StateObject = state;
        }

        /// <summary>
        /// Returns 1 only when the default encoding's code page is 932, otherwise 0; the
        /// constructor stores this as the initial count.
        /// </summary>
        protected internal virtual int GetEncodingFlag()
        {
            if (EncodingAwareValueReader.GetCodePage<Encoding>(ByteConverter.GetDefaultEncoding(), 'W', 93) == 932)
            {
                return 1;
            }
            return 0;
        }

        public virtual void ApplyBoolean(bool value)
        {
        }

        public virtual void SetCount(int value)
        {
            ValueBox.SetMode(value);
        }

        public virtual int GetCount()
        {
            int text;
            text = ValueBox.GetCrLf();
            return text;
        }

        public virtual void SetText(string value)
        {
            ValueBox.ToBytesFromText(value);
        }

        public virtual string GetText()
        {
            IComparable value;
            value = ValueBox.GetQuoteString();
            // Returns null when the stored value is not a string.
            return (object)value as string;
        }

        /// <summary>
        /// A null argument clears the pending error. Otherwise only the first error is kept until
        /// cleared, and anything that is not already a ProtocolException is wrapped in one.
        /// </summary>
        public virtual void RecordException(Exception error)
        {
            // Locks on StateObject, which the constructor requires to be non-null.
            lock (StateObject)
            {
                if (error == null)
                {
                    PendingError = null;
                }
                else if (PendingError == null)
                {
                    PendingError = (error is ProtocolException) ? ((ProtocolException)error) : (new ProtocolException(error));
                }
            }
        }

        /// <summary>
        /// A pending error is thrown before a pending fault. Each is cleared before it is thrown,
        /// so it surfaces only once, and at most one is thrown per call.
        /// </summary>
        protected internal void RethrowPending()
        {
            lock (StateObject)
            {
                if (PendingError != null)
                {
                    ProtocolException error = PendingError;
                    PendingError = null;
                    throw error;
                }
                if (PendingFault == null)
                {
                    return;
                }
                ProtocolException fault = PendingFault;
                PendingFault = null;
                throw fault;
            }
        }

        /// <summary>
        /// Each branch either returns the current value when the setting is a query or stores the
        /// new value; setting writes fall through to the common return at the end.
        /// </summary>
        protected internal virtual string ResolveSetting(ConfigSetting setting)
        {
            if (setting.Matches(ResponseParser.DecodeStringFromTable(8, 851946372, 'm')))
            {
                if (setting.IsQuery())
                {
                    return SubExpressionWrapper.ToText<object>((object)ApplyDefaults, 'ſ', 316);
                }
                ApplyDefaults = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(1, 851953000, '5')))
            {
                if (setting.IsQuery())
                {
                    return SubExpressionWrapper.ToText<object>((object)!ApplyDefaults, 'ŷ', 308);
                }
                ApplyDefaults = !setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(1, 851957633, '$')) || setting.Matches(ResponseParser.DecodeStringFromTable(1, 851944727, '`')))
            {
                if (setting.IsQuery())
                {
                    return this.GetText();
                }
                SetText(setting.GetValueAsString());
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('»', 0, 1485111887, typeof(TraceDaemonLogger))))
            {
                if (setting.IsQuery())
                {
                    return SubExpressionWrapper.ToText<object>((object)this.GetCount(), '͇', 772);
                }
                SetCount(setting.GetValueAsInteger());
            }
            else
            {
                throw new ProtocolException(202, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(10, 1116041393, 1), setting.GetProperty(), TDS_Token.DecodeCachedString(typeof(CacheSession), 4, 1094186473), '¾', 212));
            }
            return ResponseParser.DecodeStringAlternate(1, 333513043, '\u001C');
        }

        public string ResolveValue(string name)
        {
            return ResolveSetting(new ConfigSetting(name));
        }

        /// <summary>
        /// A null error is still reported, with code 0 and a fixed message.
        /// </summary>
        public void ReportError(ProtocolException error)
        {
            if (error == null)
            {
                OnErrorReported(0, ReturnValueCommand.DecodeTableEntry(1079453168, 0, 3, 1L));
            }
            else
            {
                OnErrorReported(error.GetCode(), error.GetMessageText());
            }
        }

        public virtual void OnErrorReported(int code, string message)
        {
        }

        public virtual int CompareValues(string first, string second)
        {
            return AttributedResultSet.CompareStrings<string, string>(first, second, 379, 'Ĳ');
        }

        public virtual int CompareNames(string first, string second)
        {
            return StringConverter2.Normalize<string>(first, 'ˑ', 'ˋ').CompareTo(StringConverter2.Normalize<string>(second, 'ǣ', 'ǹ'));
        }

        /// <summary>
        /// Each string is limited by ComputeSlot from its own length and the given length before
        /// the prefixes are compared.
        /// </summary>
        public virtual int CompareSubstrings(string first, string second, int length)
        {
            int firstLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(first, 'ǧ', 'Ǔ'), length, 54, 'W');
            int secondLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(second, 'Ψ', 'Μ'), length, 780, 'ͭ');
            return ByteConverter.SubstringRange(first, 0, firstLength).CompareTo(ByteConverter.SubstringRange(second, 0, secondLength));
        }
    }
}

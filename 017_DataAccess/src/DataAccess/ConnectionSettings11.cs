using System;

namespace DataAccess
{
    internal sealed class ConnectionSettings11 : AbstractMessage
    {
        public string Label;
        private int retryCount;
        private int status;
        private bool enabled;
        private ConnectionFlags.ConnectionEntry entry;

        static ConnectionSettings11()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ConnectionSettings11()
        {
            entry = new ConnectionFlags.ConnectionEntry();
            Label = ResponseParser.DecodeStringAlternate(6, 333513044, '\u001B');
            entry.HostName = ResponseParser.DecodeStringAlternate(8, 333513050, '0');
            entry.Port = 80;
            entry.UserName = ResponseParser.DecodeStringAlternate(1, 333513043, '¾');
            retryCount = 0;
            entry.Password = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0083');
            status = 0;
            enabled = false;
            entry.IsSecure = true;
        }

        public string GetStatusText()
        {
            return FormatStatus(status);
        }

        public int GetStatus()
        {
            return status;
        }

        public string GetLabel()
        {
            return Label;
        }

        public string GetHost()
        {
            return entry.HostName;
        }

        public int GetPort()
        {
            return entry.Port;
        }

        public string GetAlias()
        {
            return entry.UserName;
        }

        public int GetRetryCount()
        {
            return retryCount;
        }

        public int ResolveDelay(bool useDefault)
        {
            if (retryCount == 0 && useDefault)
            {
                return 3;
            }
            return retryCount;
        }

        public string GetDescription()
        {
            return entry.Password;
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetStatus(int value)
        {
            if (status != value)
            {
                Label = ResponseParser.DecodeStringAlternate(2, 333513040, '|');
                if (value == 3)
                {
                    entry.Password = entry.HostName = ResponseParser.DecodeStringAlternate(7, 333513045, 'õ');
                }
            }
            status = value;
        }

        public void SetLabel(string value)
        {
            Label = value == null ? ResponseParser.DecodeStringAlternate(5, 333513047, '¾') : value;
            status = 2;
        }

        public void SetHost(string value)
        {
            entry.HostName = ByteConverter.EnsureText(value);
            UpdateLabel();
        }

        public void SetPort(int value)
        {
            entry.Port = value;
        }

        public void SetAlias(string value)
        {
            entry.UserName = value != null ? value : ResponseParser.DecodeStringAlternate(0, 333513042, '>');
        }

        public void SetRetryCount(int value)
        {
            retryCount = value;
        }

        public void SetDescription(string value)
        {
            entry.Password = ByteConverter.EnsureText(value);
            UpdateLabel();
        }

        public void SetEnabled(bool value)
        {
            entry.IsSecure = value;
        }

        public static string FormatStatus(int value)
        {
            switch (value)
            {
                case 0:
                    return ResponseParser.DecodeStringFromTable(2, 851943675, '\u0090');
                case 1:
                    return MelmeTro.Formatters.toitalic.DecodeString(991537137, '\u0080', 0);
                case 2:
                    return TDS.Core.TDS_Token.DecodeCachedString(typeof(UnsupportedSession), 4, 1094132008);
                case 3:
                    return StringResolver.DecodeString(9L, null, 994094148, 7);
                case 4:
                    return ResponseParser.DecodeStringAlternate(3, 333513042, 'r');
                case 5:
                    return ResponseParser.DecodeStringAlternate(0, 333538457, 'Â');
                case 6:
                    return ResponseParser.DecodeStringFromTable(2, 851922710, 'É');
                default:
                    return ResponseParser.DecodeStringAlternate(5, 333513047, 'ö');
            }
        }

        public static bool Validate(bool throwOnError)
        {
            bool result;
            try
            {
                result = SmpSessionTable.KeysEqual<string, string>(
                    RegistryValueReader2.GetRegistryString(
                        StringResolver.DecodeString(2L, null, 994094194, 8),
                        nsoftware.IPWorks.ECertMgr.DecodeString(4, 7, 675231128)),
                    ResponseParser.DecodeStringFromTable(6, 851953111, 'º'), '.', '@');
            }
            catch (Exception ex)
            {
                if (throwOnError)
                {
                    throw new ProtocolException(0, ProtocolException.FormatException(ex));
                }
                result = false;
            }
            return result;
        }

        public static string ReadLabel(bool throwOnError)
        {
            string result;
            try
            {
                result = RegistryValueReader2.GetRegistryString(
                    StringResolver.DecodeString(3L, null, 994094204, 6),
                    nsoftware.IPWorks.ECertMgr.DecodeString(9, 6, 675253566));
            }
            catch (Exception ex)
            {
                if (throwOnError)
                {
                    throw new ProtocolException(0, ProtocolException.FormatException(ex));
                }
                result = ResponseParser.DecodeStringAlternate(4, 333513046, ':');
            }
            return result;
        }

        public static bool TryLoad(string host, int port, string protocol)
        {
            bool result;
            try
            {
                string entries = RegistryValueReader2.GetRegistryString(
                    StringResolver.DecodeString(5L, null, 994094201, 3),
                    ResponseParser.DecodeStringAlternate(8, 333550065, 'g'));
                result = MatchEntries(entries, host, port, protocol);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public static bool MatchEntries(string entries, string host, int port, string protocol)
        {
            try
            {
                if (entries == null || execmodel.ExistsExecutor.GetLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(entries, 400, 464), 'ζ', '\u0382') == 0)
                {
                    return false;
                }

                string[] items = MelmeTro.Formatters.isupper.SplitText<string>(entries, new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries, 'Ͳ', '̫');
                for (int index = 0; index < items.Length; index++)
                {
                    items[index] = StringConverter2.Normalize<string>(EvdeFen.Functions.UPPER.TrimText<string>(items[index], 507, 443), 'ȁ', 'ț');
                }

                if (items.Length == 0)
                {
                    return false;
                }

                if (protocol != null && execmodel.ExistsExecutor.GetLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(protocol, 872, 808), 'ͽ', '͉') > 0)
                {
                    protocol = StringConverter2.Normalize<string>(EvdeFen.Functions.UPPER.TrimText<string>(protocol, 788, 852), 'ʹ', 'ͮ');
                    if (!StringMatcher3.EndsWithText<string, string>(protocol, MelmeTro.core.MIMEPart.DecodeString(null, 3, '2', 278958136), '̸', '͙'))
                    {
                        protocol = QueryPreparationStatement.ConcatenateValues<string, string>(protocol, MelmeTro.core.MIMEPart.DecodeString(null, 6, '±', 278958141), 610, 628);
                    }
                    for (int index = 0; index < items.Length; index++)
                    {
                        if (SmpSessionTable.KeysEqual<string, string>(items[index], protocol, '«', 'Å'))
                        {
                            return true;
                        }
                    }
                }

                if (port > 0)
                {
                    for (int index = 0; index < items.Length; index++)
                    {
                        if (SmpSessionTable.KeysEqual<string, string>(items[index], SubExpressionWrapper.ToText<object>(port, '\u0001', 66), 'Ƨ', 'ǉ'))
                        {
                            return true;
                        }
                    }
                }

                if (host == null || execmodel.ExistsExecutor.GetLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(host, 662, 726), 'ū', 'ş') <= 0)
                {
                    return false;
                }

                host = StringConverter2.Normalize<string>(EvdeFen.Functions.UPPER.TrimText<string>(host, 75, 11), 'p', 'j');
                for (int index = 0; index < items.Length; index++)
                {
                    if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>(items[index], '\u0378', '͢'), host, 'ǝ', 'Ƴ'))
                    {
                        return true;
                    }

                    if (EvdeFen.Functions.ACOS.Contains<string, string>(items[index], ResponseParser.DecodeStringFromTable(4, 851956684, 'h'), 'Ƈ', 499))
                    {
                        bool matched = false;
                        string remaining = host;
                        string pattern = items[index];

                        while (remaining.Length > 0 && pattern.Length > 0)
                        {
                            if (MelmeTro.core.j2cs.CoreStream.TextEquals<string, string>(pattern, ResponseParser.DecodeStringFromTable(5, 851956685, 'Q'), 582, 602))
                            {
                                matched = true;
                                break;
                            }

                            if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(pattern, 0, 'ǽ', 403) == '*')
                            {
                                while (execmodel.ExistsExecutor.GetLength<string>(pattern, '\u0018', ',') > 0 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(pattern, 0, 'Ʋ', 476) == '*')
                                {
                                    pattern = MelmeTro.core.j2cs.Converter.GetSubstring(pattern, 1);
                                }

                                if (execmodel.ExistsExecutor.GetLength<string>(pattern, '΅', 'α') == 0)
                                {
                                    matched = true;
                                    break;
                                }

                                int wildcard = IndexEncoder.IndexOfSequence<string, string>(pattern, ResponseParser.DecodeStringFromTable(2, 851956682, 'R'), 1021, 994);
                                string segment = wildcard < 0 ? pattern : MelmeTro.core.j2cs.Converter.GetSubstring(pattern, 0, wildcard);
                                int found = IndexEncoder.IndexOfSequence<string, string>(remaining, segment, 541, 514);
                                if (found < 0)
                                {
                                    break;
                                }
                                remaining = MelmeTro.core.j2cs.Converter.GetSubstring(remaining, found);
                            }
                            else
                            {
                                int wildcard = IndexEncoder.IndexOfSequence<string, string>(pattern, ResponseParser.DecodeStringFromTable(7, 851956687, '½'), 469, 458);
                                if (wildcard < 0)
                                {
                                    matched = pattern.Equals(remaining);
                                    break;
                                }

                                if (!MelmeTro.core.j2cs.Converter.GetSubstring(remaining, 0, wildcard).Equals(MelmeTro.core.j2cs.Converter.GetSubstring(pattern, 0, wildcard)))
                                {
                                    break;
                                }

                                remaining = MelmeTro.core.j2cs.Converter.GetSubstring(remaining, wildcard);
                                pattern = MelmeTro.core.j2cs.Converter.GetSubstring(pattern, wildcard);
                            }
                        }

                        if (matched)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void UpdateLabel()
        {
            if (execmodel.ExistsExecutor.GetLength<string>(entry.Password, 'ű', 'Ņ') == 0 || execmodel.ExistsExecutor.GetLength<string>(entry.HostName, 'ϱ', 'υ') == 0)
            {
                Label = ResponseParser.DecodeStringAlternate(6, 333513044, 'H');
            }
            else if (status == 0)
            {
                Label = ResponseParser.DecodeStringFromTable(2, 851922730, '\u0089')
                    + ByteConverter.DecodeKeyedText(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(entry.Password, ResponseParser.DecodeStringFromTable(8, 851956702, 'Ö'), entry.HostName, 'Ş', 308));
            }
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}

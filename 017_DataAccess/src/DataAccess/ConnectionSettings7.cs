/*
 * Keeps a per-instance table of string settings whose key names are resolved once in the static
 * constructor. The first instance constructed builds a shared defaults table, and every instance
 * starts from its own copy of it. Reads normalize the key before looking it up, and GetInt and
 * GetBool parse the raw string through Utilities. SetValueCore can replace null or certain marker
 * values with a default before storing, then reports the lowercased key and the stored value to
 * the IPairWriter given to the constructor. Clone and CopyFrom rebuild the table entry by entry,
 * so no two instances share one table object.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.OleDb;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;
namespace DataAccess{
/// <summary>
/// All key fields below are filled by the static constructor, which the runtime runs before the
/// first instance constructor, so the defaults table is always built with assigned keys.
/// </summary>
internal sealed class ConnectionSettings7 {
    /// <summary>
    /// Holds a key name, not a setting value; the same string is used as a key in both defaults and
    /// values.
    /// </summary>
    public static string ServerNameKey;
    public static string MaxPoolSizeKey;
    public static string ConnectionTypeKey;
    public static string CharsetKey;
    public static string ClientCharsetKey;
    public static string CollationKey;
    public static string EncodingKey;
    public static string TimeoutKey;
    public static string PortKey;
    public static string UserIdKey;
    public static string AuthenticationKey;
    public static string ApplicationNameKey;
    public static string WorkstationIdKey;
    public static string PacketSizeKey;
    public static string TokenTypeKey;
    public static string LoginTokenKey;
    public static string UnionTypeKey;
    public static string ReadOnlyKey;
    public static string CertificateKey;
    public static string EncryptionKey;
    public static string SslKey;
    public static string LanguageKey;
    public static string DatabaseKey;
    public static string CertificateStoreKey;
    public static string FailoverPartnerKey;
    public static string ApplicationIntentKey;
    public static string MultiSubnetKey;
    public static string ConnectRetryKey;
    public static string ConnectRetryIntervalKey;
    public static string TransactionBindingKey;
    public static string ColumnEncryptionKey;
    public static string SourceServerKey;
    public static string ServerSourcePathKey;
    public static string ExecutionModeKey;
    public static string RowLimitKey;
    public static string ProxyPortKey;
    public static string TracingKey;
    public static string LogKey;
    /// <summary>
    /// Four keys that IsKnownKey reports as unknown even when they hold a value.
    /// </summary>
    private static string[] excludedKeys;
    /// <summary>
    /// Read as a value, not a key: the constructor stores it as the default for CertificateKey.
    /// </summary>
    public static string OrdersTokenKey;
    /// <summary>
    /// Shared by all instances and built by the first constructor call; later constructors only
    /// copy it.
    /// </summary>
    private static JavaHashtable defaults;
    /// <summary>
    /// This instance's settings; SetValueCore and CopyFrom change it without touching defaults.
    /// </summary>
    private JavaHashtable values;
    /// <summary>
    /// May be null, in which case NotifyWriter does nothing.
    /// </summary>
    private IPairWriter writer;

    public ConnectionSettings7(IPairWriter pairWriter) {
        writer = pairWriter;
        // A non-null defaults means an earlier construction already filled it, so it is filled
        // only once.
        bool initialized = !(defaults == null);
        if (!initialized) {
            defaults = new JavaHashtable();
            defaults.Put(CharsetKey, MySQL.Core.MySqlConfig.DEFAULT_CHARSET);
            defaults.Put(ClientCharsetKey, MySQL.Core.MySqlConfig.DEFAULT_CHARSET);
            defaults.Put(CollationKey, MySQL.Core.MySqlConfig.DEFAULT_CHARSET);
            defaults.Put(EncodingKey, MySQL.Core.MySqlConfig.DEFAULT_CHARSET);
            defaults.Put(PortKey, ResponseParser.DecodeStringFromTable(0, 851953105, 'C'));
            defaults.Put(UserIdKey, ResponseParser.DecodeStringFromTable(1, 851953104, 'à'));
            defaults.Put(AuthenticationKey, ResponseParser.DecodeStringFromTable(5, 851953108, 'o'));
            defaults.Put(MaxPoolSizeKey, SubExpressionWrapper.ToText<object>(PacketSerializer.MaxPacketSize, 'Ŝ', 287));
            defaults.Put(ConnectionTypeKey, DaemonDataSourceFactory.ResolveName('K', 2, 1485164504, typeof(IPacketSink)));
            defaults.Put(ServerNameKey, MySQL.Core.MySqlConfig.SERVER_NAME);
            defaults.Put(TimeoutKey, ResponseParser.DecodeStringFromTable(4, 851934256, '\u001F'));
            defaults.Put(ApplicationNameKey, ResponseParser.DecodeStringFromTable(0, 851953105, '·'));
            defaults.Put(WorkstationIdKey, ConnectionOption.DecodeString(14, 1116023735, 7));
            defaults.Put(PacketSizeKey, ResponseParser.DecodeStringFromTable(8, 851953113, 'ý'));
            defaults.Put(TokenTypeKey, TDS_Token.DecodeCachedString(typeof(IRecordSetCursor), 1, 1094136748));
            defaults.Put(LoginTokenKey, TDS_Token.DecodeCachedString(typeof(TokenType), 2, 1094136751));
            defaults.Put(UnionTypeKey, MIMEPart.DecodeString(null, 1, 'R', 278938624));
            defaults.Put(ReadOnlyKey, ConnectionOption.DecodeString(3, 1116031403, 3));
            defaults.Put(CertificateKey, OrdersTokenKey);
            defaults.Put(EncryptionKey, ConnectionOption.DecodeString(6, 1116023732, 4));
            defaults.Put(SslKey, ResponseParser.DecodeStringAlternate(2, 333513040, 'i'));
            defaults.Put(LanguageKey, ConnectionOption.DecodeString(7, 1116057755, 1));
            defaults.Put(DatabaseKey, ConnectionOption.DecodeString(4, 1116023732, 4));
            defaults.Put(CertificateStoreKey, ConnectionOption.DecodeString(12, 1116023728, 0));
            defaults.Put(FailoverPartnerKey, TDS_Token.DecodeCachedString(typeof(QueryCommand4), 5, 1094136736));
            defaults.Put(ApplicationIntentKey, ConnectionOption.DecodeString(11, 1116023730, 2));
            defaults.Put(MultiSubnetKey, ConnectionOption.DecodeString(8, 1116023735, 7));
            // Both retry defaults are text produced from int.MaxValue by ToText, not from a
            // literal.
            defaults.Put(ConnectRetryKey, SubExpressionWrapper.ToText<object>(int.MaxValue, 'Ț', 601));
            defaults.Put(ConnectRetryIntervalKey, SubExpressionWrapper.ToText<object>(int.MaxValue, '\u038D', 974));
            defaults.Put(TransactionBindingKey, MelmeTro.Formatters.toitalic.DecodeString(991559090, '&', 5));
            defaults.Put(ColumnEncryptionKey, ResponseParser.DecodeStringAlternate(1, 333518436, '\u0086'));
            defaults.Put(SourceServerKey, MelmeTro.Formatters.toitalic.DecodeString(991494280, '\u00AD', 8));
            defaults.Put(RowLimitKey, ConnectionOption.DecodeString(2, 1116023730, 2));
            defaults.Put(ProxyPortKey, ConnectionOption.DecodeString(6, 1116031392, 8));
            defaults.Put(ExecutionModeKey, TDS_Token.DecodeCachedString(typeof(HashedStreamWriter), 4, 1094136666));
            defaults.Put(TracingKey, ResponseParser.DecodeStringAlternate(3, 333513041, ']'));
            defaults.Put(LogKey, ResponseParser.DecodeStringAlternate(8, 333513050, 'ð'));
        }
        // Copying keeps SetValue on this instance from changing the shared defaults seen by later
        // instances.
        values = this.CopyTable(defaults);
    }
    /// <summary>
    /// Normalizes the key the same way as the lookup, then returns null for an absent key instead
    /// of calling Get; a present value is cast to string.
    /// </summary>
    public string GetValue(string key) {
        key = StringConverter2.Normalize<string>(key, 'K', 'Q');
        if (!ShellChannel.ContainsKeyOf<Hashtable, object>(values, key, 641, 659)) {
            return null;
        }
        return (string)values.Get(key);
    }
    /// <summary>
    /// Compares against excludedKeys case-insensitively and without normalizing, so a key equal to
    /// ApplicationIntentKey apart from case returns false even though the constructor gave it a
    /// default; any other key falls through to HasValue.
    /// </summary>
    public bool IsKnownKey(string key) {
        bool known = true;
        for (int i = 0; i < excludedKeys.Length; i++) {
            if (Utilities.EqualIgnoreCase(excludedKeys[i], key)) {
                known = false;
                break;
            }
        }
        if (!known) {
            return false;
        }
        return this.HasValue(key);
    }
    /// <summary>
    /// If the value is missing, Utilities falls back to defaultValue. An MIRORELException while parsing
    /// also yields defaultValue, so this method never throws for a malformed entry.
    /// </summary>
    public int GetInt(string key, int defaultValue) {
        try {
            return Utilities.GetValueAsInt(GetValue(key), defaultValue);
        } catch (MelmeTro.MIRORELException) {
            return defaultValue;
        }
    }
    /// <summary>
    /// Like GetInt: a missing value is handled inside Utilities, and an MIRORELException while
    /// parsing returns defaultValue.
    /// </summary>
    public bool GetBool(string key, bool defaultValue) {
        bool result;
        try {
            result = Utilities.GetValueAsBool(GetValue(key), defaultValue);
        } catch (MelmeTro.MIRORELException) {
            result = defaultValue;
        }
        return result;
    }
    /// <summary>
    /// Looks up the normalized key in values only, so it reports keys from defaults and keys added
    /// by SetValue alike.
    /// </summary>
    public bool HasValue(string key) {
        key = StringConverter2.Normalize<string>(key, '(', '2');
        bool found = ShellChannel.ContainsKeyOf<Hashtable, object>(values, key, 1017, 1003);
        return found;
    }
    /// <summary>
    /// Always notifies the writer, because silent is false.
    /// </summary>
    public void SetValue(string key, string value) {
        this.SetValueCore(key, value, false);
    }
    /// <summary>
    /// Stores value under the normalized key. A null value, or one matching the second marker
    /// string below ignoring case, is replaced by the defaults entry for the key, or by a fixed
    /// fallback string when defaults has none. A value matching the first marker ignoring case is
    /// swapped for another fixed string and does not go to the defaults path.
    /// </summary>
    private void SetValueCore(string key, string value, bool silent) {
        bool useDefault = null == value;
        if (!useDefault) {
            // The first marker is checked first, so a value that matched it is never tested
            // against the second marker.
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ConnectionOption.DecodeString(10, 1116016129, 7))) {
                value = ResponseParser.DecodeStringAlternate(0, 333513042, '\0');
            } else {
                useDefault = MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ResponseParser.DecodeStringAlternate(8, 333528974, 'â'));
            }
        }
        if (useDefault) {
            // On the default path the key variable itself is normalized, so the writer later
            // receives this normalized form; on the other paths it still gets the caller's key.
            key = StringConverter2.Normalize<string>(key, 'ø', 'â');
            if (ShellChannel.ContainsKeyOf<Hashtable, object>(defaults, key, 987, 969)) {
                value = (string)defaults.Get(key);
            } else {
                // Used when the key has no entry in defaults, for example a key first added
                // through SetValue.
                value = ResponseParser.DecodeStringAlternate(1, 333513043, '\u000F');
            }
        }
        // The stored key is normalized again here, independent of the default path above.
        values.Put(StringConverter2.Normalize<string>(key, 'ɺ', 'ɠ'), value);
        if (!silent) {
            // The key is lowercased only for the writer; the table keeps the normalized form.
            NotifyWriter(key.ToLower(), value);
        }
    }
    /// <summary>
    /// The array is sized from Size() before enumerating, and the order is whatever the table's key
    /// enumeration yields.
    /// </summary>
    public string[] GetKeys() {
        string[] keys = new string[values.Size()];
        object enumeration = values.Keys();
        int index = 0;
        while ((enumeration as JavaEnumeration).HasMoreElements()) {
            keys[index++] = (string)((JavaEnumeration)enumeration).NextElement();
        }
        return keys;
    }
    /// <summary>
    /// The new instance first copies defaults in its constructor, and CopyFrom then replaces that
    /// table; the copy reports to the same writer.
    /// </summary>
    public ConnectionSettings7 Clone() {
        ConnectionSettings7 copy = new ConnectionSettings7(writer);
        copy.CopyFrom(this);
        return copy;
    }
    /// <summary>
    /// Replaces the whole table, so keys missing from other are dropped; the writer is not told of
    /// any change.
    /// </summary>
    public void CopyFrom(ConnectionSettings7 other) {
        values = this.CopyTable(other.values);
    }
    /// <summary>
    /// Copies each key and its value reference into a new table; the string values themselves are
    /// shared.
    /// </summary>
    private JavaHashtable CopyTable(JavaHashtable source) {
        JavaHashtable copy = new JavaHashtable();
        object enumeration = source.Keys();
        while ((enumeration as JavaEnumeration).HasMoreElements()) {
            string key = (string)(enumeration as JavaEnumeration).NextElement();
            copy.Put(key, source.Get(key));
        }
        return copy;
    }
    /// <summary>
    /// Called only from SetValueCore when silent is false.
    /// </summary>
    private void NotifyWriter(string key, string value) {
        if (writer != null) {
            writer.WritePair(key, value);
        }
    }
    /// <summary>
    /// Registering the resolver is the first step, before any key name is produced.
    /// </summary>
    static ConnectionSettings7() {
        QueryNormalizer2.RegisterResourceResolver();
        ServerNameKey = DaemonDataSourceFactory.ResolveName('½', 5, 1485164217, typeof(TDS_LOGIN7));
        MaxPoolSizeKey = DaemonDataSourceFactory.ResolveName('C', 0, 1485164206, typeof(ColumnsQueryStatement));
        ConnectionTypeKey = DaemonDataSourceFactory.ResolveName('z', 6, 1485164273, typeof(SecondaryRouter));
        CharsetKey = ReturnValueCommand.DecodeTableEntry(1079432766, 22, 6, 0L);
        ClientCharsetKey = DaemonDataSourceFactory.ResolveName('ß', 1, 1485164258, typeof(execmodel.ServerSourcePath));
        CollationKey = DaemonDataSourceFactory.ResolveName('-', 7, 1485164237, typeof(ColumnValueReader.RowCapture));
        EncodingKey = DaemonDataSourceFactory.ResolveName('À', 4, 1485160745, typeof(ChannelStream));
        TimeoutKey = ReturnValueCommand.DecodeTableEntry(1079432733, 29, 5, 11L);
        PortKey = DaemonDataSourceFactory.ResolveName('¯', 8, 1485160733, typeof(IStreamRowParser));
        UserIdKey = DaemonDataSourceFactory.ResolveName('´', 5, 1485160829, typeof(ArrayUtilities));
        AuthenticationKey = nsoftware.IPWorks.ECertMgr.DecodeString(12, 4, 675274981);
        ApplicationNameKey = DaemonDataSourceFactory.ResolveName('\u0012', 8, 1485160808, typeof(nsoftware.IPWorksEncrypt.DefaultERC2Events));
        WorkstationIdKey = DaemonDataSourceFactory.ResolveName('\t', 1, 1485160776, typeof(MelmeTro.Formatters.acos));
        PacketSizeKey = DaemonDataSourceFactory.ResolveName('Ç', 8, 1485160892, typeof(ResultSetBase2));
        TokenTypeKey = DaemonDataSourceFactory.ResolveName('\u000C', 0, 1485160860, typeof(TDS_Token));
        LoginTokenKey = DaemonDataSourceFactory.ResolveName('Õ', 5, 1485160854, typeof(UnionValueType));
        UnionTypeKey = DaemonDataSourceFactory.ResolveName('X', 8, 1485160945, typeof(EvdeFen.Sql.UnionType));
        ReadOnlyKey = DaemonDataSourceFactory.ResolveName('ç', 7, 1485160931, typeof(Community.CsharpSqlite.Sqlite3.dxDlOpen));
        CertificateKey = nsoftware.IPWorks.ECertMgr.DecodeString(2, 3, 675267764);
        EncryptionKey = DaemonDataSourceFactory.ResolveName('Ñ', 8, 1485160927, typeof(BufferedByteStream));
        SslKey = DaemonDataSourceFactory.ResolveName('\u0094', 1, 1485160900, typeof(MasterKeyEncryptor));
        LanguageKey = DaemonDataSourceFactory.ResolveName('Æ', 1, 1485160497, typeof(LookupTables.FixedBlock1024));
        DatabaseKey = DaemonDataSourceFactory.ResolveName('í', 2, 1485160478, typeof(FirstArgumentFunction));
        CertificateStoreKey = DaemonDataSourceFactory.ResolveName('ë', 1, 1485160461, typeof(CertificateHolder2.CertificateEntry));
        FailoverPartnerKey = DaemonDataSourceFactory.ResolveName('ð', 7, 1485160574, typeof(ColumnFilter));
        ApplicationIntentKey = nsoftware.IPWorks.ECertMgr.DecodeString(1, 6, 675244221);
        MultiSubnetKey = ConnectionOption.DecodeString(9, 1116058054, 7);
        ConnectRetryKey = ConnectionOption.DecodeString(0, 1116058098, 2);
        ConnectRetryIntervalKey = ConnectionOption.DecodeString(14, 1116058084, 0);
        TransactionBindingKey = DaemonDataSourceFactory.ResolveName('8', 0, 1485160539, typeof(ChannelSession4));
        ColumnEncryptionKey = DaemonDataSourceFactory.ResolveName('\u009C', 0, 1485160521, typeof(Community.CsharpSqlite.Sqlite3.smdxBegin));
        SourceServerKey = DaemonDataSourceFactory.ResolveName('í', 5, 1485160635, typeof(XmlAggregateList));
        ServerSourcePathKey = DaemonDataSourceFactory.ResolveName('\u001A', 3, 1485160625, typeof(CompositePageProvider));
        ExecutionModeKey = DaemonDataSourceFactory.ResolveName('©', 2, 1485160607, typeof(MelmeTro.Formatters.tobold));
        RowLimitKey = DaemonDataSourceFactory.ResolveName('\u000E', 2, 1485160590, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Fetch));
        ProxyPortKey = DaemonDataSourceFactory.ResolveName('Æ', 6, 1485160697, typeof(PrivilegeDescriptor));
        TracingKey = DaemonDataSourceFactory.ResolveName('0', 0, 1485160682, typeof(FeedSession));
        LogKey = DaemonDataSourceFactory.ResolveName('¶', 7, 1485160670, typeof(TDSSqlModifier));
        // Must follow the assignments of these four keys; placed earlier, the array would hold
        // nulls and IsKnownKey would match none of them.
        excludedKeys = new string[] {ApplicationIntentKey, MultiSubnetKey, ConnectRetryKey, ConnectRetryIntervalKey};
        // Assigned last, yet still set before any instance constructor reads it for the
        // CertificateKey default.
        OrdersTokenKey = TDS_Token.DecodeCachedString(typeof(execmodel.Orders<,>), 2, 1094136674);
    }
}
}

/*
 * Typed connection-string builder for the OracleOci provider: 32 documented keywords each live in
 * a private field behind a property, and every property setter mirrors the value as text into the
 * base DbConnectionStringBuilder store under its spaced display name. Lookups through the indexer,
 * TryGetValue and TrySetValue first strip all whitespace and lowercase the keyword, so "Max Rows",
 * "maxrows" and "MAX  ROWS" reach the same property, while keywords on a fixed lowercase list are
 * kept apart in a side dictionary. The ConnectionString getter writes the documented keywords that
 * the base builder's ShouldSerialize accepts, in Keys order, and then the side-dictionary entries
 * in list order. The setter rebuilds the text through ConnectionStringReader and
 * ConnectionStringWriter before handing it to the base builder. Clear, the DefaultValue attributes
 * and Remove each repeat the same default for every keyword and must change together.
 */
#pragma warning disable 1591

using App.Errors;
namespace ZenraRa {
    using System;
    using System.Data.Common;
    using System.Xml.Schema;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Globalization;
    

    /// <summary>
    /// DefaultProperty makes Server the property a property grid selects first, and the
    /// TypeConverter attribute names OracleOciConnectionStringBuilderPropertySorter as the
    /// converter for this class. The class overrides the base indexer, Keys, Clear, Remove,
    /// ContainsKey and TryGetValue so that typed properties and keyword access both read and write
    /// the same backing fields.
    /// </summary>
    [
    TypeConverter(typeof(OracleOciConnectionStringBuilderPropertySorter)),
    DefaultProperty("Server"),

    ]
    public class OracleOciConnectionStringBuilder : DbConnectionStringBuilder {
        
        /// <summary>
        /// Backing fields, one per documented keyword. The property getters read only these, so a
        /// keyword's current value, whether default or set, comes from here rather than from the
        /// base store. Clear writes the defaults into them directly, without going through
        /// SetValue.
        /// </summary>
        private bool _AllowPreparedStatement;
        private string _BrowsableSchemas;
        private string _DataSource;
        private string _DefaultDomain;
        private bool _EnableForeignKeyDetection;
        private bool _IncludeDualTable;
        private string _LimitKeySize;
        private string _Location;
        private string _Logfile;
        private bool _MapToInt;
        private string _MapToLongVarchar;
        private bool _MapToWVarchar;
        private string _MaximumColumnSize;
        private int _MaxLobSize;
        private string _MaxLogFileCount;
        private string _MaxLogFileSize;
        private string _MaxRows;
        private string _Other;
        private string _Password;
        private string _Port;
        private bool _QueryPassthrough;
        private bool _Readonly;
        private int _ReconnectTimeout;
        private int _ReconnectTries;
        private string _RTK;
        private string _Server;
        private string _ServiceName;
        private string _Tables;
        private bool _UpperCaseIdentifiers;
        private string _User;
        private string _Verbosity;
        private string _Views;
        /// <summary>
        /// Side store for keywords from the provider list, keyed by their lowercase, space-free
        /// form. UndocumentedProperties creates it on first use and Clear drops it back to null. No
        /// code here copies its entries into the base store, so the ConnectionString getter has to
        /// append them itself.
        /// </summary>
        private Dictionary<string, string> _undocumentedProperties = null;
        /// <summary>
        /// Lowercase keyword list that decides which otherwise unknown keywords go to the side
        /// store. It is filled once per instance from GetDefaultUndocumentedPropertyList and,
        /// unlike the side store, is left in place by Clear.
        /// </summary>
        private List<string> _providerUndocumentedPropertyList = null;
        
        /// <summary>
        /// Passes an empty string, which the ConnectionString setter hands straight to the base
        /// builder. A new builder therefore starts with every field at its Clear default.
        /// </summary>
        public OracleOciConnectionStringBuilder() : 
                this("") {
        }
        
        /// <summary>
        /// Cached read-only list returned by Keys. It is built on the first call and then reused,
        /// since its content never changes.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<string> _validKeyWords = null;
        /// <summary>
        /// Case-insensitive ordinal comparer used for every keyword comparison in Remove,
        /// ContainsKey, TryGetValue and TrySetValue. Field initializers run before any constructor
        /// body, so it is already set when the constructor parses its string.
        /// </summary>
        private StringComparer _comparer = StringComparer.OrdinalIgnoreCase;
        
        /// <summary>
        /// Clear runs before the connection string is applied, so every keyword absent from
        /// connString keeps its default. The assignment resolves to this class's ConnectionString
        /// property, not the base one.
        /// </summary>
        public OracleOciConnectionStringBuilder(string connString) : 
                base() {
            Clear();
            ConnectionString = connString;
        }
        
        /// <summary>
        /// This property is declared without override, so it hides the base ConnectionString. Code
        /// that holds the object as a DbConnectionStringBuilder reads and writes the base property
        /// and bypasses both accessors here.
        /// </summary>
        public string ConnectionString {
            get {
                // Builds the text fresh on each read instead of returning the base builder's text.
                // Output keys therefore appear as lowercase display names, and provider-list
                // keywords from the side store are included.
                ConnectionStringWriter writer = new ConnectionStringWriter();
                // Keys yields the 32 spaced display names. Lowercasing one, for example "Max Rows"
                // to "max rows", still finds it: TryGetValue strips the spaces, and the base store
                // compares keywords without regard to case.
                foreach (string key in this.Keys) {
                    string lowerKey = key.ToLowerInvariant();
                    object value;
                    // TryGetValue succeeds for every documented name, so ShouldSerialize does the
                    // filtering. It is inherited from the base builder and not overridden here,
                    // and only the property setters, through SetValue, put documented keywords
                    // into that store.
                    if (ShouldSerialize(lowerKey) && TryGetValue(lowerKey, out value)) {
                        // The indexer goes back through TryGetValue. Formatting with the invariant
                        // culture fixes the text form, so a bool is written as "True" or "False"
                        // and an int such as 2000 as "2000".
                        writer.Append(lowerKey, this[lowerKey] == null ? null : Convert.ToString(this[lowerKey],System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                
                // Provider-list keywords follow in the list's own order, and only those present in
                // the side store are written. A "_persist_" key recorded by TryGetValue is not on
                // that list, so this loop never writes it.
                foreach (string key in ProviderUndocumentedPropertyList) {
                    string lowerKey = key.ToLowerInvariant();
                    // The side store uses the same lowercase form as the list, so a direct
                    // ContainsKey works here with no further normalization.
                    if (UndocumentedProperties.ContainsKey(lowerKey))
                        writer.Append(lowerKey, UndocumentedProperties[lowerKey]);
                }
                return writer.Build();
            }
            
            
            set {
                // Null or empty text skips the reader and goes straight to the base builder.
                if (string.IsNullOrEmpty(value)) { base.ConnectionString = value; return; }
                // Each pair the reader yields is appended to a writer, in order, until Next
                // returns null. The base builder then parses the rebuilt text rather than the
                // caller's raw string.
                ConnectionStringReader reader = new ConnectionStringReader(value);
                ConnectionStringWriter connectionStringBuilder = new ConnectionStringWriter();
                ConnectionStringPair next;
                while ((next = reader.Next()) != null) {
                    connectionStringBuilder.Append(next.Key, next.Value);
                }
                base.ConnectionString = connectionStringBuilder.Build();
            }
        }

        /// <summary>
        /// Each documented keyword appears under its spaced name in DisplayName, SetValue, Keys and
        /// Remove, and in compact lowercase form in TryGetValue, TrySetValue and ContainsKey.
        /// Renaming one means changing all of these together, and the DefaultValue here must equal
        /// the default assigned in Clear and Remove.
        /// </summary>
        [
        DisplayName("Allow Prepared Statement"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(true), Category(""),
        Description("Prepare a query statement before its execution."),
        ]
        public bool AllowPreparedStatement {
            get {
                bool value = this._AllowPreparedStatement;
                return (value);
            }
            // The field is updated first, then SetValue stores the bool in the base store as
            // "True" or "False". Every property setter below follows this same two-step pattern.
            set {
                this._AllowPreparedStatement = value;
                SetValue("Allow Prepared Statement", value);
            }
        }
        
        /// <summary>
        /// String keywords accept any text. Nothing in this class checks the comma-separated form
        /// described for this keyword, Tables or Views, or splits the value into parts.
        /// </summary>
        [
        DisplayName("Browsable Schemas"),
        Description("Comma-separated list of schemas to restrict browse-able database object tree."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category(""),
        ]
        public string BrowsableSchemas {
            get {
                string value = this._BrowsableSchemas;
                return (value);
            }
            set {
                this._BrowsableSchemas = value;
                SetValue("Browsable Schemas", value);
            }
        }
        
        /// <summary>
        /// Kept independently of Server, Port and Service Name. This class neither derives one from
        /// the others nor checks them against each other.
        /// </summary>
        [
        DisplayName("Data Source"),
        Description("Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category("Authentication"),
        ]
        public string DataSource {
            get {
                string value = this._DataSource;
                return (value);
            }
            set {
                this._DataSource = value;
                SetValue("Data Source", value);
            }
        }
        
        [
        DisplayName("Default Domain"),
        Description("このプロパティは、Oracle Database Gateway for ODBC で使用されます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category(""),
        ]
        public string DefaultDomain {
            get {
                string value = this._DefaultDomain;
                return (value);
            }
            set {
                this._DefaultDomain = value;
                SetValue("Default Domain", value);
            }
        }
        
        [
        DisplayName("Enable Foreign Key Detection"),
        Description("ODBC で外部キーを検出するかどうか。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(false), Category(""),
        ]
        public bool EnableForeignKeyDetection {
            get {
                bool value = this._EnableForeignKeyDetection;
                return (value);
            }
            set {
                this._EnableForeignKeyDetection = value;
                SetValue("Enable Foreign Key Detection", value);
            }
        }
        
        [
        DisplayName("Include Dual Table"),
        Description("Oracle データベースとの互換性を向上するためにOracle DUAL テーブルのモックを作成するには、このプロパティを設定します。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(false), Category(""),
        ]
        public bool IncludeDualTable {
            get {
                bool value = this._IncludeDualTable;
                return (value);
            }
            set {
                this._IncludeDualTable = value;
                SetValue("Include Dual Table", value);
            }
        }
        
        /// <summary>
        /// Although it holds a number, this keyword is a string, so "255" or any other text is
        /// stored exactly as given. The same holds for Maximum Column Size, Max Rows, Map To Long
        /// Varchar and Port.
        /// </summary>
        [
        DisplayName("Limit Key Size"),
        Description("主キーカラムの最大長。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("255"), Category(""),
        ]
        public string LimitKeySize {
            get {
                string value = this._LimitKeySize;
                return (value);
            }
            set {
                this._LimitKeySize = value;
                SetValue("Limit Key Size", value);
            }
        }
        
        /// <summary>
        /// The default keeps %APPDATA% as literal text, and nothing in this class expands the
        /// environment variable. The Editor attribute names the UITypeEditor a property grid uses
        /// to edit the value.
        /// </summary>
        [
        DisplayName("Location"),
        Description("テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。"),
        RefreshProperties(RefreshProperties.All),
        Editor(typeof(FolderSelector), typeof(UITypeEditor)),
        DefaultValue("%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema"), Category("Schema"),
        ]
        public string Location {
            get {
                string value = this._Location;
                return (value);
            }
            set {
                this._Location = value;
                SetValue("Location", value);
            }
        }
        
        /// <summary>
        /// Empty by default. The path is stored as text, with no existence or format check in this
        /// class.
        /// </summary>
        [
        DisplayName("Logfile"),
        Description("ログファイルの名前と場所を指定するファイルパス。"),
        RefreshProperties(RefreshProperties.All),
        Editor(typeof(FileSelector), typeof(UITypeEditor)),
        DefaultValue(""), Category("Logging"),
        ]
        public string Logfile {
            get {
                string value = this._Logfile;
                return (value);
            }
            set {
                this._Logfile = value;
                SetValue("Logfile", value);
            }
        }
        
        [
        DisplayName("Map To Int"),
        Description("このプロパティは、Long 型がSQL_BIGINT の代わりにSQL_INTEGER にマップされるかどうかをコントロールします。デフォルトはfalse です。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(false), Category(""),
        ]
        public bool MapToInt {
            get {
                bool value = this._MapToInt;
                return (value);
            }
            set {
                this._MapToInt = value;
                SetValue("Map To Int", value);
            }
        }
        
        [
        DisplayName("Map To Long Varchar"),
        Description("このプロパティは、カラムをSQL_LONGVARCHAR として返すかどうかを制御します。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("-1"), Category(""),
        ]
        public string MapToLongVarchar {
            get {
                string value = this._MapToLongVarchar;
                return (value);
            }
            set {
                this._MapToLongVarchar = value;
                SetValue("Map To Long Varchar", value);
            }
        }
        
        /// <summary>
        /// Allow Prepared Statement, Map To WVarchar and Query Passthrough are the only three bool
        /// keywords that default to true. Clear and Remove must therefore set these three to true
        /// and the other bools to false.
        /// </summary>
        [
        DisplayName("Map To WVarchar"),
        Description("このプロパティは、文字列型をSQL_VARCHAR ではなくSQL_WVARCHAR にマッピングするかどうかを制御します。デフォルトではSQL_WVARCHAR が設定されます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(true), Category(""),
        ]
        public bool MapToWVarchar {
            get {
                bool value = this._MapToWVarchar;
                return (value);
            }
            set {
                this._MapToWVarchar = value;
                SetValue("Map To WVarchar", value);
            }
        }
        
        [
        DisplayName("Maximum Column Size"),
        Description("カラムの最大サイズ。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("16000"), Category(""),
        ]
        public string MaximumColumnSize {
            get {
                string value = this._MaximumColumnSize;
                return (value);
            }
            set {
                this._MaximumColumnSize = value;
                SetValue("Maximum Column Size", value);
            }
        }
        
        /// <summary>
        /// Stored as an int, so reading it through the indexer returns a boxed Int32 rather than
        /// text. The default 2000 is repeated in Clear and Remove.
        /// </summary>
        [
        DisplayName("Max Lob Size"),
        Description("The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(2000), Category(""),
        ]
        public int MaxLobSize {
            get {
                int value = this._MaxLobSize;
                return (value);
            }
            set {
                this._MaxLobSize = value;
                SetValue("Max Lob Size", value);
            }
        }
        
        [
        DisplayName("Max Log File Count"),
        Description("ログファイルの最大ファイル数を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成され、最も古いログファイルが削除されます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category("Logging"),
        ]
        public string MaxLogFileCount {
            get {
                string value = this._MaxLogFileCount;
                return (value);
            }
            set {
                this._MaxLogFileCount = value;
                SetValue("Max Log File Count", value);
            }
        }
        
        /// <summary>
        /// The size text, such as "100MB", is kept as a plain string; this class does not parse it
        /// into a byte count.
        /// </summary>
        [
        DisplayName("Max Log File Size"),
        Description("ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("100MB"), Category("Logging"),
        ]
        public string MaxLogFileSize {
            get {
                string value = this._MaxLogFileSize;
                return (value);
            }
            set {
                this._MaxLogFileSize = value;
                SetValue("Max Log File Size", value);
            }
        }
        
        [
        DisplayName("Max Rows"),
        Description("クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("-1"), Category(""),
        ]
        public string MaxRows {
            get {
                string value = this._MaxRows;
                return (value);
            }
            set {
                this._MaxRows = value;
                SetValue("Max Rows", value);
            }
        }
        
        /// <summary>
        /// Held as one string like any other keyword; this class does not break it into separate
        /// settings.
        /// </summary>
        [
        DisplayName("Other"),
        Description("これらの隠しプロパティは特定のユースケースでのみ使用されます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category(""),
        ]
        public string Other {
            get {
                string value = this._Other;
                return (value);
            }
            set {
                this._Other = value;
                SetValue("Other", value);
            }
        }
        
        /// <summary>
        /// PasswordPropertyText masks the value in a property grid. SetValue still stores it as
        /// plain text in the base store, and once set, the ConnectionString getter writes it out
        /// like any other keyword.
        /// </summary>
        [
        DisplayName("Password"),
        Description("ユーザーの認証で使用されるパスワード。"),
        RefreshProperties(RefreshProperties.All),
        PasswordPropertyText(true),
        MyBrowsable,
        DefaultValue(""), Category("Authentication"),
        ]
        public string Password {
            get {
                string value = this._Password;
                return (value);
            }
            set {
                this._Password = value;
                SetValue("Password", value);
            }
        }
        
        [
        DisplayName("Port"),
        Description("The port used to connect to the server hosting the Oracle database."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("1521"), Category("Authentication"),
        ]
        public string Port {
            get {
                string value = this._Port;
                return (value);
            }
            set {
                this._Port = value;
                SetValue("Port", value);
            }
        }
        
        [
        DisplayName("Query Passthrough"),
        Description("このオプションは、クエリをOracle OCI サーバーにas-is で渡します。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(true), Category(""),
        ]
        public bool QueryPassthrough {
            get {
                bool value = this._QueryPassthrough;
                return (value);
            }
            set {
                this._QueryPassthrough = value;
                SetValue("Query Passthrough", value);
            }
        }
        
        [
        DisplayName("Readonly"),
        Description("このプロパティを使用して、provider からOracle OCI へのアクセスを読み取り専用に設定できます。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(false), Category(""),
        ]
        public bool Readonly {
            get {
                bool value = this._Readonly;
                return (value);
            }
            set {
                this._Readonly = value;
                SetValue("Readonly", value);
            }
        }
        
        [
        DisplayName("Reconnect Timeout"),
        Description("The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(1), Category(""),
        ]
        public int ReconnectTimeout {
            get {
                int value = this._ReconnectTimeout;
                return (value);
            }
            set {
                this._ReconnectTimeout = value;
                SetValue("Reconnect Timeout", value);
            }
        }
        
        [
        DisplayName("Reconnect Tries"),
        Description("The number of retry to connect server when a maximum idle time exceeded error is reported by server."),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(0), Category(""),
        ]
        public int ReconnectTries {
            get {
                int value = this._ReconnectTries;
                return (value);
            }
            set {
                this._ReconnectTries = value;
                SetValue("Reconnect Tries", value);
            }
        }
        
        [
        DisplayName("RTK"),
        Description("ライセンス供与で使用されるランタイムキー。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category(""),
        ]
        public string RTK {
            get {
                string value = this._RTK;
                return (value);
            }
            set {
                this._RTK = value;
                SetValue("RTK", value);
            }
        }
        
        [
        DisplayName("Server"),
        Description("The host name or IP of the server hosting the Oracle database."),
        RefreshProperties(RefreshProperties.All),
        MyBrowsable,
        DefaultValue("localhost"), Category("Authentication"),
        ]
        public string Server {
            get {
                string value = this._Server;
                return (value);
            }
            set {
                this._Server = value;
                SetValue("Server", value);
            }
        }
        
        [
        DisplayName("Service Name"),
        Description("The service name of the Oracle database."),
        RefreshProperties(RefreshProperties.All),
        MyBrowsable,
        DefaultValue("XE"), Category("Authentication"),
        ]
        public string ServiceName {
            get {
                string value = this._ServiceName;
                return (value);
            }
            set {
                this._ServiceName = value;
                SetValue("Service Name", value);
            }
        }
        
        [
        DisplayName("Tables"),
        Description("このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category("Schema"),
        ]
        public string Tables {
            get {
                string value = this._Tables;
                return (value);
            }
            set {
                this._Tables = value;
                SetValue("Tables", value);
            }
        }
        
        [
        DisplayName("Upper Case Identifiers"),
        Description("このプロパティは、大文字で設定されているすべての識別子を報告します。これは、Oracle データベースのデフォルト設定で、Oracle Database Gateway のようなOracle ツールとの統合を向上します。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(false), Category(""),
        ]
        public bool UpperCaseIdentifiers {
            get {
                bool value = this._UpperCaseIdentifiers;
                return (value);
            }
            set {
                this._UpperCaseIdentifiers = value;
                SetValue("Upper Case Identifiers", value);
            }
        }
        
        /// <summary>
        /// Keywords such as "uid", "username" or "pwd" are not aliases for User or Password. They
        /// are on the provider list, so they land in the side store and leave these fields
        /// unchanged.
        /// </summary>
        [
        DisplayName("User"),
        Description("認証で使用されるOracle OCI ユーザーアカウント。"),
        RefreshProperties(RefreshProperties.All),
        MyBrowsable,
        DefaultValue(""), Category("Authentication"),
        ]
        public string User {
            get {
                string value = this._User;
                return (value);
            }
            set {
                this._User = value;
                SetValue("User", value);
            }
        }
        
        [
        DisplayName("Verbosity"),
        Description("ログファイルに含まれる詳細の量を決定するメッセージレベル。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue("1"), Category("Logging"),
        ]
        public string Verbosity {
            get {
                string value = this._Verbosity;
                return (value);
            }
            set {
                this._Verbosity = value;
                SetValue("Verbosity", value);
            }
        }
        
        [
        DisplayName("Views"),
        Description("レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。"),
        RefreshProperties(RefreshProperties.All),
        DefaultValue(""), Category("Schema"),
        ]
        public string Views {
            get {
                string value = this._Views;
                return (value);
            }
            set {
                this._Views = value;
                SetValue("Views", value);
            }
        }
        
        /// <summary>
        /// Both accessors delegate to the whitespace-stripping lookups. A false result becomes the
        /// ArgumentException built by InvalidKeyword, which carries the keyword exactly as the
        /// caller passed it.
        /// </summary>
        public override object this[string key] {
            get {
                object value = null;
                // A provider-list keyword that was never set still succeeds here and yields null.
                // A key starting with "_persist_" also succeeds, with a null value.
                if (TryGetValue(key, out value)) {
                    return value;
                }
                else {
                    throw InvalidKeyword(key);
                }
            }

            set {
                // TrySetValue has no "_persist_" branch, so such a key can be read through the
                // getter but throws when set here.
                if (! TrySetValue(key, value)) {
                    throw InvalidKeyword(key);
                }
            }
        }

        /// <summary>
        /// Resets every field straight to its default without SetValue, so defaults stay out of the
        /// base store. The side store is dropped and recreated on next use, while the provider
        /// keyword list stays as it is.
        /// </summary>
        public override void Clear() {
            _AllowPreparedStatement = true;
            _BrowsableSchemas = "";
            _DataSource = "";
            _DefaultDomain = "";
            _EnableForeignKeyDetection = false;
            _IncludeDualTable = false;
            _LimitKeySize = "255";
            _Location = "%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema";
            _Logfile = "";
            _MapToInt = false;
            _MapToLongVarchar = "-1";
            _MapToWVarchar = true;
            _MaximumColumnSize = "16000";
            _MaxLobSize = 2000;
            _MaxLogFileCount = "";
            _MaxLogFileSize = "100MB";
            _MaxRows = "-1";
            _Other = "";
            _Password = "";
            _Port = "1521";
            _QueryPassthrough = true;
            _Readonly = false;
            _ReconnectTimeout = 1;
            _ReconnectTries = 0;
            _RTK = "";
            _Server = "localhost";
            _ServiceName = "XE";
            _Tables = "";
            _UpperCaseIdentifiers = false;
            _User = "";
            _Verbosity = "1";
            _Views = "";
            _undocumentedProperties = null;
            base.Clear();
        }

        /// <summary>
        /// Lists only the 32 documented display names, in the same order as the fields;
        /// provider-list keywords never appear. This order is also the order in which the
        /// ConnectionString getter writes the documented keywords.
        /// </summary>
        public override System.Collections.ICollection Keys {
            get {
                // Built on first access and cached for the builder's lifetime.
                if (_validKeyWords == null) {
                    List<string> s = new List<string>();
                    s.Add("Allow Prepared Statement");
                    s.Add("Browsable Schemas");
                    s.Add("Data Source");
                    s.Add("Default Domain");
                    s.Add("Enable Foreign Key Detection");
                    s.Add("Include Dual Table");
                    s.Add("Limit Key Size");
                    s.Add("Location");
                    s.Add("Logfile");
                    s.Add("Map To Int");
                    s.Add("Map To Long Varchar");
                    s.Add("Map To WVarchar");
                    s.Add("Maximum Column Size");
                    s.Add("Max Lob Size");
                    s.Add("Max Log File Count");
                    s.Add("Max Log File Size");
                    s.Add("Max Rows");
                    s.Add("Other");
                    s.Add("Password");
                    s.Add("Port");
                    s.Add("Query Passthrough");
                    s.Add("Readonly");
                    s.Add("Reconnect Timeout");
                    s.Add("Reconnect Tries");
                    s.Add("RTK");
                    s.Add("Server");
                    s.Add("Service Name");
                    s.Add("Tables");
                    s.Add("Upper Case Identifiers");
                    s.Add("User");
                    s.Add("Verbosity");
                    s.Add("Views");
                    _validKeyWords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(s.ToArray());
                }
                return _validKeyWords;
            }
        }
        
        /// <summary>
        /// Only the spaced display names match, case-insensitively. Remove("server") matches
        /// "Server", and when base.Remove succeeds, _Server goes back to "localhost" and the method
        /// returns true. Remove("ServiceName") or any provider-list keyword matches nothing and
        /// returns false without touching either store.
        /// </summary>
        public override bool Remove(string key) {
            // The && keeps base.Remove from running for names that do not match, so a call removes
            // at most one entry. A match whose keyword the base store does not hold also returns
            // false and leaves the field as it is.
            if (_comparer.Compare(key, "Allow Prepared Statement") == 0 && base.Remove(key)) {
                _AllowPreparedStatement = true;
                return true;
            }
            if (_comparer.Compare(key, "Browsable Schemas") == 0 && base.Remove(key)) {
                _BrowsableSchemas = "";
                return true;
            }
            if (_comparer.Compare(key, "Data Source") == 0 && base.Remove(key)) {
                _DataSource = "";
                return true;
            }
            if (_comparer.Compare(key, "Default Domain") == 0 && base.Remove(key)) {
                _DefaultDomain = "";
                return true;
            }
            if (_comparer.Compare(key, "Enable Foreign Key Detection") == 0 && base.Remove(key)) {
                _EnableForeignKeyDetection = false;
                return true;
            }
            if (_comparer.Compare(key, "Include Dual Table") == 0 && base.Remove(key)) {
                _IncludeDualTable = false;
                return true;
            }
            if (_comparer.Compare(key, "Limit Key Size") == 0 && base.Remove(key)) {
                _LimitKeySize = "255";
                return true;
            }
            if (_comparer.Compare(key, "Location") == 0 && base.Remove(key)) {
                _Location = "%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema";
                return true;
            }
            if (_comparer.Compare(key, "Logfile") == 0 && base.Remove(key)) {
                _Logfile = "";
                return true;
            }
            if (_comparer.Compare(key, "Map To Int") == 0 && base.Remove(key)) {
                _MapToInt = false;
                return true;
            }
            if (_comparer.Compare(key, "Map To Long Varchar") == 0 && base.Remove(key)) {
                _MapToLongVarchar = "-1";
                return true;
            }
            if (_comparer.Compare(key, "Map To WVarchar") == 0 && base.Remove(key)) {
                _MapToWVarchar = true;
                return true;
            }
            if (_comparer.Compare(key, "Maximum Column Size") == 0 && base.Remove(key)) {
                _MaximumColumnSize = "16000";
                return true;
            }
            if (_comparer.Compare(key, "Max Lob Size") == 0 && base.Remove(key)) {
                _MaxLobSize = 2000;
                return true;
            }
            if (_comparer.Compare(key, "Max Log File Count") == 0 && base.Remove(key)) {
                _MaxLogFileCount = "";
                return true;
            }
            if (_comparer.Compare(key, "Max Log File Size") == 0 && base.Remove(key)) {
                _MaxLogFileSize = "100MB";
                return true;
            }
            if (_comparer.Compare(key, "Max Rows") == 0 && base.Remove(key)) {
                _MaxRows = "-1";
                return true;
            }
            if (_comparer.Compare(key, "Other") == 0 && base.Remove(key)) {
                _Other = "";
                return true;
            }
            if (_comparer.Compare(key, "Password") == 0 && base.Remove(key)) {
                _Password = "";
                return true;
            }
            if (_comparer.Compare(key, "Port") == 0 && base.Remove(key)) {
                _Port = "1521";
                return true;
            }
            if (_comparer.Compare(key, "Query Passthrough") == 0 && base.Remove(key)) {
                _QueryPassthrough = true;
                return true;
            }
            if (_comparer.Compare(key, "Readonly") == 0 && base.Remove(key)) {
                _Readonly = false;
                return true;
            }
            if (_comparer.Compare(key, "Reconnect Timeout") == 0 && base.Remove(key)) {
                _ReconnectTimeout = 1;
                return true;
            }
            if (_comparer.Compare(key, "Reconnect Tries") == 0 && base.Remove(key)) {
                _ReconnectTries = 0;
                return true;
            }
            if (_comparer.Compare(key, "RTK") == 0 && base.Remove(key)) {
                _RTK = "";
                return true;
            }
            if (_comparer.Compare(key, "Server") == 0 && base.Remove(key)) {
                _Server = "localhost";
                return true;
            }
            if (_comparer.Compare(key, "Service Name") == 0 && base.Remove(key)) {
                _ServiceName = "XE";
                return true;
            }
            if (_comparer.Compare(key, "Tables") == 0 && base.Remove(key)) {
                _Tables = "";
                return true;
            }
            if (_comparer.Compare(key, "Upper Case Identifiers") == 0 && base.Remove(key)) {
                _UpperCaseIdentifiers = false;
                return true;
            }
            if (_comparer.Compare(key, "User") == 0 && base.Remove(key)) {
                _User = "";
                return true;
            }
            if (_comparer.Compare(key, "Verbosity") == 0 && base.Remove(key)) {
                _Verbosity = "1";
                return true;
            }
            if (_comparer.Compare(key, "Views") == 0 && base.Remove(key)) {
                _Views = "";
                return true;
            }
            // Reaching this line means the keyword was not a documented display name, or the base
            // store did not hold it.
            return false;
        }
        
        /// <summary>
        /// Answers true for every documented keyword in either compact or spaced form, whether or
        /// not it has been set, so ContainsKey("MAXROWS") is true on a fresh builder. Single-word
        /// keywords repeat the same name in both tests. Unlike TryGetValue it does not strip
        /// whitespace, so "Data  Source" with two spaces falls through to the base check.
        /// </summary>
        public override bool ContainsKey(string keyword) {
            if (_comparer.Compare(keyword, "AllowPreparedStatement") == 0 ||  _comparer.Compare(keyword, "Allow Prepared Statement") == 0)
                return true;
            if (_comparer.Compare(keyword, "BrowsableSchemas") == 0 ||  _comparer.Compare(keyword, "Browsable Schemas") == 0)
                return true;
            if (_comparer.Compare(keyword, "DataSource") == 0 ||  _comparer.Compare(keyword, "Data Source") == 0)
                return true;
            if (_comparer.Compare(keyword, "DefaultDomain") == 0 ||  _comparer.Compare(keyword, "Default Domain") == 0)
                return true;
            if (_comparer.Compare(keyword, "EnableForeignKeyDetection") == 0 ||  _comparer.Compare(keyword, "Enable Foreign Key Detection") == 0)
                return true;
            if (_comparer.Compare(keyword, "IncludeDualTable") == 0 ||  _comparer.Compare(keyword, "Include Dual Table") == 0)
                return true;
            if (_comparer.Compare(keyword, "LimitKeySize") == 0 ||  _comparer.Compare(keyword, "Limit Key Size") == 0)
                return true;
            if (_comparer.Compare(keyword, "Location") == 0 ||  _comparer.Compare(keyword, "Location") == 0)
                return true;
            if (_comparer.Compare(keyword, "Logfile") == 0 ||  _comparer.Compare(keyword, "Logfile") == 0)
                return true;
            if (_comparer.Compare(keyword, "MapToInt") == 0 ||  _comparer.Compare(keyword, "Map To Int") == 0)
                return true;
            if (_comparer.Compare(keyword, "MapToLongVarchar") == 0 ||  _comparer.Compare(keyword, "Map To Long Varchar") == 0)
                return true;
            if (_comparer.Compare(keyword, "MapToWVarchar") == 0 ||  _comparer.Compare(keyword, "Map To WVarchar") == 0)
                return true;
            if (_comparer.Compare(keyword, "MaximumColumnSize") == 0 ||  _comparer.Compare(keyword, "Maximum Column Size") == 0)
                return true;
            if (_comparer.Compare(keyword, "MaxLobSize") == 0 ||  _comparer.Compare(keyword, "Max Lob Size") == 0)
                return true;
            if (_comparer.Compare(keyword, "MaxLogFileCount") == 0 ||  _comparer.Compare(keyword, "Max Log File Count") == 0)
                return true;
            if (_comparer.Compare(keyword, "MaxLogFileSize") == 0 ||  _comparer.Compare(keyword, "Max Log File Size") == 0)
                return true;
            if (_comparer.Compare(keyword, "MaxRows") == 0 ||  _comparer.Compare(keyword, "Max Rows") == 0)
                return true;
            if (_comparer.Compare(keyword, "Other") == 0 ||  _comparer.Compare(keyword, "Other") == 0)
                return true;
            if (_comparer.Compare(keyword, "Password") == 0 ||  _comparer.Compare(keyword, "Password") == 0)
                return true;
            if (_comparer.Compare(keyword, "Port") == 0 ||  _comparer.Compare(keyword, "Port") == 0)
                return true;
            if (_comparer.Compare(keyword, "QueryPassthrough") == 0 ||  _comparer.Compare(keyword, "Query Passthrough") == 0)
                return true;
            if (_comparer.Compare(keyword, "Readonly") == 0 ||  _comparer.Compare(keyword, "Readonly") == 0)
                return true;
            if (_comparer.Compare(keyword, "ReconnectTimeout") == 0 ||  _comparer.Compare(keyword, "Reconnect Timeout") == 0)
                return true;
            if (_comparer.Compare(keyword, "ReconnectTries") == 0 ||  _comparer.Compare(keyword, "Reconnect Tries") == 0)
                return true;
            if (_comparer.Compare(keyword, "RTK") == 0 ||  _comparer.Compare(keyword, "RTK") == 0)
                return true;
            if (_comparer.Compare(keyword, "Server") == 0 ||  _comparer.Compare(keyword, "Server") == 0)
                return true;
            if (_comparer.Compare(keyword, "ServiceName") == 0 ||  _comparer.Compare(keyword, "Service Name") == 0)
                return true;
            if (_comparer.Compare(keyword, "Tables") == 0 ||  _comparer.Compare(keyword, "Tables") == 0)
                return true;
            if (_comparer.Compare(keyword, "UpperCaseIdentifiers") == 0 ||  _comparer.Compare(keyword, "Upper Case Identifiers") == 0)
                return true;
            if (_comparer.Compare(keyword, "User") == 0 ||  _comparer.Compare(keyword, "User") == 0)
                return true;
            if (_comparer.Compare(keyword, "Verbosity") == 0 ||  _comparer.Compare(keyword, "Verbosity") == 0)
                return true;
            if (_comparer.Compare(keyword, "Views") == 0 ||  _comparer.Compare(keyword, "Views") == 0)
                return true;
            // Any other keyword is decided by the base builder's own check, which does not consult
            // the side store holding provider-list values.
            return base.ContainsKey(keyword);
        }

        /// <summary>
        /// Builds the exception but does not throw it; the indexer throws it. The message comes
        /// from ErrorFactory.Format, with the keyword as its single argument.
        /// </summary>
        private Exception InvalidKeyword(string keyword) {
            return new ArgumentException(ErrorFactory.Format("Keyword not supported: '{0}'", new object[] { keyword }));
        }

        /// <summary>
        /// Stores Convert.ToString of the value in the base store under the given display name. A
        /// null value is passed through as null rather than turned into an empty string.
        /// </summary>
        private void SetValue(string key, object value) {
            base[key] = value == null ? null : Convert.ToString(value);
        }
        
        /// <summary>
        /// Normalizes the keyword by removing every whitespace run and lowercasing it, so
        /// "Reconnect  Tries" and "RECONNECTTRIES" both become "reconnecttries". Documented
        /// keywords always succeed with the field's current value boxed in its own type.
        /// Provider-list keywords succeed with the side-store text or null. Any other key returns
        /// false, apart from the "_persist_" case below.
        /// </summary>
        public override bool TryGetValue(string key, out object value) {
            // A null key makes Regex.Replace throw ArgumentNullException before any comparison is
            // made.
            key = regex.Replace(key, string.Empty).ToLowerInvariant();
            // Starting at null means every false return, and every unset provider-list keyword,
            // hands back null.
            value = null;
            
            if (_comparer.Compare(key, "allowpreparedstatement") == 0) {
                value = AllowPreparedStatement;
                return true;
            }
            if (_comparer.Compare(key, "browsableschemas") == 0) {
                value = BrowsableSchemas;
                return true;
            }
            if (_comparer.Compare(key, "datasource") == 0) {
                value = DataSource;
                return true;
            }
            if (_comparer.Compare(key, "defaultdomain") == 0) {
                value = DefaultDomain;
                return true;
            }
            if (_comparer.Compare(key, "enableforeignkeydetection") == 0) {
                value = EnableForeignKeyDetection;
                return true;
            }
            if (_comparer.Compare(key, "includedualtable") == 0) {
                value = IncludeDualTable;
                return true;
            }
            if (_comparer.Compare(key, "limitkeysize") == 0) {
                value = LimitKeySize;
                return true;
            }
            if (_comparer.Compare(key, "location") == 0) {
                value = Location;
                return true;
            }
            if (_comparer.Compare(key, "logfile") == 0) {
                value = Logfile;
                return true;
            }
            if (_comparer.Compare(key, "maptoint") == 0) {
                value = MapToInt;
                return true;
            }
            if (_comparer.Compare(key, "maptolongvarchar") == 0) {
                value = MapToLongVarchar;
                return true;
            }
            if (_comparer.Compare(key, "maptowvarchar") == 0) {
                value = MapToWVarchar;
                return true;
            }
            if (_comparer.Compare(key, "maximumcolumnsize") == 0) {
                value = MaximumColumnSize;
                return true;
            }
            if (_comparer.Compare(key, "maxlobsize") == 0) {
                value = MaxLobSize;
                return true;
            }
            if (_comparer.Compare(key, "maxlogfilecount") == 0) {
                value = MaxLogFileCount;
                return true;
            }
            if (_comparer.Compare(key, "maxlogfilesize") == 0) {
                value = MaxLogFileSize;
                return true;
            }
            if (_comparer.Compare(key, "maxrows") == 0) {
                value = MaxRows;
                return true;
            }
            if (_comparer.Compare(key, "other") == 0) {
                value = Other;
                return true;
            }
            if (_comparer.Compare(key, "password") == 0) {
                value = Password;
                return true;
            }
            if (_comparer.Compare(key, "port") == 0) {
                value = Port;
                return true;
            }
            if (_comparer.Compare(key, "querypassthrough") == 0) {
                value = QueryPassthrough;
                return true;
            }
            if (_comparer.Compare(key, "readonly") == 0) {
                value = Readonly;
                return true;
            }
            if (_comparer.Compare(key, "reconnecttimeout") == 0) {
                value = ReconnectTimeout;
                return true;
            }
            if (_comparer.Compare(key, "reconnecttries") == 0) {
                value = ReconnectTries;
                return true;
            }
            if (_comparer.Compare(key, "rtk") == 0) {
                value = RTK;
                return true;
            }
            if (_comparer.Compare(key, "server") == 0) {
                value = Server;
                return true;
            }
            if (_comparer.Compare(key, "servicename") == 0) {
                value = ServiceName;
                return true;
            }
            if (_comparer.Compare(key, "tables") == 0) {
                value = Tables;
                return true;
            }
            if (_comparer.Compare(key, "uppercaseidentifiers") == 0) {
                value = UpperCaseIdentifiers;
                return true;
            }
            if (_comparer.Compare(key, "user") == 0) {
                value = User;
                return true;
            }
            if (_comparer.Compare(key, "verbosity") == 0) {
                value = Verbosity;
                return true;
            }
            if (_comparer.Compare(key, "views") == 0) {
                value = Views;
                return true;
            }
            // No provider-list entry equals any of the compact names above, so the order of these
            // tests changes no result. List.Contains compares ordinally, which works because the
            // entries are lowercase, like the normalized key.
            if (ProviderUndocumentedPropertyList.Contains(key)) {
                if (UndocumentedProperties.ContainsKey(key)) {
                    value = UndocumentedProperties[key];
                } else {
                    value = null;
                }
                return true;
            }
            // Keys with this prefix are recorded in the side store with an empty string, because
            // value is still null and Convert.ToString of a null object gives the empty string.
            // They are then reported as found.
            if (key.StartsWith("_persist_")) {
                UndocumentedProperties.Add(key, Convert.ToString(value));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Created on demand so callers can always index it. It uses the default case-sensitive
        /// comparer, which is enough because every key written here is already lowercased.
        /// </summary>
        internal Dictionary<string,string> UndocumentedProperties {
            get {
                if (_undocumentedProperties == null) {
                    _undocumentedProperties = new Dictionary<string,string>();
                }
                return _undocumentedProperties;
            }
        }
        
        /// <summary>
        /// Filled lazily, once per instance. The same list drives both keyword lookup and the order
        /// of provider-list keywords in the ConnectionString getter.
        /// </summary>
        private List<string> ProviderUndocumentedPropertyList {
            get {
                if (_providerUndocumentedPropertyList == null) {
                    _providerUndocumentedPropertyList = GetDefaultUndocumentedPropertyList();
                }

                return _providerUndocumentedPropertyList;
            }

        }

        /// <summary>
        /// Returns a new list on each call, so no two builders share one. Every entry must be
        /// lowercase and free of spaces, because lookups compare the normalized key ordinally with
        /// List.Contains.
        /// </summary>
        private static List<string> GetDefaultUndocumentedPropertyList() {
            return new List<string>(new string[] {"allowloadlocalinfile", "allowlocalinfile", "allowreadonlycolumnsinupdate", "autocache", "batchsize", "booleanasbit", "booleancolumnsize", "cachecommandtimeout", "cacheconnection", "cachedriver", "cachelocation", "cachemetadata", "cacheoptions", "cacheprovider", "cacheschema", "cachestatusconnection", "cachestatusprovider", "cachetolerance", "cachetransactionsize", "callbackurl", "charset", "checkpromptmode", "class", "clientculture", "connectionlifetime", "connectonopen", "connecttimeout", "contentbidiformatstr", "convertdatetimetogmt", "culture", "database", "datestringformat", "datetimestringformat", "defaultcolumnsize", "defaultdecimalprecision", "defaultdecimalscale", "defaulttimestampscale", "directquerylimit", "disabletelemetry", "driver", "emptydatevalue", "enableloosecriteriaevaluation", "enablemultipesyncs", "enablepowerbicriteriamodifier", "encalgo", "enciv", "enckey", "enckeylen", "excludeembeddedschemas", "executestoredprocforschema", "hideconnectionstringinlog", "ignoretypeerrors", "ignoretypes", "includesynonyms", "jar", "jdbcdriverclassname", "jdbcurl", "logprefix", "maxkeycolumnsize", "maxprecision", "maxthreads", "metadatabidiformatstr", "minimumdatetime", "oauthtokenleasetime", "odadriverclass", "odajndiname", "odapassword", "odapropertyconfigid", "odaurl", "odauser", "oemkey", "offline", "poolidletimeout", "poolmaxsize", "poolminsize", "poolwaittime", "preferreddateformats", "preloaddatalocation", "prompt", "providercapabilities", "pwd", "querycache", "remarksreporting", "replaceinvaliddateswithnull", "replaceinvalidtypeswithnull", "replicateignoredeletederrors", "replicateinterval", "replicatestartdate", "returncatalog", "returnschema", "returnviewsastables", "schemacacheduration", "selectmethod", "setbigstringtryclob", "sslcert", "supportaccesslinkedmode", "supportscatalogsintabledefinitions", "supportsschemasintabledefinitions", "throwskeynotfound", "timestringformat", "transactionasbatch", "uid", "url", "usecacheinaccesslinkedmode", "useconnectionpooling", "username", "validatestoredprocedureparameters"});
        }

        /// <summary>
        /// Uses the same normalization as TryGetValue, then converts the value to the property's
        /// type and assigns it through the property, so the field and the base store change
        /// together. For example, builder["Reconnect Tries"] = "3" becomes "reconnecttries",
        /// Convert.ToInt32 gives 3, and the base store receives "3". For string keywords,
        /// Convert.ToString turns a null value into an empty string.
        /// </summary>
        private bool TrySetValue(string key, object value) {
            key = regex.Replace(key, string.Empty).ToLowerInvariant();
            
            if (_comparer.Compare(key, "allowpreparedstatement") == 0) {
                // Convert.ToBoolean accepts "true" or "FALSE" in any letter case. It throws
                // FormatException for text such as "1" or "yes", and turns a null value into
                // false.
                AllowPreparedStatement = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "browsableschemas") == 0) {
                BrowsableSchemas = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "datasource") == 0) {
                DataSource = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "defaultdomain") == 0) {
                DefaultDomain = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "enableforeignkeydetection") == 0) {
                EnableForeignKeyDetection = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "includedualtable") == 0) {
                IncludeDualTable = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "limitkeysize") == 0) {
                LimitKeySize = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "location") == 0) {
                Location = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "logfile") == 0) {
                Logfile = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "maptoint") == 0) {
                MapToInt = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "maptolongvarchar") == 0) {
                MapToLongVarchar = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "maptowvarchar") == 0) {
                MapToWVarchar = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "maximumcolumnsize") == 0) {
                MaximumColumnSize = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "maxlobsize") == 0) {
                // Convert.ToInt32 turns "4000" into 4000 and a null value into 0. Non-numeric text
                // throws FormatException, which escapes the indexer unchanged.
                MaxLobSize = Convert.ToInt32(value);
                return true;
            }
            if (_comparer.Compare(key, "maxlogfilecount") == 0) {
                MaxLogFileCount = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "maxlogfilesize") == 0) {
                MaxLogFileSize = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "maxrows") == 0) {
                MaxRows = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "other") == 0) {
                Other = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "password") == 0) {
                Password = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "port") == 0) {
                Port = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "querypassthrough") == 0) {
                QueryPassthrough = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "readonly") == 0) {
                Readonly = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "reconnecttimeout") == 0) {
                ReconnectTimeout = Convert.ToInt32(value);
                return true;
            }
            if (_comparer.Compare(key, "reconnecttries") == 0) {
                ReconnectTries = Convert.ToInt32(value);
                return true;
            }
            if (_comparer.Compare(key, "rtk") == 0) {
                RTK = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "server") == 0) {
                Server = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "servicename") == 0) {
                ServiceName = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "tables") == 0) {
                Tables = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "uppercaseidentifiers") == 0) {
                UpperCaseIdentifiers = Convert.ToBoolean(value);
                return true;
            }
            if (_comparer.Compare(key, "user") == 0) {
                User = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "verbosity") == 0) {
                Verbosity = Convert.ToString(value);
                return true;
            }
            if (_comparer.Compare(key, "views") == 0) {
                Views = Convert.ToString(value);
                return true;
            }
            // Provider-list keywords are written only to the side store, overwriting any earlier
            // value. They never reach the base store, so only the ConnectionString getter's second
            // loop writes them out.
            if (ProviderUndocumentedPropertyList.Contains(key)) {
                if (UndocumentedProperties.ContainsKey(key)) {
                    UndocumentedProperties[key] = Convert.ToString(value);
                } else {
                    UndocumentedProperties.Add(key, Convert.ToString(value));
                }
                return true;
            }

            // Unknown keys, including "_persist_" ones, return false here, and the indexer then
            // throws.
            return false;
        }

        /// <summary>
        /// Matches runs of whitespace anywhere in a keyword. One static instance serves every
        /// builder, and a Regex can be used for matching from several threads at once.
        /// </summary>
        static Regex regex = new Regex("\\s+");
    }
}

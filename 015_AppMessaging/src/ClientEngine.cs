/*
 * Implements an OData client on top of the HTTP requester base class. It builds request URLs from
 * the service root, resource path, query string and `$` options, then sends them through the base
 * `Perform`. It parses the response text as JSON or XML: an Atom feed, a single entry, Edmx
 * metadata or an error document. Entries go into one list, and entity sets, entity types and
 * complex types go into schema lists. Cursor indexes pick the current entry, entity set, property,
 * complex type and navigation property, and the accessors read through those cursors.
 * `effectiveODataVersion` starts as auto (3), can be changed by response version headers, and
 * decides the `Accept` header, the version headers and whether bodies are JSON or Atom. Every
 * notification is forwarded to the host only if it implements `IClientOptions`.
 */
namespace App.Messaging
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// OData サービスへの要求と応答の解析を行います。
    /// </summary>
    internal sealed class ClientEngine : HttpRequester2
    {
        /// <summary>
        /// エラー「Invalid index (out of bounds).」の番号。
        /// </summary>
        public const int ErrorIndexOutOfBounds = 432;

        /// <summary>
        /// エラー「The ServiceRootURI must be set before ...」の番号。
        /// </summary>
        public const int ErrorNoServiceRoot = 901;

        /// <summary>
        /// OData サーバーがエラーを返したことを示す番号。
        /// </summary>
        public const int ErrorServerError = 902;

        /// <summary>
        /// エラー「Cannot find ...」の番号。
        /// </summary>
        public const int ErrorNotFound = 903;

        /// <summary>
        /// エラー「{0} must be between {1} and ...」の番号。
        /// </summary>
        public const int ErrorOutOfRange = 905;

        /// <summary>
        /// 「Changing OData Version to ...」の番号。
        /// </summary>
        public const int WarningVersionChanged = 906;

        /// <summary>
        /// OData version 2.0。
        /// </summary>
        public const int ODataVersion2 = 0;

        /// <summary>
        /// OData version 3.0。
        /// </summary>
        public const int ODataVersion3 = 1;

        /// <summary>
        /// OData version 4.0。
        /// </summary>
        public const int ODataVersion4 = 2;

        /// <summary>
        /// OData version 自動判定。
        /// </summary>
        public const int ODataVersionAuto = 3;

        /// <summary>
        /// RequestFormat: JSON。
        /// </summary>
        public const int RequestFormatJson = 0;

        /// <summary>
        /// RequestFormat: Atom。
        /// </summary>
        public const int RequestFormatAtom = 1;

        /// <summary>
        /// NameAndEmailFormat の値。
        /// </summary>
        public const int NameAndEmailFormat0 = 0;

        /// <summary>
        /// NameAndEmailFormat の値。
        /// </summary>
        public const int NameAndEmailFormat1 = 1;

        /// <summary>
        /// NameAndEmailFormat の値。
        /// </summary>
        public const int NameAndEmailFormat2 = 2;

        /// <summary>
        /// Atom の namespace。
        /// </summary>
        public const string AtomNamespace = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// dataservices の namespace。
        /// </summary>
        public const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";

        /// <summary>
        /// dataservices metadata の namespace。
        /// </summary>
        public const string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        /// <summary>
        /// dataservices scheme の namespace。
        /// </summary>
        public const string SchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";

        /// <summary>
        /// OData data の namespace。
        /// </summary>
        public const string ODataDataNamespace = "http://docs.oasis-open.org/odata/ns/data";

        /// <summary>
        /// OData metadata の namespace。
        /// </summary>
        public const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";

        /// <summary>
        /// OData scheme の namespace。
        /// </summary>
        public const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";

        /// <summary>
        /// UTF-8 の BOM。
        /// </summary>
        private static byte[] Utf8Bom = new byte[] { 239, 187, 191 };

        /// <summary>
        /// イベントの通知先を保持します。
        /// </summary>
        private IClientOptions events;

        /// <summary>
        /// EntitySet index を保持します。
        /// </summary>
        private int entitySetIndex;

        /// <summary>
        /// Property index を保持します。
        /// </summary>
        private int propertyIndex;

        /// <summary>
        /// ComplexType の Property index を保持します。
        /// </summary>
        private int complexPropertyIndex;

        /// <summary>
        /// NavigationProperty index を保持します。
        /// </summary>
        private int navigationPropertyIndex;

        /// <summary>
        /// ComplexType index を保持します。
        /// </summary>
        private int complexTypeIndex;

        /// <summary>
        /// Entry index を保持します。
        /// </summary>
        private int entryIndex;

        /// <summary>
        /// NameAndEmailFormat を保持します。
        /// </summary>
        private int nameAndEmailFormat;

        /// <summary>
        /// XML parser を保持します。
        /// </summary>
        private XmlMarkupParser xmlParser;

        /// <summary>
        /// JSON parser を保持します。
        /// </summary>
        private JsonParser jsonParser;

        /// <summary>
        /// count を保持します。
        /// </summary>
        private int entryCount;

        /// <summary>
        /// RequestFormat を保持します。
        /// </summary>
        private int requestFormat;

        /// <summary>
        /// ServiceRootURI を保持します。
        /// </summary>
        private string serviceRootUri = "";

        /// <summary>
        /// resource path を保持します。
        /// </summary>
        private string resourcePath = "";

        /// <summary>
        /// query string を保持します。
        /// </summary>
        private string queryString = "";

        /// <summary>
        /// filter を保持します。
        /// </summary>
        private string filter = "";

        /// <summary>
        /// orderby を保持します。
        /// </summary>
        private string orderBy = "";

        /// <summary>
        /// select を保持します。
        /// </summary>
        private string select = "";

        /// <summary>
        /// skip を保持します。
        /// </summary>
        private string skip = "";

        /// <summary>
        /// top を保持します。
        /// </summary>
        private string top = "";

        /// <summary>
        /// skip token を保持します。
        /// </summary>
        private string skipToken = "";

        /// <summary>
        /// feed のメタ情報を保持します。
        /// </summary>
        private FeedMetadata feedMetadata = new FeedMetadata();

        /// <summary>
        /// Entry の一覧を保持します。
        /// </summary>
        private ObjectList entries = new ObjectList();

        /// <summary>
        /// EntitySet の一覧を保持します。
        /// </summary>
        private ObjectList entitySets = new ObjectList();

        /// <summary>
        /// EntityType の一覧を保持します。
        /// </summary>
        private ObjectList entityTypes = new ObjectList();

        /// <summary>
        /// ComplexType の一覧を保持します。
        /// </summary>
        private ObjectList complexTypes = new ObjectList();

        /// <summary>
        /// Entry が無いときに使う空の Entry を保持します。
        /// </summary>
        private ODataEntry emptyEntry = new ODataEntry();

        /// <summary>
        /// 追加の HTTP header を保持します。
        /// </summary>
        private string otherHeaders = "";

        /// <summary>
        /// 設定された OData version を保持します。
        /// </summary>
        private int odataVersion = 3;

        /// <summary>
        /// 実際に使う OData version を保持します。
        /// </summary>
        private int effectiveODataVersion = 3;

        /// <summary>
        /// resource path をエンコードするかを保持します。
        /// </summary>
        private bool encodeResourcePath = true;

        /// <summary>
        /// <see cref="ClientEngine"/> の新しいインスタンスを生成します。
        /// </summary>
        /// <param name="gDBCtrl">イベントの通知先。</param>
        /// <param name="initFlg">初期化フラグ。</param>
        public ClientEngine(object gDBCtrl, object initFlg)
            : base(gDBCtrl, initFlg)
        {
            // Events are forwarded only when the host object implements `IClientOptions`.
            // Otherwise `events` stays null and every notification method in this class returns
            // without doing anything.
            if (gDBCtrl is IClientOptions)
            {
                this.events = (IClientOptions)gDBCtrl;
            }

            // Both parsers must exist before `Initialize` runs, because it calls `FlushDocument`
            // and `GetLevel` on them. Moving `Initialize` above these lines would dereference null
            // fields.
            this.xmlParser = new XmlMarkupParser(null, initFlg);
            this.jsonParser = new JsonParser(null, initFlg);

            this.Initialize();
        }

        /// <summary>
        /// parser を破棄します。
        /// </summary>
        /// <param name="disposing">明示破棄の場合は true、暗黙破棄の場合は false。</param>
        public override void Dispose(bool disposing)
        {
            // Each parser is disposed before the base class releases its own resources. The null
            // checks cover a parser that was never assigned.
            if (this.xmlParser != null)
            {
                this.xmlParser.Dispose();
            }

            if (this.jsonParser != null)
            {
                this.jsonParser.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 追加の HTTP header を設定します。
        /// </summary>
        /// <param name="httpHeader">HTTP header。</param>
        public void ReadText(string httpHeader)
        {
            // The raw header text goes through `TransferConnection.ExtractHeader` and replaces any
            // earlier value. `SendBytes` appends the stored text to the base extra headers of
            // every request, and `HasHeader` searches it.
            this.otherHeaders = TransferConnection.ExtractHeader(httpHeader);
        }

        /// <summary>
        /// 追加の HTTP header を返します。
        /// </summary>
        /// <returns>HTTP header。</returns>
        public string GetEncryptionAlgorithmName()
        {
            // `SendBytes` checks the length of this string to decide whether anything has to be
            // appended to the request headers. An empty string means nothing is added.
            return this.otherHeaders;
        }

        /// <summary>
        /// count を返します。
        /// </summary>
        /// <returns>count。</returns>
        public int IsWrapped()
        {
            // Returns the number that `ParseXml` read from a feed's `count` element. It is 0 after
            // `Initialize` and also when that element could not be parsed as an integer.
            return this.entryCount;
        }

        /// <summary>
        /// resource path をエンコードするかを返します。
        /// </summary>
        /// <returns>エンコードするならば true。</returns>
        public bool GetDecryptedKeyName()
        {
            // Defaults to true, both from the field initializer and from `Initialize`.
            // `CreateEntry`, `DeleteEntry`, `ListEntries`, `UpdateEntry` and `UpdateProperty` pass
            // this flag to `AppendPath` for the resource path.
            return this.encodeResourcePath;
        }

        /// <summary>
        /// resource path をエンコードするかを設定します。
        /// </summary>
        /// <param name="is_encode">エンコードするならば true。</param>
        public void SetEncodeResourcePath(bool is_encode)
        {
            // Only the resource path segment is affected. `GetSchema` always appends `$metadata`
            // unencoded, and the query string is never encoded.
            this.encodeResourcePath = is_encode;
        }

        /// <summary>
        /// skip token を設定します。
        /// </summary>
        /// <param name="value">skip token。</param>
        public void SetAuthorizationValue(string value)
        {
            // `ParseJson` and `ParseXml` also overwrite this value whenever a next link contains
            // `$skiptoken=`. `ListEntries` appends it to every request until it is set back to
            // empty here.
            this.skipToken = value;
        }

        /// <summary>
        /// skip token を返します。
        /// </summary>
        /// <returns>skip token。</returns>
        public string ResetState()
        {
            return this.skipToken;
        }

        /// <summary>
        /// feed のメタ情報を返します。
        /// </summary>
        /// <returns>feed のメタ情報。</returns>
        public FeedMetadata GetParseFlags()
        {
            return this.feedMetadata;
        }

        /// <summary>
        /// feed のメタ情報を設定します。
        /// </summary>
        /// <param name="value">feed のメタ情報。</param>
        public void SetFeedMetadata(FeedMetadata value)
        {
            // The object is replaced by reference. `ParseXml` later calls `SetRoot` on whichever
            // object is held when a feed arrives.
            this.feedMetadata = value;
        }

        /// <summary>
        /// 現在の Entry の識別子を返します。
        /// </summary>
        /// <returns>識別子。</returns>
        public string GetLevel()
        {
            // Every current-entry accessor goes through `CurrentEntry`. With no entries, or an
            // index outside the list, they read from and write to `emptyEntry` instead of
            // throwing.
            return this.CurrentEntry().GetIdentity();
        }

        /// <summary>
        /// 現在の Entry の識別子を設定します。
        /// </summary>
        /// <param name="value">識別子。</param>
        public void SetEntryIdentity(string value)
        {
            this.CurrentEntry().SetIdentity(value);
        }

        /// <summary>
        /// 現在の Entry の author を NameAndEmailFormat で返します。
        /// </summary>
        /// <returns>author。</returns>
        public string IsOaepEnabled()
        {
            // The entry formats the author according to `nameAndEmailFormat`. `GetContentText` can
            // only set that value to 0, 1 or 2.
            return this.CurrentEntry().GetDisplayValue(this.nameAndEmailFormat);
        }

        /// <summary>
        /// 現在の Entry の author を NameAndEmailFormat で設定します。
        /// </summary>
        /// <param name="value">author。</param>
        public void SetEntryAuthor(string value)
        {
            // Writes through the same format selector as the getter. When no entry is selected the
            // value lands in `emptyEntry`, which the next parse or reset replaces.
            this.CurrentEntry().SetDisplayValue(this.nameAndEmailFormat, value);
        }

        /// <summary>
        /// Entry count を返します。
        /// </summary>
        /// <returns>Entry count。</returns>
        public int GetHashAlgorithm()
        {
            // The number of parsed entries. It is the upper bound in every entry index check in
            // this class, including `FindEntry`.
            return this.entries.GetCount();
        }

        /// <summary>
        /// 現在の Entry の ETag を返します。
        /// </summary>
        /// <returns>ETag。</returns>
        public string GetPort()
        {
            // `DeleteEntry`, `UpdateEntry` and `UpdateProperty` send this value as `If-Match`
            // whenever it is non-empty.
            return this.CurrentEntry().GetETag();
        }

        /// <summary>
        /// 現在の Entry の ETag を設定します。
        /// </summary>
        /// <param name="value">ETag。</param>
        public void SetEntryETag(string value)
        {
            // `UpdateProperty` calls this with the ETag found in the headers after a successful
            // send, so the next conditional request carries the new value.
            this.CurrentEntry().SetETag(value);
        }

        /// <summary>
        /// Entry index を返します。
        /// </summary>
        /// <returns>Entry index。</returns>
        public int IsFinished()
        {
            return this.entryIndex;
        }

        /// <summary>
        /// Entry index を設定します。
        /// </summary>
        /// <param name="value">Entry index、-1 ならば Entry の一覧を空にします。</param>
        public void EncodeGsm7Char(int value)
        {
            // -1 is a reset, not an index: the cursor returns to 0, the list is emptied and a
            // fresh `emptyEntry` drops anything written to the old one. `resourcePath` is left as
            // it was. `DeleteEntry` reaches this case after deleting the last entry.
            if (value == -1)
            {
                this.entryIndex = 0;
                this.entries.Clear();
                this.emptyEntry = new ODataEntry();
                return;
            }

            // Every other value must lie within 0..count-1. For example, with 3 entries, 3 or -2
            // throws `CodedException` 432.
            if (value < 0 || value >= this.GetHashAlgorithm())
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
            }

            this.SelectEntry(value);
        }

        /// <summary>
        /// Entry index を設定し、resource path をその Entry の編集リンクにします。
        /// </summary>
        /// <param name="value">Entry index。</param>
        private void SelectEntry(int value)
        {
            // Selecting an entry overwrites `resourcePath` with that entry's edit link. A
            // following `UpdateEntry`, `DeleteEntry` or `UpdateProperty` therefore addresses this
            // entry under `serviceRootUri`, and any resource path set by hand is lost.
            this.entryIndex = value;
            this.resourcePath = this.CurrentEntry().GetEditLink();
        }

        /// <summary>
        /// 現在の Entry を返します。
        /// </summary>
        /// <returns>現在の Entry、範囲外ならば空の Entry。</returns>
        private ODataEntry CurrentEntry()
        {
            // The bounds are checked on every call because parsing and deletion change the list
            // under the cursor. Falling back to `emptyEntry` keeps the accessors from throwing.
            if (this.entryIndex < 0 || this.entryIndex >= this.GetHashAlgorithm())
            {
                return this.emptyEntry;
            }

            // The cast holds because only `ParseJson` and `ParseXml` add to this list, and they
            // add `ODataEntry` objects only.
            return (ODataEntry)this.entries.Get(this.entryIndex);
        }

        /// <summary>
        /// 現在の Entry の link 一覧を返します。
        /// </summary>
        /// <returns>link 一覧。</returns>
        public ObjectList GetContentKeyAlias()
        {
            // Returns the entry's own link list, not a copy made here. When no entry is selected
            // it is the list of `emptyEntry`.
            return this.CurrentEntry().GetLinks();
        }

        /// <summary>
        /// 現在の Entry の property 一覧を返します。
        /// </summary>
        /// <returns>property 一覧。</returns>
        public ObjectList GetEntryProperties()
        {
            // `GetPropertyPath` reads the first item of this same list to build prefixes for
            // relative property paths.
            return this.CurrentEntry().GetProperties();
        }

        /// <summary>
        /// 現在の Entry の summary を返します。
        /// </summary>
        /// <returns>summary。</returns>
        public string GetEntrySummary()
        {
            return this.CurrentEntry().GetSummary();
        }

        /// <summary>
        /// 現在の Entry の summary を設定します。
        /// </summary>
        /// <param name="value">summary。</param>
        public void SendCommand(string value)
        {
            // The summary is written to the current entry only. It reaches the server when
            // `CreateEntry` or `UpdateEntry` serialises the entry.
            this.CurrentEntry().SetSummary(value);
        }

        /// <summary>
        /// 現在の Entry の title を返します。
        /// </summary>
        /// <returns>title。</returns>
        public string GetEntryTitle()
        {
            return this.CurrentEntry().GetTitle();
        }

        /// <summary>
        /// 現在の Entry の title を設定します。
        /// </summary>
        /// <param name="value">title。</param>
        public void SetRecipientCertPath(string value)
        {
            // Like the other setters, this only changes local state; nothing is sent until a
            // create or update request is made.
            this.CurrentEntry().SetTitle(value);
        }

        /// <summary>
        /// 現在の Entry の type を返します。
        /// </summary>
        /// <returns>type。</returns>
        public string GetEntryType()
        {
            // `UpdateProperty` reads this type name and prefixes it with `#` for the `@odata.type`
            // member of a JSON patch.
            return this.CurrentEntry().GetTypeName();
        }

        /// <summary>
        /// 現在の Entry の type を設定します。
        /// </summary>
        /// <param name="value">type。</param>
        public void SetTargetFile(string value)
        {
            this.CurrentEntry().SetTypeName(value);
        }

        /// <summary>
        /// 現在の Entry の updated を返します。
        /// </summary>
        /// <returns>updated。</returns>
        public string GetEntryUpdated()
        {
            return this.CurrentEntry().GetUpdated();
        }

        /// <summary>
        /// 現在の Entry の ID を返します。
        /// </summary>
        /// <returns>ID。</returns>
        public string GetEntryId()
        {
            return this.CurrentEntry().GetEntryId();
        }

        /// <summary>
        /// 現在の Entry に値を設定します。
        /// </summary>
        /// <param name="value">値。</param>
        public void UseProxyScheme(string value)
        {
            // The value is handed to the current entry's `ResetCachedState`. With no entry
            // selected it goes to `emptyEntry`.
            this.CurrentEntry().ResetCachedState(value);
        }

        /// <summary>
        /// query string を返します。
        /// </summary>
        /// <returns>query string。</returns>
        public string GetQueryString()
        {
            return this.queryString;
        }

        /// <summary>
        /// query string を設定します。
        /// </summary>
        /// <param name="value">query string。</param>
        public void SetCallName(string value)
        {
            // The query string is appended unencoded by `AppendQuery` in `CreateEntry`,
            // `DeleteEntry`, `UpdateEntry`, `UpdateProperty` and `ListEntries`. `GetSchema`
            // ignores it.
            this.queryString = value;
        }

        /// <summary>
        /// filter を返します。
        /// </summary>
        /// <returns>filter。</returns>
        public string GetFilter()
        {
            return this.filter;
        }

        /// <summary>
        /// filter を設定します。
        /// </summary>
        /// <param name="value">filter。</param>
        public void GetRequestText(string value)
        {
            // Only `ListEntries` uses the filter, order-by, select, skip and top values. It
            // encodes each one when it builds the matching `$` option.
            this.filter = value;
        }

        /// <summary>
        /// orderby を返します。
        /// </summary>
        /// <returns>orderby。</returns>
        public string GetOrderBy()
        {
            return this.orderBy;
        }

        /// <summary>
        /// orderby を設定します。
        /// </summary>
        /// <param name="value">orderby。</param>
        public void SetOrderBy(string value)
        {
            // Stored as given; `EncodeUrlPart` is applied only when `ListEntries` builds the
            // `$orderby` option.
            this.orderBy = value;
        }

        /// <summary>
        /// select を返します。
        /// </summary>
        /// <returns>select。</returns>
        public string GetSelect()
        {
            return this.select;
        }

        /// <summary>
        /// select を設定します。
        /// </summary>
        /// <param name="value">select。</param>
        public void GetRequestBytes(string value)
        {
            // Stored as given and sent only by `ListEntries` as `$select`.
            this.select = value;
        }

        /// <summary>
        /// skip を返します。
        /// </summary>
        /// <returns>skip。</returns>
        public string GetSkip()
        {
            return this.skip;
        }

        /// <summary>
        /// skip を設定します。
        /// </summary>
        /// <param name="value">skip。</param>
        public void SetSkip(string value)
        {
            // Stored as text with no numeric check; the server receives whatever was set, encoded.
            this.skip = value;
        }

        /// <summary>
        /// top を返します。
        /// </summary>
        /// <returns>top。</returns>
        public string GetTop()
        {
            return this.top;
        }

        /// <summary>
        /// top を設定します。
        /// </summary>
        /// <param name="value">top。</param>
        public void ParseStatusCode(string value)
        {
            // Like skip, top is kept as a string and sent only by `ListEntries`, as `$top`.
            this.top = value;
        }

        /// <summary>
        /// resource path を返します。
        /// </summary>
        /// <returns>resource path。</returns>
        public string GetResourcePath()
        {
            return this.resourcePath;
        }

        /// <summary>
        /// resource path を設定します。
        /// </summary>
        /// <param name="value">resource path。</param>
        public void ParseStatusText(string value)
        {
            // `SelectEntry` overwrites this path whenever an entry becomes current, so set it
            // after listing or parsing if a different path is needed.
            this.resourcePath = value;
        }

        /// <summary>
        /// OData version (2.0:0, 3.0:1, 4.0:2, auto:3) を返します。
        /// </summary>
        /// <returns>OData version。</returns>
        public int GetODataVersion()
        {
            return this.odataVersion;
        }

        /// <summary>
        /// OData version (2.0:0, 3.0:1, 4.0:2, auto:3) を設定します。
        /// </summary>
        /// <param name="value">OData version。</param>
        public void SetODataVersion(int value)
        {
            // Setting the configured version also resets the effective one. After that, only
            // `ApplyODataVersion` changes `effectiveODataVersion`, driven by response headers;
            // `odataVersion` keeps the value set here.
            this.odataVersion = value;
            this.effectiveODataVersion = value;
        }

        /// <summary>
        /// NavigationProperty を返します。
        /// </summary>
        /// <returns>NavigationProperty、範囲外ならば null。</returns>
        public NavigationProperty GetNavigationProperty()
        {
            // When no entity set is selected the count is 0, so null is returned before
            // `GetCurrentEntityType` is used for the lookup.
            if (this.navigationPropertyIndex < 0 || this.navigationPropertyIndex >= this.GetNavigationPropertyCount())
            {
                return null;
            }

            // `GetCurrentEntityType` is resolved again here and throws 903 if the set's type name
            // matches no parsed entity type.
            return (NavigationProperty)this.GetCurrentEntityType().GetNavigationProperties().Get(this.navigationPropertyIndex);
        }

        /// <summary>
        /// NavigationProperty count を返します。
        /// </summary>
        /// <returns>NavigationProperty count。</returns>
        public int GetNavigationPropertyCount()
        {
            // Null means no entity set is selected, for example before any metadata has been
            // parsed. The count is then 0 rather than an error.
            EntityType entityType = this.GetCurrentEntityType();
            if (entityType == null)
            {
                return 0;
            }

            return entityType.GetNavigationProperties().GetCount();
        }

        /// <summary>
        /// NavigationProperty index を返します。
        /// </summary>
        /// <returns>NavigationProperty index。</returns>
        public int GetNavigationPropertyIndex()
        {
            return this.navigationPropertyIndex;
        }

        /// <summary>
        /// NavigationProperty index を設定します。
        /// </summary>
        /// <param name="value">NavigationProperty index。</param>
        public void SetNavigationPropertyIndex(int value)
        {
            // Throws 432 for any index outside 0..count-1. That includes every index when no
            // entity set is selected or the type has no navigation properties.
            if (value < 0 || value >= this.GetNavigationPropertyCount())
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
            }

            this.SelectNavigationProperty(value);
        }

        /// <summary>
        /// NavigationProperty index を設定します。
        /// </summary>
        /// <param name="value">NavigationProperty index。</param>
        private void SelectNavigationProperty(int value)
        {
            // No check here, so `SelectEntitySetCore` can reset the index to 0 even for a type
            // without navigation properties.
            this.navigationPropertyIndex = value;
        }

        /// <summary>
        /// EntitySet を返します。
        /// </summary>
        /// <returns>EntitySet、範囲外ならば null。</returns>
        public EntitySet GetEntitySet()
        {
            // Before metadata is parsed the count is 0, so this returns null. The schema accessors
            // treat null as meaning there is no schema.
            if (this.entitySetIndex < 0 || this.entitySetIndex >= this.GetEntitySetCount())
            {
                return null;
            }

            return (EntitySet)this.entitySets.Get(this.entitySetIndex);
        }

        /// <summary>
        /// 現在の EntitySet の EntityType を返します。
        /// </summary>
        /// <returns>EntityType。</returns>
        private EntityType GetCurrentEntityType()
        {
            // Without a current entity set, null is returned and the callers report 0 counts or
            // null items.
            EntitySet entitySet = this.GetEntitySet();
            if (entitySet == null)
            {
                return null;
            }

            // The set's type name is compared, ignoring case, with namespace-qualified type names.
            // For example, type `Customer` in schema `NW` matches `nw.customer`, but a bare
            // `Customer` does not.
            int idx = this.IndexOfElement(this.entityTypes, entitySet.GetEntityTypeName(), true);
            if (idx < 0)
            {
                // A missing type throws 903 instead of returning null. Once a set is selected, any
                // schema accessor can therefore throw if the metadata was inconsistent.
                throw new CodedException(ErrorNotFound, "Cannot find entity type: " + entitySet.GetEntityTypeName() + ".");
            }

            return (EntityType)this.entityTypes.Get(idx);
        }

        /// <summary>
        /// EntitySet count を返します。
        /// </summary>
        /// <returns>EntitySet count。</returns>
        public int GetEntitySetCount()
        {
            // Counts the entity sets from the last parsed metadata document. `Initialize` and
            // `ParseMetadata` both clear the list first.
            return this.entitySets.GetCount();
        }

        /// <summary>
        /// EntitySet index を返します。
        /// </summary>
        /// <returns>EntitySet index。</returns>
        public int GetEntitySetIndex()
        {
            return this.entitySetIndex;
        }

        /// <summary>
        /// EntitySet index を設定します。
        /// </summary>
        /// <param name="value">EntitySet index。</param>
        public void SetEntitySetIndex(int value)
        {
            // The range is checked against the sets from the last metadata parse. `ParseMetadata`
            // ends by calling this with 0, so metadata without entity sets throws 432.
            if (value < 0 || value >= this.GetEntitySetCount())
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
            }

            this.SelectEntitySetCore(value);
        }

        /// <summary>
        /// EntitySet index を設定し、その Property をイベントで通知します。
        /// </summary>
        /// <param name="value">EntitySet index。</param>
        private void SelectEntitySetCore(int value)
        {
            // The set index must change first, because `SelectPropertyCore` and
            // `GetCurrentEntityType` both read the current set.
            this.entitySetIndex = value;

            // Selecting property 0 also points the complex type cursor at the type of that
            // property and resets the complex property index. If the type has no properties, only
            // `propertyIndex` is reset.
            this.SelectPropertyCore(0);

            EntityType entityType = this.GetCurrentEntityType();
            if (entityType != null)
            {
                // One property notification fires per property of the entity type, in list order,
                // carrying its name, type name and nullable flag. The loop resolves the entity
                // type by name again on each pass.
                for (int i = 0; i < entityType.GetProperties().GetCount(); i++)
                {
                    EdmProperty property = (EdmProperty)this.GetCurrentEntityType().GetProperties().Get(i);
                    this.FireProperty(property.GetName(), property.GetTypeName(), property.IsNullableProperty());
                }
            }

            // The navigation cursor is reset last, without a bounds check, so it is 0 even when
            // the type has no navigation properties.
            this.SelectNavigationProperty(0);
        }

        /// <summary>
        /// 現在の EntityType の key property 名を返します。
        /// </summary>
        /// <returns>key property 名。</returns>
        public string[] GetKeyPropertyNames()
        {
            // Returns null when no entity set is selected; otherwise the entity type supplies its
            // own key property names.
            EntityType entityType = this.GetCurrentEntityType();
            if (entityType == null)
            {
                return null;
            }

            return entityType.GetKeyPropertyNames();
        }

        /// <summary>
        /// Property を返します。
        /// </summary>
        /// <returns>Property、範囲外ならば null。</returns>
        public EdmProperty GetProperty()
        {
            // Returns null when the index is outside the property list of the current type,
            // including when no set is selected.
            if (this.propertyIndex < 0 || this.propertyIndex >= this.GetPropertyCount())
            {
                return null;
            }

            return (EdmProperty)this.GetCurrentEntityType().GetProperties().Get(this.propertyIndex);
        }

        /// <summary>
        /// Property count を返します。
        /// </summary>
        /// <returns>Property count。</returns>
        public int GetPropertyCount()
        {
            EntityType entityType = this.GetCurrentEntityType();
            if (entityType == null)
            {
                return 0;
            }

            return entityType.GetProperties().GetCount();
        }

        /// <summary>
        /// Property index を返します。
        /// </summary>
        /// <returns>Property index。</returns>
        public int GetPropertyIndex()
        {
            return this.propertyIndex;
        }

        /// <summary>
        /// Property index を設定します。
        /// </summary>
        /// <param name="value">Property index。</param>
        public void ExecuteAction2(int value)
        {
            // Public checked setter: rejects indexes outside 0..count-1 with 432 before
            // `SelectPropertyCore` updates the complex type cursor.
            if (value < 0 || value >= this.GetPropertyCount())
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
            }

            this.SelectPropertyCore(value);
        }

        /// <summary>
        /// Property index を設定します (対応する ComplexType も含む)。
        /// </summary>
        /// <param name="value">Property index。</param>
        private void SelectPropertyCore(int value)
        {
            // An out-of-range value sets the property index to 0 and leaves the complex type and
            // complex property cursors unchanged.
            if (value < 0 || value >= this.GetPropertyCount())
            {
                this.propertyIndex = 0;
                return;
            }

            this.propertyIndex = value;
            // The complex type cursor becomes the index of the complex type whose qualified name
            // equals the property type. A primitive type name usually matches nothing, and the
            // resulting -1 makes `GetComplexType` return null.
            this.complexTypeIndex = this.IndexOfElement(this.complexTypes, this.GetProperty().GetTypeName(), true);
            // Each property change restarts the complex property cursor at the first property of
            // the matched type.
            this.SelectComplexProperty(0);
        }

        /// <summary>
        /// Property に対応する ComplexType を返します。
        /// </summary>
        /// <returns>ComplexType、範囲外ならば null。</returns>
        public StructuralType GetComplexType()
        {
            // -1, which `IndexOfElement` returns for no match, and any index beyond the list both
            // give null.
            if (this.complexTypeIndex < 0 || this.complexTypeIndex >= this.complexTypes.GetCount())
            {
                return null;
            }

            return (StructuralType)this.complexTypes.Get(this.complexTypeIndex);
        }

        /// <summary>
        /// ComplexType の Property を返します。
        /// </summary>
        /// <returns>ComplexType の Property、範囲外ならば null。</returns>
        public EdmProperty GetComplexProperty()
        {
            StructuralType complexType = this.GetComplexType();
            if (complexType == null)
            {
                return null;
            }

            // Both the complex type and the index inside its property list must be valid, or null
            // is returned.
            if (this.complexPropertyIndex < 0 || this.complexPropertyIndex >= complexType.GetProperties().GetCount())
            {
                return null;
            }

            return (EdmProperty)complexType.GetProperties().Get(this.complexPropertyIndex);
        }

        /// <summary>
        /// ComplexType の Property count を返します。
        /// </summary>
        /// <returns>ComplexType の Property count。</returns>
        public int GetComplexPropertyCount()
        {
            // Returns 0 when the current property's type is not a complex type, which makes every
            // `SetComplexPropertyIndex` call throw.
            StructuralType complexType = this.GetComplexType();
            if (complexType == null)
            {
                return 0;
            }

            return complexType.GetProperties().GetCount();
        }

        /// <summary>
        /// ComplexType の Property index を返します。
        /// </summary>
        /// <returns>ComplexType の Property index。</returns>
        public int GetComplexPropertyIndex()
        {
            return this.complexPropertyIndex;
        }

        /// <summary>
        /// ComplexType の Property index を設定します。
        /// </summary>
        /// <param name="value">ComplexType の Property index。</param>
        public void SetComplexPropertyIndex(int value)
        {
            // Throws 432 for any index outside the property list of the current complex type, and
            // for every index when no complex type is selected.
            if (value < 0 || value >= this.GetComplexPropertyCount())
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Invalid index (out of bounds).");
            }

            this.SelectComplexProperty(value);
        }

        /// <summary>
        /// ComplexType の Property index を設定します。
        /// </summary>
        /// <param name="value">ComplexType の Property index。</param>
        private void SelectComplexProperty(int value)
        {
            this.complexPropertyIndex = value;
        }

        /// <summary>
        /// ServiceRootURI を返します。
        /// </summary>
        /// <returns>ServiceRootURI。</returns>
        public string GetServiceRootUri()
        {
            return this.serviceRootUri;
        }

        /// <summary>
        /// ServiceRootURI を設定します。
        /// </summary>
        /// <param name="value">ServiceRootURI。</param>
        public void SetServiceRootUri(string value)
        {
            this.serviceRootUri = value;
        }

        /// <summary>
        /// NameAndEmailFormat を返します。
        /// </summary>
        /// <returns>NameAndEmailFormat。</returns>
        private int GetNameAndEmailFormat()
        {
            return this.nameAndEmailFormat;
        }

        /// <summary>
        /// NameAndEmailFormat を設定します。
        /// </summary>
        /// <param name="value">NameAndEmailFormat (0 - 2)。</param>
        private void SetNameAndEmailFormat(int value)
        {
            // Only 0, 1 and 2 are accepted; for example 3 throws 905 and the stored format stays
            // unchanged.
            if (value < 0 || value > 2)
            {
                throw new CodedException(ErrorOutOfRange, "NameAndEmailFormat must be between 0 and 2.");
            }

            this.nameAndEmailFormat = value;
        }

        /// <summary>
        /// 状態を初期化します。
        /// </summary>
        private void Initialize()
        {
            // `Initialize` resets the schema, the cursors, the extra headers, the feed metadata,
            // the entries, both parsers, the count, the encode flag and the version.
            // `serviceRootUri`, `resourcePath`, the query options, `skipToken`, `requestFormat`
            // and `nameAndEmailFormat` keep their values.
            this.entitySets.Clear();
            this.entityTypes.Clear();
            this.complexTypes.Clear();

            this.entitySetIndex = this.propertyIndex = this.complexPropertyIndex = this.navigationPropertyIndex = this.complexTypeIndex = 0;

            this.otherHeaders = "";

            this.feedMetadata = new FeedMetadata();
            this.emptyEntry = new ODataEntry();
            this.entryIndex = 0;
            this.entries.Clear();

            // The parsers are reset with the same calls `ParseXml` and `ParseJson` make before
            // loading new text.
            this.xmlParser.FlushDocument();
            this.jsonParser.GetLevel();

            this.entryCount = 0;

            this.encodeResourcePath = true;

            // Both the configured and the effective version become 3, the auto setting, which
            // makes `CreateEntry` and `UpdateProperty` fetch metadata first.
            this.SetODataVersion(3);
        }

        /// <summary>
        /// null または空文字かを返します。
        /// </summary>
        /// <param name="apStringVal">対象文字列。</param>
        /// <returns>空ならば true。</returns>
        internal static bool IsEmpty(string apStringVal)
        {
            // Only null or a zero-length string counts as empty; a string of spaces does not.
            return (apStringVal == null || !(apStringVal.Length > 0));
        }

        /// <summary>
        /// 大文字小文字を区別せずに二つの文字列が等しいかを返します。
        /// </summary>
        /// <param name="apStringVal">対象文字列。</param>
        /// <param name="lpSearchStr">比較文字列。</param>
        /// <returns>等しければ true、どちらかが空ならば false。</returns>
        internal static bool EqualsIgnoreCase(string apStringVal, string lpSearchStr)
        {
            // An empty argument on either side gives false, so two empty strings are never treated
            // as equal.
            if (IsEmpty(apStringVal) || IsEmpty(lpSearchStr))
            {
                return false;
            }

            // Both sides are lowered with the invariant culture, so the result does not depend on
            // the culture of the running thread.
            return apStringVal.ToLower(CultureInfo.InvariantCulture).Equals(lpSearchStr.ToLower(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// スラッシュで URI を結合して結合後の文字列を返します。
        /// </summary>
        /// <param name="base_uri">ベースとなる URI。</param>
        /// <param name="rel_uri">ベースに追加する URI。</param>
        /// <param name="is_encode">エンコードが必要かどうか。</param>
        /// <returns>結合後の文字列。</returns>
        private string AppendPath(string base_uri, string rel_uri, bool is_encode)
        {
            // An empty relative part returns the base as is. An empty base returns the relative
            // part unencoded, because the encoding step below is only reached when both parts are
            // present.
            if (IsEmpty(rel_uri))
            {
                return base_uri;
            }

            if (IsEmpty(base_uri))
            {
                return rel_uri;
            }

            if (is_encode)
            {
                // Only the appended segment is encoded; the base URI is never altered.
                rel_uri = this.EncodeUrlPart(rel_uri, false);
            }

            return base_uri + (base_uri.EndsWith("/") ? "" : "/") + rel_uri;
        }

        /// <summary>
        /// 疑問符またはアンパサンドで URI を結合して結合後の文字列を返します。
        /// </summary>
        /// <param name="base_uri">ベースとなる URI。</param>
        /// <param name="rel_uri">ベースに追加する query。</param>
        /// <returns>結合後の文字列。</returns>
        private string AppendQuery(string base_uri, string rel_uri)
        {
            if (IsEmpty(rel_uri))
            {
                return base_uri;
            }

            // The first query part is joined with `?` and later ones with `&`. For example,
            // `…/Products` plus `$top=5` gives `…/Products?$top=5`, and adding `$skip=10` then
            // gives `…?$top=5&$skip=10`.
            return base_uri + (base_uri.IndexOf("?") < 0 ? "?" : "&") + rel_uri;
        }

        /// <summary>
        /// 文字列の body で要求を送信します。
        /// </summary>
        /// <param name="action">要求の種類 (1 - 6)。</param>
        /// <param name="url">URL。</param>
        /// <param name="body">body。</param>
        private void SendText(int action, string url, string body)
        {
            // An empty or null body is sent as `AuthenticatorSettings.EmptyBytes`. Other text is
            // converted with `ArticleFormatter.GetBytes` before `SendBytes` takes over.
            if (IsEmpty(body))
            {
                this.SendBytes(action, url, AuthenticatorSettings.EmptyBytes);
            }
            else
            {
                this.SendBytes(action, url, ArticleFormatter.GetBytes(body));
            }
        }

        /// <summary>
        /// 要求を送信し、応答を解析します。
        /// </summary>
        /// <param name="action">要求の種類 (1 - 6)。</param>
        /// <param name="url">URL。</param>
        /// <param name="body">body。</param>
        private void SendBytes(int action, string url, byte[] body)
        {
            CodedException error = null;

            // Redirect following is switched on before every request, whichever public method
            // started it.
            this.SetFollowRedirects(1);

            this.SetUrl(url);

            this.SetPostData(body);

            // The stored extra headers are added to the base class's own extra headers only for
            // this request.
            if (this.GetEncryptionAlgorithmName().Length > 0)
            {
                this.SetExtraHeaders(this.GetExtraHeaders() + this.GetEncryptionAlgorithmName());
            }

            try
            {
                // A `CodedException` from the transfer is caught and held, so the headers are
                // cleared and the response body is read before the error is rethrown.
                base.Perform(action);
            }
            catch (CodedException ep)
            {
                error = ep;
            }

            /* clear HTTP header */
            this.SetExtraHeaders("");

            // The extra headers, including any `If-Match` or version headers a caller added, were
            // just cleared. Every request method must therefore add them again before each send.
            byte[] response = this.GetResponseBody();
            string rs;
            // A leading byte-order mark is skipped so that the XML or JSON parser sees the
            // document text from its first character.
            if (ByteBuffer4.StartsWith(response, Utf8Bom))
            {
                rs = ArticleFormatter.GetString(response, Utf8Bom.Length, response.Length - Utf8Bom.Length);
            }
            else
            {
                rs = ArticleFormatter.GetString(response);
            }

            if (error != null)
            {
                // The original error is rethrown when the body is empty, or when its code is 151
                // and the status code starts with "4". Any other failure with a body becomes a 902
                // error whose message is the body text; for example, code 151 with status 500 and
                // a body gives 902.
                if (IsEmpty(rs) || (error.GetCode() == 151 && base.ParseStatusCode(this.GetStatusLine()).StartsWith("4")))
                {
                    throw error;
                }
                else
                {
                    throw new CodedException(ErrorServerError, rs);
                }
            }

            // A successful response with an empty body, such as a bodiless delete, leaves the
            // entries and the schema exactly as they were.
            if (IsEmpty(rs))
            {
                return;
            }

            // The parser is chosen by the response content type. "application/json", with or
            // without parameters, goes to the JSON parser; every other type goes to the XML
            // parser.
            if (this.GetResponseContentType().StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                // Only the JSON parser receives a content type; it is taken from the
                // `Content-Type` entry that `HeaderParser.FindHeader` finds in `requestHeaders`.
                string contentType = HeaderParser.FindHeader(this.requestHeaders, "Content-Type").GetValue();
                this.ParseJson(rs, contentType);
            }
            else
            {
                // Feeds, single entries, metadata and error documents are all told apart inside
                // `ParseXml` by the name of the root element.
                this.ParseXml(rs);
            }
        }

        /// <summary>
        /// JSON を解析します。
        /// </summary>
        /// <param name="s">JSON 文字列。</param>
        /// <param name="content_type">Content-Type。</param>
        private void ParseJson(string s, string content_type)
        {
            // The JSON parser is reset and set to wrap the document and build a DOM before the
            // text is loaded, so paths such as `/json/value` resolve against the new response
            // only.
            this.jsonParser.GetLevel();
            this.jsonParser.SetWrapped(true);
            this.jsonParser.SetBuildDom(true);
            this.jsonParser.AppendText(s);

            /* move to the beginning of the root node */
            this.jsonParser.ValidateXPath("/");

            // The metadata level comes from the content type and is passed to every entry built
            // below. `GetContentText` passes an empty content type when a JSON file is loaded.
            int metadataLevel = ODataEntry.DetectMetadataLevel(content_type);

            // Only documents with an `@odata.context` member are treated as data. Its value
            // becomes the base URI handed to each entry.
            if (this.jsonParser.TryNavigate("/json/@odata.context"))
            {
                string baseUri = this.jsonParser.GetCurrentValueText();

                // A top-level `value` member marks a collection; without one the whole document is
                // taken as a single entity below.
                if (this.jsonParser.TryNavigate("/json/value"))
                {
                    // Entries are rebuilt only when `GetNodeCount` reports 1 for the `value` node.
                    // In every other case the old list stays, but `SelectEntry(0)` still runs.
                    if (this.jsonParser.GetNodeCount() == 1)
                    {
                        this.entries.Clear();

                        int child = 1;

                        // The root's children are probed by position starting at `[1]`; the
                        // post-increment advances `child` after each probe, and the loop ends at
                        // the first position `TryNavigate` cannot reach.
                        while (this.jsonParser.TryNavigate("/json/[" + (child++) + "]"))
                        {
                            string name = this.jsonParser.GetSelectedNodeText();
                            if (EqualsIgnoreCase("value", name))
                            {
                                int position = 1;
                                string itemPath = "[1]";
                                // Items are visited with `[1]` relative to `value`, then `../[n]`
                                // relative to the previous item. Each entry gets the path
                                // `/json/value/[k]/`, where k is its 1-based place in the list,
                                // for example `/json/value/[3]/` for the third; `FindEntry` parses
                                // that number back out.
                                while (this.jsonParser.TryNavigate(itemPath))
                                {
                                    ODataEntry entry = new ODataEntry(this.jsonParser.SelectedNode, position, this.jsonParser.GetSelectedRawText(), "/json/value/[" + (this.entries.GetCount() + 1) + "]/", metadataLevel, baseUri, this.resourcePath);
                                    this.entries.Add(entry);

                                    /* callback for event call */
                                    this.RaiseEntry(entry);

                                    itemPath = "../[" + (++position) + "]";
                                }
                            }
                            else if (EqualsIgnoreCase("@odata.nextLink", name))
                            {
                                // The skip token is everything after `$skiptoken=` to the end of
                                // the link. For example, `…?$skiptoken=42` gives `42`. A next link
                                // without a token leaves the previous `skipToken` in place.
                                string link = this.jsonParser.GetCurrentValueText();
                                int idx1 = link.IndexOf("$skiptoken=");
                                if (idx1 >= 0)
                                {
                                    idx1 += "$skiptoken=".Length;
                                    this.skipToken = StringUtil2.Substring(link, idx1, link.Length);
                                }
                            }
                        }
                    }

                    /* move to the first Entry */
                    this.SelectEntry(0);
                }
                else
                {
                    // A single entity replaces the whole list; the root node itself becomes entry
                    // 1, with the path `/json/`.
                    this.entries.Clear();

                    this.jsonParser.ValidateXPath("/json");

                    ODataEntry entry = new ODataEntry(this.jsonParser.CurrentNode, 1, this.jsonParser.GetSelectedRawText(), "/json/", metadataLevel, baseUri, this.resourcePath);
                    // An `@odata.etag` member is copied into the entry only when its value is
                    // non-empty.
                    if (this.jsonParser.TryNavigate("/json/@odata.etag"))
                    {
                        string etag = this.jsonParser.GetCurrentValueText();
                        if (!IsEmpty(etag))
                        {
                            entry.SetETag(etag);
                        }
                    }
                    this.entries.Add(entry);

                    /* callback for event call */
                    this.RaiseEntry(entry);

                    /* move to the first Entry */
                    this.SelectEntry(0);
                }
            }
            else if (this.jsonParser.TryNavigate("/json/error"))
            {
                // Code and message are joined as "Code: …, Message: …". The code part is added
                // whenever the node exists, the message part only when it is non-empty, and 902 is
                // thrown even if both are missing. JSON that has neither a context nor an error
                // member changes nothing.
                string msg = "";
                if (this.jsonParser.TryNavigate("/json/error/code"))
                {
                    msg += ("Code: " + this.jsonParser.GetCurrentValueText());
                }
                if (this.jsonParser.TryNavigate("/json/error/message") && !IsEmpty(this.jsonParser.GetCurrentValueText()))
                {
                    if (!IsEmpty(msg))
                    {
                        msg += ", ";
                    }
                    msg += ("Message: " + this.jsonParser.GetCurrentValueText());
                }

                throw new CodedException(ErrorServerError, msg);
            }
        }

        /// <summary>
        /// XML 文字列を解析します。
        /// </summary>
        /// <param name="s">XML 文字列。</param>
        private void ParseXml(string s)
        {
            // The XML parser is flushed and set to build a DOM, without resolving paths on set,
            // before the new text is loaded.
            this.xmlParser.FlushDocument();
            this.xmlParser.SetResolveXPathOnSet(false);
            this.xmlParser.SetBuildDom(true);

            this.xmlParser.AppendText(s);

            /* move to the beginning of the root node */
            this.xmlParser.ValidateXPath("/");

            // The root's local name picks one of four branches: `edmx`, `feed`, `entry` or
            // `error`. Any other root leaves all state untouched.
            string root = this.xmlParser.GetNodeLocalName();
            if (EqualsIgnoreCase(root, "edmx"))
            {
                // A metadata response replaces the entity sets, entity types and complex types,
                // but keeps the entry list.
                this.ParseMetadata();
            }
            else if (EqualsIgnoreCase(root, "feed"))
            {
                this.entries.Clear();

                // A feed replaces the whole entry list. Its root is given to the feed metadata
                // object so that feed-level values can be read from it later.
                this.xmlParser.ValidateXPath("/feed");

                this.feedMetadata.SetRoot(this.xmlParser.DocumentRoot);

                XmlNode2 node = this.xmlParser.DocumentRoot.GetFirstChild();

                // `position` counts every child of the feed, not only entries, so an entry that
                // follows `title` and `id` elements gets a position above 0. The path, by
                // contrast, uses 1-based entry numbers such as `/feed/entry[1]`.
                int position = 0;
                for (; node != null; node = node.GetNextSibling())
                {
                    if (EqualsIgnoreCase("entry", node.GetName()))
                    {
                        ODataEntry entry = new ODataEntry(node, this.xmlParser.DocumentRoot, position, "", "/feed/entry[" + (this.entries.GetCount() + 1) + "]");

                        this.entries.Add(entry);

                        this.RaiseEntry(entry);
                    }
                    else if (EqualsIgnoreCase("link", node.GetName()) && node.HasAttribute("rel", "next"))
                    {
                        // The `href` is searched among the attributes of the `link` node, which
                        // this code reads from its `namespaces` list. The first `href` ends the
                        // search whether or not it carries a skip token.
                        for (int i = 0; i < node.namespaces.GetCount(); i++)
                        {
                            XmlAttribute2 attribute = (XmlAttribute2)node.namespaces.Get(i);

                            if (EqualsIgnoreCase(attribute.GetLocalName(), "href"))
                            {
                                string href = attribute.GetRawValue();
                                int idx1 = href.IndexOf("$skiptoken=");
                                if (idx1 < 0)
                                {
                                    break;
                                }

                                idx1 += "$skiptoken=".Length;
                                // As in the JSON branch, the token is the rest of the `href` after
                                // `$skiptoken=`.
                                this.skipToken = StringUtil2.Substring(href, idx1, href.Length);
                                break;
                            }
                        }
                    }
                    else if (EqualsIgnoreCase("count", node.GetName()))
                    {
                        try
                        {
                            // The count text is read through the parser at `/feed/count`. Any
                            // failure while parsing it as an integer sets `entryCount` to 0 rather
                            // than ending the parse.
                            this.xmlParser.ValidateXPath("/feed/count");
                            this.entryCount = StringUtil2.ParseInt(this.xmlParser.GetCurrentNodeName());
                        }
                        catch (Exception)
                        {
                            this.entryCount = 0;
                        }
                    }

                    // The position also advances for children that are neither entries, links nor
                    // counts.
                    position++;
                }

                /* move to the first Entry */
                this.SelectEntry(0);
            }
            else if (EqualsIgnoreCase(root, "entry"))
            {
                // A single entry document replaces the list with one entry whose node is the
                // document root, at path `/entry`.
                this.entries.Clear();

                this.xmlParser.ValidateXPath("/entry");

                ODataEntry entry = new ODataEntry(this.xmlParser.DocumentRoot, this.xmlParser.DocumentRoot, 0, "", "/entry");

                /* ETag from the entry element, else from the response header */
                string etag = this.xmlParser.GetAttributeValueByName("etag");
                // When the element has no `etag` attribute, the first header named `etag`,
                // compared ignoring case, is used instead; `SetETag` is skipped if neither has a
                // value.
                if (IsEmpty(etag))
                {
                    etag = this.FindETagHeader();
                }

                if (!IsEmpty(etag))
                {
                    entry.SetETag(etag);
                }

                this.entries.Add(entry);

                /* callback for event call */
                this.RaiseEntry(entry);

                /* move to the first Entry */
                this.SelectEntry(0);
            }
            else if (EqualsIgnoreCase(root, "error"))
            {
                // Unlike the JSON branch, each part is added only when its node exists and has a
                // non-empty value. The result is still thrown as 902 even when empty.
                string msg = "";
                if (this.xmlParser.HasXPathMatch("/error/code") && !IsEmpty(this.xmlParser.GetCurrentNodeName()))
                {
                    msg += ("Code: " + this.xmlParser.GetCurrentNodeName());
                }
                if (this.xmlParser.HasXPathMatch("/error/message") && !IsEmpty(this.xmlParser.GetCurrentNodeName()))
                {
                    if (!IsEmpty(msg))
                    {
                        msg += ", ";
                    }

                    msg += ("Message: " + this.xmlParser.GetCurrentNodeName());
                }

                throw new CodedException(ErrorServerError, msg);
            }
        }

        /// <summary>
        /// header の ETag を返します。
        /// </summary>
        /// <returns>ETag、無ければ空文字。</returns>
        private string FindETagHeader()
        {
            // The headers are searched in order, ignoring case; the first `etag` header wins and
            // an empty string means none was found.
            for (int i = 0; i < this.requestHeaders.GetCount(); i++)
            {
                CertificateEntry2 header = (CertificateEntry2)this.requestHeaders.GetAt(i);
                if (EqualsIgnoreCase(header.GetName(), "etag"))
                {
                    return header.GetValue();
                }
            }

            return "";
        }

        /// <summary>
        /// Edmx の版を返します。
        /// </summary>
        /// <param name="metaDataURI">Edmx の namespace。</param>
        /// <param name="version">Edmx version attribute。</param>
        /// <returns>4.0 ならば 2、それ以外は 1。</returns>
        private static int GetEdmxVersion(string metaDataURI, string version)
        {
            // Both values must match exactly and case-sensitively to give 2. Any other namespace
            // or version, for example "4.01" or "1.0", gives 1.
            if (metaDataURI.Equals("http://docs.oasis-open.org/odata/ns/edmx") && version.Equals("4.0"))
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Edmx (メタデータ) を解析します。
        /// </summary>
        private void ParseMetadata()
        {
            // Associations are kept only in a local list; they are needed only for the navigation
            // fix-up below and are discarded after it.
            this.entitySets.Clear();
            this.entityTypes.Clear();
            this.complexTypes.Clear();

            ObjectList associations = new ObjectList();

            // After parsing, `SetEntitySetIndex(0)` selects the first set and fires its property
            // notifications; metadata without entity sets throws 432 at that point.
            this.entitySetIndex = this.propertyIndex = this.complexTypeIndex = this.navigationPropertyIndex = this.complexPropertyIndex = 0;

            this.xmlParser.ValidateXPath("/Edmx");
            // The Edmx version is taken from the root element's namespace and its `Version`
            // attribute.
            int edmxVersion = GetEdmxVersion(this.xmlParser.GetNodeNamespaceUri(), this.xmlParser.GetAttributeValueByName("Version"));

            this.xmlParser.ValidateXPath("/Edmx/DataServices");

            // Schemas are visited 1-based until `EvaluateXPath` fails. For each schema,
            // `GetNodeIndex` gives the number of children, which are then visited by position with
            // `/[n]`.
            for (int schema = 1; this.xmlParser.EvaluateXPath("/Edmx/DataServices/Schema[" + schema + "]"); schema++)
            {
                string schemaNamespace = this.xmlParser.GetAttributeValueByName("Namespace");
                int childrenSize = this.xmlParser.GetNodeIndex();

                for (int child = 1; child <= childrenSize; child++)
                {
                    string parent = "/Edmx/DataServices/Schema[" + schema + "]" + "/[" + child + "]";
                    // Moving to each child first matters because the `EntitySet`, `EntityType`,
                    // `StructuralType` and `Association` constructors read from the parser's
                    // current node.
                    this.xmlParser.ValidateXPath(parent);

                    if (EqualsIgnoreCase(this.xmlParser.GetNodeLocalName(), "EntityContainer"))
                    {
                        for (int set = 1; this.xmlParser.EvaluateXPath(parent + "/EntitySet[" + set + "]"); set++)
                        {
                            // Each `EntitySet` element in a container is read in order. Its name
                            // is announced through `SetAuthorizationHeader` before it is added to
                            // the list.
                            EntitySet entitySet = new EntitySet(schemaNamespace, this.xmlParser, edmxVersion);
                            this.SetAuthorizationHeader(entitySet.GetName());
                            this.entitySets.Add(entitySet);
                        }
                    }
                    else if (EqualsIgnoreCase(this.xmlParser.GetNodeLocalName(), "EntityType"))
                    {
                        this.entityTypes.Add(new EntityType(schemaNamespace, this.xmlParser, edmxVersion));
                    }
                    else if (EqualsIgnoreCase(this.xmlParser.GetNodeLocalName(), "ComplexType"))
                    {
                        this.complexTypes.Add(new StructuralType(schemaNamespace, this.xmlParser, edmxVersion));
                    }
                    else if (edmxVersion < 2 && EqualsIgnoreCase(this.xmlParser.GetNodeLocalName(), "Association"))
                    {
                        // Associations are collected only for Edmx versions below 2; version-2
                        // navigation properties are used as parsed.
                        associations.Add(new Association(schemaNamespace, this.xmlParser));
                    }
                }
            }

            /* before 4.0 the Association completes the Navigation Property */
            if (edmxVersion < 2)
            {
                // Before 4.0, every navigation property of every entity type is matched by
                // qualified name to an association. A miss throws 903 and ends the metadata parse
                // with the lists partly filled and no entity set selected.
                for (int typeIndex = 0; typeIndex < this.entityTypes.GetCount(); typeIndex++)
                {
                    EntityType entityType = (EntityType)this.entityTypes.Get(typeIndex);

                    for (int navIndex = 0; navIndex < entityType.GetNavigationProperties().GetCount(); navIndex++)
                    {
                        NavigationProperty navigation = (NavigationProperty)entityType.GetNavigationProperties().Get(navIndex);

                        int associationIndex = this.IndexOfElement(associations, navigation.GetRelationship(), true);
                        if (associationIndex < 0)
                        {
                            throw new CodedException(ErrorNotFound, "Cannot find relationship: " + navigation.GetRelationship() + ".");
                        }

                        Association association = (Association)associations.Get(associationIndex);

                        ((SchemaElement)navigation).SetLongDescription(association.GetLongDescription());
                        // The association's long description and summary are copied onto the
                        // navigation property before its role ends are resolved.
                        navigation.SetSummary(association.GetSummary());

                        /* From role */
                        AssociationEnd fromEnd = association.FindEnd(navigation.GetFromRole());
                        if (fromEnd == null)
                        {
                            // An association without the from role named by the navigation
                            // property throws 903.
                            throw new CodedException(ErrorNotFound, "Cannot find from role: " + navigation.GetFromRole() + ".");
                        }

                        // Four values of the from end are copied through the setters shown, and
                        // four values of the to end further down.
                        navigation.SetName(fromEnd.GetLongDescription());
                        navigation.SetLongDescription(fromEnd.GetTypeName());
                        navigation.SetMultiplicity(fromEnd.GetMultiplicity());
                        navigation.QualifyName(fromEnd.GetSummary());

                        // A delete action is copied only when non-zero. If both ends have one, the
                        // to end's value, applied later, is the one that remains.
                        if (fromEnd.GetDeleteAction() != 0)
                        {
                            navigation.SetDeleteAction(fromEnd.GetDeleteAction());
                        }

                        /* To role */
                        AssociationEnd toEnd = association.FindEnd(navigation.GetToRole());
                        if (toEnd == null)
                        {
                            // A missing to role likewise throws 903.
                            throw new CodedException(ErrorNotFound, "Cannot find to role: " + navigation.GetToRole() + ".");
                        }

                        navigation.SetEntitySetName(toEnd.GetLongDescription());
                        navigation.SetTargetEntitySetName(toEnd.GetTypeName());
                        navigation.SetFromMultiplicity(toEnd.GetMultiplicity());
                        navigation.SetPartnerEntitySet(toEnd.GetSummary());

                        // As with the from end, a zero delete action leaves the current value
                        // unchanged.
                        if (toEnd.GetDeleteAction() != 0)
                        {
                            navigation.SetDeleteAction(toEnd.GetDeleteAction());
                        }
                    }
                }
            }

            /* move to the first */
            this.SetEntitySetIndex(0);
        }

        /// <summary>
        /// 名前に一致する要素の index を返します。
        /// </summary>
        /// <param name="lpt_list">検索する一覧。</param>
        /// <param name="p_item_name">名前。</param>
        /// <param name="match_flags">namespace 付きで比較するならば true。</param>
        /// <returns>index、無ければ -1。</returns>
        private int IndexOfElement(ObjectList lpt_list, string p_item_name, bool match_flags)
        {
            // An empty name never matches and returns -1 without looking at the list.
            if (IsEmpty(p_item_name))
            {
                return -1;
            }
            else
            {
                for (int i = 0; i < lpt_list.GetCount(); i++)
                {
                    SchemaElement element = (SchemaElement)lpt_list.Get(i);
                    // With qualification each element is compared as `Namespace.Name`, otherwise
                    // by bare name, ignoring case in both forms. For example, `nw.order` matches
                    // element `Order` in namespace `NW` only when `match_flags` is true. The first
                    // match wins.
                    if (EqualsIgnoreCase(p_item_name, (match_flags ? element.GetNamespaceName() + "." : "") + element.GetName()))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// xPath に対応する Entry を返します。
        /// </summary>
        /// <param name="xPath">xPath。</param>
        /// <returns>Entry、無ければ null。</returns>
        private ODataEntry FindEntry(string xPath)
        {
            if (IsEmpty(xPath))
            {
                return null;
            }

            // The path is lowered here only for locating the entry; `GetPropertyPath` receives the
            // caller's original text.
            xPath = xPath.ToLower();

            bool isJSON = false;
            // The Atom form `entry[` is tried first; only when it is absent is the JSON form
            // `/json/value/[` searched.
            int n1 = xPath.IndexOf("entry[");
            if (n1 < 0)
            {
                n1 = xPath.IndexOf("/json/value/[");
                isJSON = true;
            }
            else
            {
                isJSON = false;
            }

            if (n1 >= 0)
            {
                // `n2` is the first `]/` in the whole path. The digits lie between the end of the
                // marker and `n2`. For example, in `/feed/entry[2]/content/properties/name` the
                // marker starts at 6, the digits at 12 and `]/` at 13, so the text is "2".
                int n2 = xPath.IndexOf("]/");
                if (n2 != -1)
                {
                    string s1;
                    if (isJSON)
                    {
                        s1 = StringUtil2.Substring(xPath, n1 + 13, n2);
                    }
                    else
                    {
                        s1 = StringUtil2.Substring(xPath, n1 + 6, n2);
                    }

                    int n3 = 0;
                    try
                    {
                        // Text that is not an integer, for example `entry[x]/`, returns null
                        // instead of throwing.
                        n3 = int.Parse(s1);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    // The number is 1-based. For example, 1 picks the first entry, while 0 or any
                    // number above the entry count returns null.
                    if (isJSON && n3 > 0 && n3 <= this.GetHashAlgorithm())
                    {
                        return (ODataEntry)this.entries.Get(n3 - 1);
                    }
                    else if (!isJSON && n3 > 0 && n3 <= this.GetHashAlgorithm())
                    {
                        return (ODataEntry)this.entries.Get(n3 - 1);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                // An unindexed `entry/` or `json/` path means the first entry, or `emptyEntry`
                // when no entries exist.
                if (xPath.IndexOf("entry/") >= 0 || xPath.IndexOf("json/") >= 0)
                {
                    if (this.GetHashAlgorithm() > 0)
                    {
                        return (ODataEntry)this.entries.Get(0);
                    }
                    else
                    {
                        return this.emptyEntry;
                    }
                }
                else
                {
                    // Any other absolute path matches no entry. A relative path, such as a bare
                    // property name, refers to the current entry.
                    if (xPath[0] == '/')
                    {
                        return null;
                    }
                    else
                    {
                        return this.CurrentEntry();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// xPath から Entry 内の property path を返します。
        /// </summary>
        /// <param name="xPath">xPath。</param>
        /// <param name="entry">Entry。</param>
        /// <returns>property path、無ければ空文字。</returns>
        private string GetPropertyPath(string xPath, ODataEntry entry)
        {
            if (IsEmpty(xPath))
            {
                return "";
            }

            int n1;
            int n2;
            int n3;

            // For JSON entries (IsAtom returns isJson) the property path is whatever follows the
            // entry part of the xPath. Paths without an entry part are returned as given.
            if (entry != null && entry.IsAtom())
            {
                // Everything after the first `]/` that follows `entry[` is the property path. For
                // example, `/feed/entry[2]/Name` gives `Name`.
                n2 = xPath.IndexOf("entry[");
                if (n2 >= 0)
                {
                    n1 = xPath.IndexOf("]/", n2);
                    return StringUtil2.Substring(xPath, n1 + 2);
                }
                else if (xPath.IndexOf("entry/") >= 0)
                {
                    // The first six characters, the length of `entry/`, are dropped. For example,
                    // `entry/Name` gives `Name`.
                    return StringUtil2.Substring(xPath, 6);
                }
                else if (xPath.IndexOf("json/value/[") >= 0)
                {
                    // The search for `]/` starts at 12, the length of `json/value/[`. A path that
                    // has no `]/` gives an empty result, which `GetValue` reports as an invalid
                    // path.
                    n1 = xPath.IndexOf("]/", 12);
                    if (n1 < 0)
                    {
                        return "";
                    }

                    return StringUtil2.Substring(xPath, n1 + 2);
                }
                else if (xPath.IndexOf("json/") >= 0)
                {
                    // The first five characters, the length of `json/`, are dropped.
                    return StringUtil2.Substring(xPath, 5);
                }

                return xPath;
            }

            // The property path starts at `properties/`, or at `content/properties/` when that
            // longer form is present. For example, `/feed/entry[1]/content/properties/Name` gives
            // `content/properties/Name`.
            n3 = xPath.IndexOf("properties/");
            if (n3 >= 0)
            {
                if (xPath.IndexOf("content/properties/") >= 0)
                {
                    n3 = xPath.IndexOf("content/properties/");
                }

                return StringUtil2.Substring(xPath, n3);
            }

            /* relative path syntax */
            string xPathFormed = null;
            // A relative name borrows its prefix from the first property of the entry, up to and
            // including `properties/`, then goes through this method again. For example, full path
            // `content/properties/ID` and name `Price` give `content/properties/Price`.
            if (entry != null && entry.GetProperties().GetCount() != 0)
            {
                xPathFormed = ((EntryProperty)entry.GetProperties().Get(0)).GetFullPath();
            }

            if (xPathFormed != null)
            {
                int n = xPathFormed.IndexOf("properties/");
                xPath = StringUtil2.Substring(xPathFormed, 0, n + "properties/".Length) + xPath;
                return this.GetPropertyPath(xPath, entry);
            }

            // With no entry, or an entry without properties, the result is empty; `GetValue` and
            // `CombinePath` then throw 207.
            return "";
        }

        /// <summary>
        /// 応答の OData version を反映します。
        /// </summary>
        /// <param name="odata_version">OData Version。</param>
        private void ApplyODataVersion(string odata_version)
        {
            // 1.0 / 2.0 / 3.0 / 4.0 / auto
            // 2.0:0 / 3.0:1 / 4.0:2 / auto:3
            if (!StringUtil2.IsNullOrEmpty(odata_version))
            {
                // Versions are matched by prefix, so "4.0;" gives 2. "1.0" and "2.0" both give 0,
                // "auto" in any case gives 3, and unknown text keeps the current effective
                // version.
                int tmp = this.effectiveODataVersion;

                if (odata_version.StartsWith("4.0"))
                {
                    tmp = 2;
                }
                else if (odata_version.StartsWith("3.0"))
                {
                    tmp = 1;
                }
                else if (odata_version.StartsWith("2.0"))
                {
                    tmp = 0;
                }
                else if (odata_version.StartsWith("1.0"))
                {
                    tmp = 0;
                }
                else if (StringUtil2.EqualsIgnoreCase(odata_version, "auto"))
                {
                    tmp = 3;
                }

                if (tmp != this.effectiveODataVersion)
                {
                    // A change is logged at level 1 with the header text before it is applied.
                    // `odataVersion` itself is never touched here.
                    this.NotifyDebug(1, "Changing OData Version to " + odata_version, "Info");

                    this.effectiveODataVersion = tmp;
                }
            }
        }

        /// <summary>
        /// Accept header を設定します。
        /// </summary>
        private void SetAcceptHeader()
        {
            // 0 - OData 2.0
            // 1 - OData 3.0
            if (this.effectiveODataVersion < 2 || this.requestFormat == 1)
            {
                // Versions 0 and 1, or any version when `requestFormat` is 1, ask for Atom or XML.
                this.SetAccept("application/atom+xml,application/atomsvc+xml,application/xml");
                return;
            }

            // 2 - OData 4.0
            if (this.effectiveODataVersion == 2 && this.requestFormat == 0)
            {
                // Version 2 with JSON format asks for full-metadata JSON.
                this.SetAccept("application/json;odata.metadata=full");
                return;
            }

            if (this.requestFormat == 0)
            {
                // Only version 3, the auto setting, reaches this line with JSON format, and it
                // asks for verbose JSON. Any `requestFormat` other than 0 or 1 with version 2 or 3
                // leaves the `Accept` value untouched.
                this.SetAccept("application/json;odata=verbose");
            }
        }

        /// <summary>
        /// OData version の header を追加します。
        /// </summary>
        private void AddVersionHeaders()
        {
            // Each version adds its own version headers. The default case, reached for 3 and any
            // other value, sends both an OData and a data-service maximum.
            switch (this.effectiveODataVersion)
            {
                case (2):
                    this.AddHeaderIfMissing("OData-MaxVersion", "4.0");
                    break;

                case (1):
                    this.AddHeaderIfMissing("MinDataServiceVersion", "3.0");
                    this.AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
                    break;

                case (0):
                    this.AddHeaderIfMissing("MinDataServiceVersion", "2.0");
                    this.AddHeaderIfMissing("MaxDataServiceVersion", "2.0");
                    break;

                default:
                    this.AddHeaderIfMissing("OData-MaxVersion", "4.0");
                    this.AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
                    break;
            }
        }

        /// <summary>
        /// header が無ければ <paramref name="key"/> を <paramref name="value"/> で追加します。
        /// </summary>
        /// <param name="key">header 名。</param>
        /// <param name="value">header の値。</param>
        private void AddHeaderIfMissing(string key, string value)
        {
            // `HasHeader` is a substring test over all extra header text, so the name appearing
            // anywhere, even inside another header's value, prevents the header from being added.
            if (!this.HasHeader(key))
            {
                // New headers are placed before the existing extra headers, each ending with CRLF.
                string h1 = key + ": " + value + "\r\n" + this.GetExtraHeaders();
                this.SetExtraHeaders(h1);
            }
        }

        /// <summary>
        /// JSON で要求を送るかを返します。
        /// </summary>
        /// <returns>JSON ならば true。</returns>
        private bool UseJson()
        {
            // JSON bodies are sent only for effective version 2 with format 0; every other
            // combination, including auto, sends Atom.
            return (this.effectiveODataVersion == 2 && this.requestFormat == 0);
        }

        /// <summary>
        /// 現在の Entry を作成します (POST)。
        /// </summary>
        public void CreateEntry()
        {
            // In auto mode the metadata is fetched first. That throws 901 without a service root,
            // replaces the schema lists, and lets a version header in the response change
            // `effectiveODataVersion` before the body format is chosen.
            if (this.effectiveODataVersion == 3)
            {
                this.GetSchema();
            }

            // Without entries this is `emptyEntry`, so whatever was set on it through the setters
            // is what gets posted.
            ODataEntry entry = this.CurrentEntry();

            string f1 = this.serviceRootUri;
            f1 = this.AppendPath(f1, this.resourcePath, this.GetDecryptedKeyName());
            f1 = this.AppendQuery(f1, this.queryString);

            this.SetAcceptHeader();

            this.AddVersionHeaders();

            if (this.UseJson())
            {
                base.SetContentType("application/json");
                // Action 2 is the code `SendCustomRequest` uses for POST. An entry in the response
                // replaces the entry list and becomes current.
                this.SendBytes(2, f1, entry.WriteJsonBytes());
                return;
            }
            else
            {
                base.SetContentType("application/atom+xml");

                // `false` is passed where the `GenerateEntryXML` setting passes `true`; the
                // namespaces come from the last XML document the parser read.
                this.SendBytes(2, f1, entry.WriteAtom(this.xmlParser.GetNamespaces(), false, this.effectiveODataVersion));
            }
        }

        /// <summary>
        /// 任意のメソッドで要求を送信します。
        /// </summary>
        /// <param name="method">メソッド (GET, HEAD, POST, PUT, DELETE, MERGE など)。</param>
        /// <param name="resource">URL。</param>
        /// <param name="body">body。</param>
        public void SendCustomRequest(string method, string resource, string body)
        {
            // A null or empty method is sent as GET.
            if (IsEmpty(method))
            {
                method = "GET";
            }

            method = method.ToUpper();

            int index = 1;
            bool overridden = false;
            // Known methods map to action codes: GET 1, POST 2, HEAD 3, PUT 5, DELETE 6. MERGE is
            // sent with action 5 and the method override set to MERGE. Any other method keeps
            // action 1 and overrides the method name with the given text.
            if (EqualsIgnoreCase(method, "GET"))
            {
                index = 1;
            }
            else if (EqualsIgnoreCase(method, "DELETE"))
            {
                index = 6;
            }
            else if (EqualsIgnoreCase(method, "HEAD"))
            {
                index = 3;
            }
            else if (EqualsIgnoreCase(method, "POST"))
            {
                index = 2;
            }
            else if (EqualsIgnoreCase(method, "PUT"))
            {
                index = 5;
            }
            else if (EqualsIgnoreCase(method, "MERGE"))
            {
                this.SetOverrideMethod(method);
                overridden = true;
                index = 5;
            }
            else
            {
                this.SetOverrideMethod(method);
                overridden = true;
            }

            try
            {
                // `resource` is used as the complete URL; the service root, resource path and
                // query string are not added. No `Accept` or version headers are set here.
                this.SendText(index, resource, body);
            }
            finally
            {
                // The override is cleared even when sending throws, so it cannot leak into the
                // next request; a method that set no override leaves the setting alone.
                if (overridden)
                {
                    this.SetOverrideMethod("");
                }
            }
        }

        /// <summary>
        /// 現在の Entry を削除します (DELETE)。
        /// </summary>
        public void DeleteEntry()
        {
            // When the current entry has an ETag and no `If-Match` appears in the extra headers,
            // one is added before the existing extra headers.
            if (!IsEmpty(this.GetPort()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetPort() + "\r\n" + this.GetExtraHeaders());
            }

            string f1 = this.serviceRootUri;
            f1 = this.AppendPath(f1, this.resourcePath, this.GetDecryptedKeyName());
            f1 = this.AppendQuery(f1, this.queryString);
            // Action 6 is the DELETE code, with an empty body.
            this.SendText(6, f1, "");

            // The local entry is removed only after the send returns; a failed request throws
            // first and leaves the list unchanged.
            this.entries.RemoveItem(this.entryIndex);
            // When the cursor now lies past the end, it moves to the last entry. For example,
            // deleting index 2 of 3 leaves 2 entries, so entry 1 is selected and its edit link
            // becomes the resource path. Deleting the only entry gives -1, which clears the list.
            if (this.entryIndex >= this.entries.GetCount())
            {
                this.EncodeGsm7Char(this.entries.GetCount() - 1);
            }
        }

        /// <summary>
        /// 指定された HTTP header 名が含まれているかを返します。
        /// </summary>
        /// <param name="field">header 名。</param>
        /// <returns>含まれているならば true。</returns>
        private bool HasHeader(string field)
        {
            // The request's extra headers and the stored extra headers are searched together.
            string httpHeader = this.GetExtraHeaders() + this.otherHeaders;
            if (IsEmpty(httpHeader))
            {
                return false;
            }

            // Both sides are lowered, so the match ignores case; any occurrence of the name
            // counts, not only one at the start of a header line.
            httpHeader = httpHeader.ToLower();
            return httpHeader.IndexOf(field.ToLower()) >= 0;
        }

        /// <summary>
        /// 指定された xPath の値を返します。
        /// </summary>
        /// <param name="x3Path">xPath。</param>
        /// <returns>値。</returns>
        public string GetValue(string x3Path)
        {
            // The entry is found from the lowered path, while the property path is taken from the
            // original text.
            ODataEntry entry = this.FindEntry(x3Path);
            string propPath = this.GetPropertyPath(x3Path, entry);
            // Both an entry and a non-empty property path are required; otherwise 207 is thrown.
            if (entry != null && !IsEmpty(propPath))
            {
                return entry.GetProperty(propPath);
            }
            else
            {
                throw new CodedException(207, "Invalid xPath, please check if xPath is correct.");
            }
        }

        /// <summary>
        /// 指定された xPath に値を設定します。
        /// </summary>
        /// <param name="x3Path">xPath。</param>
        /// <param name="data">値。</param>
        public void CombinePath(string x3Path, string data)
        {
            ODataEntry entry = this.FindEntry(x3Path);
            string prop_path = this.GetPropertyPath(x3Path, entry);
            if (entry != null && !IsEmpty(prop_path))
            {
                // Only the local entry changes; nothing is sent. `UpdateProperty` calls this after
                // its own request succeeds.
                entry.SetProperty(prop_path, data);
            }
            else
            {
                throw new CodedException(207, "Invalid xPath, please check if xPath is correct.");
            }
        }

        /// <summary>
        /// メタデータを要求します。
        /// </summary>
        public void GetSchema()
        {
            // The service root is required; without it 901 is thrown and nothing is sent.
            if (IsEmpty(this.serviceRootUri))
            {
                throw new CodedException(ErrorNoServiceRoot, "The ServiceRootURI must be set before get schema.");
            }

            string r1 = this.serviceRootUri;
            if (r1.IndexOf("$metadata") < 0)
            {
                r1 = this.AppendPath(r1, "$metadata", false);
            }

            // The metadata is fetched with GET (action 1) using only the service root. The
            // resource path, the query string and the version headers are not added.
            this.SendText(1, r1, "");
        }

        /// <summary>
        /// Entry の一覧を要求します (GET)。
        /// </summary>
        public void ListEntries()
        {
            // Listing also requires a service root and throws 901 without one.
            if (IsEmpty(this.serviceRootUri))
            {
                throw new CodedException(ErrorNoServiceRoot, "The ServiceRootURI must be set before do action.");
            }

            string send_request_uri = this.serviceRootUri;
            send_request_uri = this.AppendPath(send_request_uri, this.resourcePath, this.GetDecryptedKeyName());
            send_request_uri = this.AppendQuery(send_request_uri, this.queryString);
            // The options are appended in a fixed order: query string, `$filter`, `$orderby`,
            // `$select`, `$skip`, `$top`, `$skiptoken`, each value encoded. For example, skip "10"
            // and top "5" with no query give `…?$skip=10&$top=5`.
            if (!IsEmpty(this.filter))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$filter=" + this.EncodeUrlPart(this.filter, true));
            }

            if (!IsEmpty(this.orderBy))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$orderby=" + this.EncodeUrlPart(this.orderBy, true));
            }

            if (!IsEmpty(this.select))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$select=" + this.EncodeUrlPart(this.select, true));
            }

            if (!IsEmpty(this.skip))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$skip=" + this.EncodeUrlPart(this.skip, true));
            }

            if (!IsEmpty(this.top))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$top=" + this.EncodeUrlPart(this.top, true));
            }

            // The token stored from the last next link is sent automatically, so repeated calls
            // page forward until it is cleared with `SetAuthorizationValue`.
            if (!IsEmpty(this.skipToken))
            {
                send_request_uri = this.AppendQuery(send_request_uri, "$skiptoken=" + this.EncodeUrlPart(this.skipToken, true));
            }

            this.SetAcceptHeader();

            this.AddVersionHeaders();

            // A feed in the response replaces the entries and selects the first one, which also
            // moves `resourcePath` to that entry's edit link.
            this.SendText(1, send_request_uri, "");
        }

        /// <summary>
        /// 状態を初期化します。
        /// </summary>
        public override void Reinitialize()
        {
            // Does the same reset as the constructor; the service root, resource path and query
            // options survive it.
            this.Initialize();
        }

        /// <summary>
        /// 名前で EntitySet を選択します。
        /// </summary>
        /// <param name="tableURI">EntitySet 名。</param>
        public void SelectEntitySet(string tableURI)
        {
            // Sets are matched by unqualified name, ignoring case. A miss throws 432 with the name
            // in the message.
            int index = this.IndexOfElement(this.entitySets, tableURI, false);
            if (index < 0)
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Could not find schema entity: " + tableURI + ".");
            }

            this.SetEntitySetIndex(index);
        }

        /// <summary>
        /// 名前で Property を選択します。
        /// </summary>
        /// <param name="columnName">Property 名。</param>
        public void SelectProperty(string columnName)
        {
            // Without a selected entity set no property can be found, so 432 is thrown.
            EntityType entityType = this.GetCurrentEntityType();
            if (entityType == null)
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Could not find schema property: " + columnName + ".");
            }

            // Properties are also matched by unqualified name, ignoring case.
            int index = this.IndexOfElement(entityType.GetProperties(), columnName, false);
            if (index < 0)
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Could not find schema property: " + columnName + ".");
            }

            // The checked setter re-checks the range and then moves the complex type cursor to
            // match the property's type.
            this.ExecuteAction2(index);
        }

        /// <summary>
        /// 名前で ComplexType を選択します。
        /// </summary>
        /// <param name="value">ComplexType 名。</param>
        public void SetUserName(string value)
        {
            // Complex types are matched by unqualified name here, whereas `SelectPropertyCore`
            // matches them by qualified name.
            int index = this.IndexOfElement(this.complexTypes, value, false);
            if (index < 0)
            {
                throw new CodedException(ErrorIndexOutOfBounds, "Could not find schema complex type: " + value + ".");
            }

            this.complexTypeIndex = index;
            // The type index is already changed when the property index is set. A complex type
            // without properties therefore throws 432 after the switch has happened.
            this.SetComplexPropertyIndex(0);
        }

        /// <summary>
        /// 現在の Entry を更新します (PUT)。
        /// </summary>
        public void UpdateEntry()
        {
            // Unlike `CreateEntry`, no metadata is fetched first, so the body format follows
            // whatever effective version is current.
            ODataEntry entry = this.CurrentEntry();

            // The same conditional `If-Match` rule as `DeleteEntry`, using the current entry's
            // ETag.
            if (!IsEmpty(this.GetPort()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetPort() + "\r\n" + this.GetExtraHeaders());
            }

            string f1 = this.serviceRootUri;
            f1 = this.AppendPath(f1, this.resourcePath, this.GetDecryptedKeyName());
            f1 = this.AppendQuery(f1, this.queryString);

            this.SetAcceptHeader();

            this.AddVersionHeaders();

            if (this.UseJson())
            {
                base.SetContentType("application/json");
                // Action 5 is the PUT code. The whole entry is serialised, not just the changed
                // values.
                this.SendBytes(5, f1, entry.WriteJsonBytes());
            }
            else
            {
                base.SetContentType("application/atom+xml");

                this.SendBytes(5, f1, entry.WriteAtom(this.xmlParser.GetNamespaces(), false, this.effectiveODataVersion));
            }
        }

        /// <summary>
        /// 指定された xPath の値だけを更新します。
        /// </summary>
        /// <param name="xpath">xPath。</param>
        /// <param name="value">値。</param>
        public void UpdateProperty(string xpath, string value)
        {
            byte[] body;

            // This flag stays true unless the JSON path is not found. When false, the local entry
            // is not updated after the send.
            bool needs_action_after_this = true;

            string odata_method = "";

            // Auto mode fetches metadata first, as `CreateEntry` does, so a version header can
            // settle the format before it is chosen.
            if (this.effectiveODataVersion == 3)
            {
                this.GetSchema();
            }

            if (this.UseJson())
            {
                int type;

                // The `xpath` text is used both as a JSON parser path and as the property name in
                // the patch. When the node exists, its type comes from `GetNodeCount`; otherwise
                // type 2 is used, with the comment marking it as string.
                if (this.jsonParser.TryNavigate(xpath))
                {
                    type = this.jsonParser.GetNodeCount();
                }
                else
                {
                    type = 2; /* string */
                    needs_action_after_this = false;
                }

                string entity = this.GetEntryType();
                // The entry type gets a leading `#` when it lacks one; for example, `NW.Product`
                // becomes `#NW.Product`.
                if (!StringUtil2.IsNullOrEmpty(entity) && entity[0] != '#')
                {
                    entity = "#" + entity;
                }

                ObjectList lpt_request_data = new ObjectList();
                if (!StringUtil2.IsNullOrEmpty(entity))
                {
                    // `@odata.type` is listed before the changed property, and only when the entry
                    // has a type name.
                    lpt_request_data.Add(new PendingProperty("@odata.type", entity, 2));
                }

                lpt_request_data.Add(new PendingProperty(xpath, value, type));

                JsonPayloadWriter writer = new JsonPayloadWriter();
                body = writer.WriteEntry(lpt_request_data);

                // JSON changes go out as PATCH through the method override while still using
                // action 5.
                odata_method = "PATCH";

                base.SetContentType("application/json");
            }
            else
            {
                // For XML, the parser moves to the node at `xpath`. Its name, the value `GetValue`
                // returns and its attributes are copied into a new one-element document.
                this.xmlParser.ValidateXPath(xpath);

                XmlNode2 node = this.xmlParser.CurrentNode;
                XmlWriter writer = new XmlWriter(null, ((AuthenticatorSettings)this).charset);

                writer.SetIndent(" ");
                // The declaration is written first, and the charset is taken from the base
                // settings, so the body encoding follows that setting.
                writer.WriteDeclaration("1.0", true, true);

                writer.WriteStartElement(node.GetName(), node.GetValue());

                /* NameSpace definition */
                for (int i = 0; i < this.xmlParser.GetNamespaces().GetCount(); i++)
                {
                    XmlAttribute ns = (XmlAttribute)this.xmlParser.GetNamespaces().Get(i);

                    string attrName = "xmlns";
                    if (!IsEmpty(ns.GetName()))
                    {
                        attrName += (":" + ns.GetName());
                    }

                    writer.WriteAttribute(attrName, "", ns.GetValue());
                }

                // The node's own attributes are copied as `prefix:localName`, or just the local
                // name when there is no prefix.
                for (int i = 0; i < node.namespaces.GetCount(); i++)
                {
                    XmlAttribute2 attribute = (XmlAttribute2)node.namespaces.GetAt(i);

                    string attrName = attribute.GetPrefix();
                    if (!IsEmpty(attrName))
                    {
                        attrName += ":";
                    }

                    attrName += attribute.GetLocalName();

                    writer.WriteAttribute(attrName, attribute.GetValue(), attribute.GetRawValue());
                }

                // The new value becomes the element's only text content.
                writer.WriteText(value);

                writer.EndDocument();

                body = writer.ToBytes();

                // The XML branch sets no method override, so action 5 is sent as is.
                base.SetContentType("application/xml");
            }

            // `If-Match` is added only after the body is built and just before sending, under the
            // same rule as the other update methods.
            if (!IsEmpty(this.GetPort()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetPort() + "\r\n" + this.GetExtraHeaders());
            }

            string f1 = this.serviceRootUri;
            f1 = this.AppendPath(f1, this.resourcePath, this.GetDecryptedKeyName());
            f1 = this.AppendQuery(f1, this.queryString);

            if (!StringUtil2.IsNullOrEmpty(odata_method))
            {
                this.SetOverrideMethod(odata_method);
            }

            // The override is cleared in `finally` so that a failed PATCH does not affect later
            // requests.
            try
            {
                this.SendBytes(5, f1, body);
            }
            finally
            {
                if (!StringUtil2.IsNullOrEmpty(odata_method))
                {
                    this.SetOverrideMethod("");
                }
            }

            // The local entry is updated only after the server accepted the change. This can still
            // throw 207 when `FindEntry` or `GetPropertyPath` cannot resolve the path.
            if (needs_action_after_this)
            {
                this.CombinePath(xpath, value);
            }

            // A new ETag found in the headers replaces the current entry's ETag, so the next
            // conditional request matches the server's version.
            string etag = this.FindETagHeader();
            if (!IsEmpty(etag))
            {
                this.SetEntryETag(etag);
            }
        }

        /// <summary>
        /// 指定された xPath の node が有るかを返します。
        /// </summary>
        /// <param name="tag">xPath。</param>
        /// <returns>有れば true。</returns>
        public bool SetPassword(string tag)
        {
            // Only the XML parser's document is searched; a document read by the JSON parser is
            // not checked here.
            return this.xmlParser.HasXPathNode(tag);
        }

        /// <summary>
        /// 名前で指定された設定を取得または設定します。
        /// </summary>
        /// <param name="args">設定の要求。</param>
        /// <returns>取得した値、設定の場合は空文字。</returns>
        protected internal override string GetContentText(ConfigRequest args)
        {
            // The transferred headers can only be read; setting this name changes nothing and
            // returns an empty string.
            if (args.IsNamed("TransferredHeaders"))
            {
                if (args.IsGet())
                {
                    return this.GetResponseHeaders();
                }
            }
            else if ((args.IsNamed("ReadFile") || args.IsNamed("ReadJSONFile")) && !args.IsGet())
            {
                ByteBuffer4 buffer = new ByteBuffer4();

                ByteStream stream = null;
                try
                {
                    stream = (ByteStream)new BufferedInput(new FileInputStream(args.GetStringValue()));

                    // The file is read in 16 KB chunks until a read returns 0 or less, and every
                    // chunk is appended to one buffer.
                    byte[] chunk = new byte[16 * 1024];
                    int length = 0;
                    while ((length = stream.ReadBytes(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.AppendRange(chunk, 0, length);
                    }
                }
                catch (IOException)
                {
                    // Any read failure becomes error 305 carrying the file path.
                    throw new CodedException(305, "Can't read file \"" + args.GetStringValue() + "\".");
                }
                finally
                {
                    if (stream != null)
                    {
                        try
                        {
                            // The stream is closed whether or not reading failed, and errors while
                            // closing are ignored.
                            stream.CloseStream();
                        }
                        catch (IOException)
                        {
                            /* ignore */
                        }
                    }
                }

                if (args.IsNamed("ReadJSONFile"))
                {
                    // The file content is parsed as if it were a response: a JSON file with an
                    // empty content type, any other file as XML, with the same effects on entries
                    // or schema.
                    this.ParseJson(buffer.ToRawString(), "");
                }
                else
                {
                    this.ParseXml(buffer.ToRawString());
                }
            }
            else if (args.IsNamed("NameAndEmailFormat"))
            {
                if (args.IsGet())
                {
                    return string.Concat(this.GetNameAndEmailFormat());
                }
                else
                {
                    // Values outside 0..2 throw 905 from `SetNameAndEmailFormat`.
                    this.SetNameAndEmailFormat(args.GetIntValue());
                }
            }
            else if (args.IsNamed("GenerateEntryXML") && args.IsGet())
            {
                // Only a get produces output, the current entry as Atom text converted to a
                // Latin-1 string; a set of this name falls through to the base class.
                return StringUtil2.ToLatin1String(this.CurrentEntry().WriteAtom(this.xmlParser.GetNamespaces(), true, this.effectiveODataVersion));
            }
            else if (args.IsNamed("EncodeResourcePath"))
            {
                if (args.IsGet())
                {
                    // The flag is returned as the text form of a boolean, for example "True" or
                    // "False".
                    return this.GetDecryptedKeyName().ToString() ?? "";
                }
                else
                {
                    this.SetEncodeResourcePath(args.GetBoolValue());
                }
            }
            else if (args.IsNamed("RequestFormat"))
            {
                if (args.IsGet())
                {
                    return string.Concat(this.requestFormat);
                }

                // Any integer is stored without a range check; the request code treats only 0 and
                // 1 as known values.
                this.requestFormat = args.GetIntValue();
            }
            else
            {
                // Every unknown name is handled by the base class.
                return base.GetContentText(args);
            }

            // Every set handled here returns an empty string.
            return "";
        }

        /// <summary>
        /// EntitySet のイベントを通知します。
        /// </summary>
        /// <param name="tag">EntitySet 名。</param>
        public void SetAuthorizationHeader(string tag)
        {
            if (this.events != null)
            {
                // Called once for each entity set while metadata is parsed, before the set is
                // added to the list.
                this.events.FireEntitySet(tag);
            }
        }

        /// <summary>
        /// 指定された Entry のイベントを通知します。
        /// </summary>
        /// <param name="entry">Entry。</param>
        private void RaiseEntry(ODataEntry entry)
        {
            // The entry's id, title, summary and ETag are passed as they stand right after
            // parsing.
            this.FireEntry(entry.GetIdentity(), entry.GetTitle(), entry.GetSummary(), entry.GetETag());
        }

        /// <summary>
        /// Entry のイベントを通知します。
        /// </summary>
        /// <param name="id">id。</param>
        /// <param name="title">title。</param>
        /// <param name="summary">summary。</param>
        /// <param name="etag">ETag。</param>
        public void FireEntry(string id, string title, string summary, string etag)
        {
            if (this.events != null)
            {
                // Forwarded only when the host implements `IClientOptions`, as are all the
                // notifications below.
                this.events.FireEntry(id, title, summary, etag);
            }
        }

        /// <summary>
        /// Property のイベントを通知します。
        /// </summary>
        /// <param name="name">name。</param>
        /// <param name="typeName">type。</param>
        /// <param name="nullable">nullable。</param>
        public void FireProperty(string name, string typeName, bool nullable)
        {
            if (this.events != null)
            {
                this.events.FireProperty(name, typeName, nullable);
            }
        }

        /// <summary>
        /// 接続のイベントを通知します。
        /// </summary>
        /// <param name="number">番号。</param>
        /// <param name="message">メッセージ。</param>
        public override void OnBound(int number, string message)
        {
            if (this.events != null)
            {
                // The connected notification is forwarded without any base-class call, unlike the
                // disconnect handler.
                this.events.FireConnected(number, message);
            }
        }

        /// <summary>
        /// 切断のイベントを通知します。
        /// </summary>
        /// <param name="number">番号。</param>
        /// <param name="message">メッセージ。</param>
        public override void OnDisconnected(int number, string message)
        {
            // The base class handles the disconnect before the host is told about it.
            base.OnDisconnected(number, message);
            if (this.events != null)
            {
                this.events.FireDisconnected(number, message);
            }
        }

        /// <summary>
        /// Header のイベントを通知し、OData version の header を反映します。
        /// </summary>
        /// <param name="field">ヘッダ名。</param>
        /// <param name="value">値。</param>
        public override void NotifyHeader(string field, string value)
        {
            // Version headers are applied before the host is notified, so a handler already sees
            // the updated effective version. Both names are compared ignoring case.
            if (StringUtil2.EqualsIgnoreCase(field, "OData-Version") || StringUtil2.EqualsIgnoreCase(field, "DataServiceVersion"))
            {
                this.ApplyODataVersion(value);
            }

            if (this.events != null)
            {
                // Every header is forwarded, including the version headers just applied.
                this.events.FireHeader(field, value);
            }
        }

        /// <summary>
        /// Cookie のイベントを通知します。
        /// </summary>
        /// <param name="name">名前。</param>
        /// <param name="value">値。</param>
        /// <param name="expires">期限。</param>
        /// <param name="domain">ドメイン。</param>
        /// <param name="path">パス。</param>
        /// <param name="secure">secure。</param>
        public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (this.events != null)
            {
                // Cookie data is forwarded unchanged; this class keeps none of it.
                this.events.FireSetCookie(name, value, expires, domain, path, secure);
            }
        }

        /// <summary>
        /// 受信開始のイベントを通知します。
        /// </summary>
        /// <param name="direction">方向。</param>
        public override void OnProgressStep(int direction)
        {
            // Only direction 1 is forwarded; any other direction is dropped without notice.
            if (direction == 1 && this.events != null)
            {
                this.events.FireStartTransfer(direction);
            }
        }

        /// <summary>
        /// 受信データのイベントを通知します。
        /// </summary>
        /// <param name="direction">方向。</param>
        /// <param name="bytesTransferred">転送済みバイト数。</param>
        /// <param name="percentDone">進捗。</param>
        /// <param name="text">データ。</param>
        public override void NotifyTransferData(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (direction == 1 && this.events != null)
            {
                // Data chunks are forwarded only for direction 1, with byte and percent counts as
                // the base class reports them.
                this.events.FireTransfer(direction, bytesTransferred, percentDone, text);
            }
        }

        /// <summary>
        /// 受信終了のイベントを通知します。
        /// </summary>
        /// <param name="direction">方向。</param>
        public override void OnFinished(int direction)
        {
            if (direction == 1 && this.events != null)
            {
                // The end of a transfer is forwarded only for direction 1, matching the start and
                // data notifications.
                this.events.FireEndTransfer(direction);
            }
        }

        /// <summary>
        /// 状態のイベントを通知します。
        /// </summary>
        /// <param name="number">番号。</param>
        /// <param name="message">メッセージ。</param>
        public override void OnStatus(int number, string message)
        {
            if (this.events != null)
            {
                // Status messages are forwarded for every number.
                this.events.FireStatus(number, message);
            }
        }

        /// <summary>
        /// 応答ステータスのイベントを通知します。
        /// </summary>
        /// <param name="httpVersion">HTTP version。</param>
        /// <param name="statusCode">ステータスコード。</param>
        /// <param name="description">説明。</param>
        public override void NotifyResponseStatus(string httpVersion, int statusCode, string description)
        {
            if (this.events != null)
            {
                // The response status line values are forwarded as given.
                this.events.FireResponseStatus(httpVersion, statusCode, description);
            }
        }

        /// <summary>
        /// ログのイベントを通知します。
        /// </summary>
        /// <param name="logLevel">ログレベル。</param>
        /// <param name="message">メッセージ。</param>
        /// <param name="logType">種類。</param>
        public override void NotifyDebug(int logLevel, string message, string logType)
        {
            if (this.events != null)
            {
                // `ApplyODataVersion` logs version changes through this method at level 1.
                this.events.FireLog(logLevel, message, logType);
            }
        }
    }
}

/*
 * Runs rows from a query or an HTTP reply through an ordered chain of transform steps, and holds
 * the helpers and exception builders those steps use. TransformChain2.Execute calls ReadSettings
 * on every step in list order, then Dispatch, which feeds rows to AddRow, then Complete on every
 * step. For each row, AddRow calls OnRow and then CanProcess on each step in turn, and Apply when
 * CanProcess is true. A step's SignalsProgress stops the row from being pushed, and its
 * StopsOnApply skips the steps after it for that row. HttpRequestExecutor is a chain whose
 * Dispatch sends an HTTP request and passes the reply bytes to a decoder and a record writer;
 * parsed rows come back through OnRowRead into AddRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Writes fixed values into every row. Each pair is collected for the "other:mirrortooutput"
    /// column setting, and its second string is stored as the value itself. ColumnCopyTransform, by
    /// contrast, reads its second string as the name of a row attribute to copy from.
    /// </summary>
    internal class MirrorToOutputTransform : TransformStep
    {
        // ExtraColumn names to copy over.
        protected internal ItemList2<string[]> pairs = new ItemList2<string[]>();

        public override void ReadSettings(RequestContext3 context)
        {
            // The column set comes from the table named by the "tablename" setting.
            var menu = ProviderHelper.GetColumnSetFromRequest(context, context.GetValue("tablename"));

            foreach (var column in menu.GetColumns())
            {
                // pairs is not cleared first, so a second ReadSettings call on the same instance
                // appends the entries again.
                ProviderHelper.CollectColumnMapping(column, context, "other:mirrortooutput", pairs);
            }
        }

        public override void Apply(DataRow2 row)
        {
            for (int i = 0; i < pairs.GetCount(); i++)
            {
                string[] pair = pairs.Get(i);

                // An entry with an empty name or an empty value is skipped, so this step never
                // sets an attribute to empty.
                if (!StringUtil.IsNullOrEmpty(pair[0]) && !StringUtil.IsNullOrEmpty(pair[1]))
                {
                    row.SetAttributeValue(pair[0], pair[1]);
                }
            }
        }
    }

    /// <summary>
    /// Base step with neutral defaults. CanProcess is true, both flags are false and every hook
    /// does nothing, so a subclass that only overrides Apply changes each row and then lets the
    /// next steps run and the row be pushed.
    /// </summary>
    internal abstract class TransformStep : ITransform
    {
        public TransformStep()
            : this(false, false)
        {
        }

        /// <summary>
        /// Both flags only take effect in AddRow after CanProcess returned true. stopsOnApply skips
        /// the steps after this one for that row, and signalsProgress keeps the row from being
        /// pushed.
        /// </summary>
        public TransformStep(bool stopsOnApply, bool signalsProgress)
        {
            this.stopsOnApply = stopsOnApply;
            this.signalsProgress = signalsProgress;
        }

        /// <summary>
        /// Called once, after Dispatch has fed every row, in the same step order as ReadSettings.
        /// </summary>
        public virtual void Complete(RequestContext3 context)
        {
        }

        /// <summary>
        /// Called once per Execute, before any row arrives. Steps reset or build their per-run
        /// state here.
        /// </summary>
        public virtual void ReadSettings(RequestContext3 context)
        {
        }
        /// <summary>
        /// Called for every row that reaches this step, before CanProcess, even when the step will
        /// not apply. Steps use it to count or inspect rows before CanProcess decides.
        /// </summary>
        public virtual void OnRow(DataRow2 row)
        {
        }

        // should we pass the records along.
        public virtual bool CanProcess()
        {
            return true;
        }

        public virtual bool StopsOnApply()
        {
            return stopsOnApply;
        }

        public virtual bool SignalsProgress()
        {
            return signalsProgress;
        }

        /// <summary>
        /// Changes the row in place. AddRow only calls it when CanProcess returned true for this
        /// row.
        /// </summary>
        public abstract void Apply(DataRow2 row);

        private bool stopsOnApply;

        private bool signalsProgress;
    }

    /// <summary>
    /// Takes the first row it applies to as the header. It builds a name-to-position map and
    /// attaches it as a PropertyMap to that row and every later one. While the header row is
    /// handled, both flags are true, so that row is not pushed and later steps never see it. For
    /// example, header cells ["Id", null, ["A","B"]] give rows@next 0, Id 1, "" 2, A 3, B 4.
    /// </summary>
    internal class HeaderRowsTransform : TransformStep
    {
        /// <summary>
        /// Built once from the header row. A size of zero is the only test for "no header seen
        /// yet".
        /// </summary>
        KeyValueMap<string, int> columnIndexes = new KeyValueMap<string, int>();

        private bool hasHeader;

        private bool pushDummy;

        /// <summary>
        /// True only while the header row is in Apply. AddRow reads SignalsProgress and
        /// StopsOnApply right after Apply, so they see the value for the current row.
        /// </summary>
        private bool isHeaderRow;
        public override void ReadSettings(RequestContext3 context)
        {
            this.hasHeader = StringUtil.ToBoolean(context.GetValue("header"), false);
            pushDummy = StringUtil.ToBoolean(context.GetValue("transform:pushdummy"), false);
        }

        public override void Apply(DataRow2 row)
        {
            // An empty header row still adds rows@next, so the map is never empty again after the
            // first applied row.
            if (columnIndexes.GetSize() == 0)
            {
                isHeaderRow = true;
                int index = 0;

                // Position 0 is reserved for rows@next, so header names start at 1.
                // SchemaGenerationTransform leaves rows@next out when it writes columns.
                columnIndexes.Put("rows@next", index++);
                foreach (var value in row.GetArrayList())
                {
                    // A null header cell takes the empty-string name.
                    if (value == null)
                        columnIndexes.Put("", index++);
                    else if (value is ObjectList3)
                    {
                        // A cell holding a nested list gives each of its names its own consecutive
                        // position.
                        foreach (var name in (ObjectList3)value)
                        {
                            columnIndexes.Put((String)name, index++);
                        }
                    }
                    else
                    {
                        columnIndexes.Put((String)value, index++);
                    }
                }
            }
            else
            {
                isHeaderRow = false;
                // Any data row after the header clears pushDummy. Complete therefore only builds
                // the dummy values when nothing followed the header.
                pushDummy = false;
            }
            // Every row, the header included, gets a PropertyMap built from the same columnIndexes
            // map.
            row.SetHashtable(new PropertyMap(columnIndexes));
        }

        /// <summary>
        /// When the "header" setting is false or absent, rows pass through untouched and no map is
        /// attached.
        /// </summary>
        public override bool CanProcess()
        {
            return hasHeader;
        }

        public override bool SignalsProgress()
        {
            return isHeaderRow;
        }

        public override bool StopsOnApply()
        {
            return isHeaderRow;
        }

        public override void Complete(RequestContext3 context)
        {
            // Fills the work item with one "a" per map entry, rows@next included, so a three-name
            // header gives four values. The work item is not pushed here.
            if (pushDummy)
            {
                var values = new ObjectList3();
                for (int i = 0; i < columnIndexes.Count; i++)
                {
                    values.Add("a");
                }
                context.GetWorkItem().SetArrayList(values);
            }
        }
    }

    /// <summary>
    /// Finds the columns whose "iscurrency" setting is true. In each row it removes currency
    /// symbols and '%' from their values through StripCurrency.
    /// </summary>
    internal class CurrencyColumnsTransform : TransformStep
    {
        ItemList<String> currencyColumns;

        public CurrencyColumnsTransform()
        {
            currencyColumns = new ItemList<string>();
        }
        public override void ReadSettings(RequestContext3 context)
        {
            // Columns come from the table named by the "tablename" setting. A column whose
            // iscurrency value cannot be read as a boolean counts as false.
            var menu = ProviderHelper.ListColumnsFromRequest(context, context.GetValue("tablename"));

            foreach (var column in menu)
            {
                if (StringUtil.ToBoolean(column.GetExtraInfo("iscurrency"), false))
                {
                    currencyColumns.Add(column.GetColumnName());
                }
            }
        }

        public override void Apply(DataRow2 row)
        {
            using (ItemEnumerator2<String> e = currencyColumns.GetIterator())
            {
                while (e.MoveNext())
                {
                    String name = e.Current;
                    // StripCurrency reads value.Length, so a currency column missing from a row is
                    // left as it is.
                    if (row.GetValue(name) != null)
                        row.SetAttributeValue(name, ConnectionHelper.StripCurrency(row.GetValue(name)));
                }
            }
        }
    }

    /// <summary>
    /// Fills columns that live inside a JSON value held in another column of the same row. A column
    /// with "other:isInsideAggregate" set to "Source_Value" gets the Value field of the first
    /// record parsed from the row's Source column.
    /// </summary>
    internal class JsonAggregateTransform : TransformStep
    {
        protected internal ItemList2<string[]> aggregates = new ItemList2<string[]>();
        internal JsonRecordReader jsonProcessor;

        public override void ReadSettings(RequestContext3 context)
        {
            var columnSet = ProviderHelper.GetColumnSetFromRequest(context, context.GetValue("TableName"));

            TemplateEngine engine = new TemplateEngine();
            // One reader is created per ReadSettings and reused for every row.
            this.jsonProcessor = new JsonRecordReader(engine.CreateExecutor());
            this.jsonProcessor.SetEmitElementOrder(false);

            foreach (var column in columnSet.GetColumns())
            {
                if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:isInsideAggregate")))
                {
                    // Only the parts before and after the first underscore are used. For example,
                    // "Address_City" makes the target column read City from the JSON in Address.
                    String[] parts = StringUtil.Split(column.GetExtraInfo("other:isInsideAggregate"), "_");
                    String sourceColumn = parts[0];
                    String valueName = parts[1];
                    // Stored as {target column, source column, value name}. Apply indexes the
                    // array in that order.
                    this.aggregates.Add(new String[] { column.GetColumnName(), sourceColumn, valueName });
                }
            }
        }

        public override void Apply(DataRow2 row)
        {
            for (int i = 0; i < this.aggregates.GetCount(); i++)
            {
                String[] aggregate = (String[])this.aggregates.Get(i);

                // When the source column is empty, the target column is left as it was.
                if (!StringUtil.IsNullOrEmpty(row.GetValue(aggregate[1])))
                {
                    // Each row's JSON is parsed at the "/json" path, and only the first record
                    // read is used.
                    this.jsonProcessor.ReadJsonAt(row.GetValue(aggregate[1]), "/json");
                    var record = this.jsonProcessor.GetRecords().GetItem(0);
                    row.SetAttributeValue(aggregate[0], record.GetValue(aggregate[2]));
                }
            }
        }

        /// <summary>
        /// Without any aggregate column the step never applies, so rows pass through unchanged.
        /// </summary>
        public override bool CanProcess()
        {
            return aggregates.GetCount() > 0;
        }
    }

    /// <summary>
    /// Infers column types from the first rows and, in Complete, pushes one schema row per column.
    /// Because base(false, true) sets signalsProgress, scanned rows are not pushed, so the output
    /// is the schema. With RowScanDepth 100, OnRow makes rowsScanned 1 to 100 for the first 100
    /// rows, and those are applied. Row 101 makes it 101 and passes through.
    /// </summary>
    internal class SchemaGenerationTransform : TransformStep
    {
        private TypeInferenceContext typeContext;
        private int rowScanDepth;
        private int rowsScanned;
        private String tableName;
        private String primaryKey;
        private Boolean useSimpleNames;
        private String typeDetectionScheme;

        public SchemaGenerationTransform() : base(false, true)
        {
        }

        /// <summary>
        /// Maps each column name to the position found in the row's attached hashtable, as set up
        /// by HeaderRowsTransform. Complete uses these positions as the Ordinal values.
        /// </summary>
        KeyValueMap<String, int> columnOrdinals = new KeyValueMap<String, int>();
        public override void ReadSettings(RequestContext3 context)
        {
            this.typeContext = new TypeInferenceContext();

            // Defaults to 100 when the setting is missing or not a number.
            rowScanDepth = StringUtil.ToInt(context.GetValue("RowScanDepth"), 100);
            rowsScanned = 0;

            tableName = context.GetValue("TableName");
            useSimpleNames = StringUtil.ToBoolean(context.GetValue("UseSimpleNames"), false);

            // Empty rather than null when absent, so the checks below can use IsNullOrEmpty and
            // compare names to it.
            primaryKey = StringUtil.ValueOrDefault(context.GetValue("PrimaryKey"), "");
            typeDetectionScheme = context.GetValue("TypeDetectionScheme");
            var culture = context.GetValue("culture");

            if (!StringUtil.IsNullOrEmpty(culture))
            {
                this.typeContext.SetCulture(culture);
            }
        }

        public override void OnRow(DataRow2 row)
        {
            // AddRow calls OnRow before CanProcess, so the first row is counted as 1 before the
            // depth check.
            rowsScanned = rowsScanned + 1;
        }

        public override void Apply(DataRow2 row)
        {
            foreach (String s in row.GetNames())
            {
                // Only names that are present in the attached map and are not empty are used for
                // type inference and ordinals.
                if (row.GetHashtable().ContainsKey(s) && !StringUtil.IsNullOrEmpty(s))
                {

                    columnOrdinals.Put(s, (int)row.GetHashtable()[s]);
                    // Inference builds up per column name across all scanned rows.
                    this.typeContext.InferType(s, row.GetValue(s));
                }
            }
        }

        public override bool CanProcess()
        {
            return rowsScanned <= rowScanDepth;
        }

        /// <summary>
        /// Must fold in the work item before any WriteColumn call, because WriteColumn clears that
        /// same work item.
        /// </summary>
        public override void Complete(RequestContext3 context)
        {

            if (context.GetWorkItem().GetArrayList().Count > 0)
            {
                Apply(context.GetWorkItem());
            }

            // The key column is always written first, typed as string with ordinal 1, whether or
            // not it appeared in the data.
            if (!StringUtil.IsNullOrEmpty(primaryKey))
            {
                ColumnTypeInferrer keyColumn = new ColumnTypeInferrer(primaryKey);
                keyColumn.SetTypeFromName("string");
                WriteColumn(context, keyColumn, 1);
            }

            // The remaining columns are written in the order typeContext returns them. rows@next
            // and the key are skipped, so the key appears only once.
            foreach (var name in StringUtil.ToList(typeContext.GetColumnNames().ToArray()))
            {
                if (!StringUtil.EqualsIgnoreCase(name, "rows@next") && !StringUtil.EqualsIgnoreCase(name, primaryKey))
                {
                    WriteColumn(context, this.typeContext.GetColumnTypes().Get(name), columnOrdinals.Get(name));
                }
            }
        }
        /// <summary>
        /// Fills the context fields for one column and pushes them as a result row.
        /// </summary>
        private void WriteColumn(RequestContext3 context, ColumnTypeInferrer inferrer, int ordinal)
        {
            // Clearing the work item first keeps fields from the previous column out of this one.
            context.GetWorkItem().ClearAttribute(null);
            // A scheme of "none" turns every column into a string. The currency branch below then
            // never matches, so other:iscurrency is never set in that mode.
            String typeName = StringUtil.EqualsIgnoreCase(typeDetectionScheme, "none") ? "string" : inferrer.GetTypeName();

            // The key test below compares the converted name. With UseSimpleNames on, PrimaryKey
            // must therefore be given in its simple form to match.
            String columnName = useSimpleNames ? StringUtil.ToSimpleName(inferrer.GetColumnName()) : inferrer.GetColumnName();

            if (StringUtil.EqualsIgnoreCase(columnName, primaryKey))
            {
                context.SetField("ColumnName", columnName);
                // The key column is forced to ordinal 1 whatever ordinal was passed in.
                ordinal = 1;
                context.SetField("IsKey", "true");
            }
            else
            {
                context.SetField("IsKey", "false");
            }

            // The ordinal is written under both field names.
            context.SetField("Ordinal", "" + ordinal);
            context.SetField("other:Ordinal", "" + ordinal);
            context.SetField("ColumnName", columnName);
            context.SetField("TableName", tableName);
            // An unknown type falls back to string. A currency type becomes decimal and also sets
            // other:iscurrency to true.
            if (typeName.Equals("unknown", StringComparison.OrdinalIgnoreCase))
            {
                typeName = "string";
            }
            else if (typeName.Equals("currency", StringComparison.OrdinalIgnoreCase))
            {
                typeName = "decimal";
                context.SetField("other:iscurrency", "true");
            }
            context.SetField("DataTypeName", typeName);
            context.SetField("IsReadOnly", "false");
            context.SetField("Description", "autogenerated.");
            context.PushResults();
        }
    }

    /// <summary>
    /// Drops rows that have no attribute names unless "showemptyrows" is true. Apply does nothing.
    /// The drop comes from base(true, true): when CanProcess is true, later steps are skipped and
    /// SignalsProgress keeps the row from being pushed.
    /// </summary>
    internal class EmptyRowsTransform : TransformStep
    {
        private bool isEmpty;
        private bool showEmptyRows;

        public EmptyRowsTransform() : base(true, true)
        {
        }

        public override void ReadSettings(RequestContext3 context)
        {
            showEmptyRows = StringUtil.ToBoolean(context.GetValue("showemptyrows"), false);
        }
        public override void OnRow(DataRow2 row)
        {
            // Recomputed for every row in OnRow, so CanProcess judges the current row.
            isEmpty = (row.GetNames().Length == 0);
        }
        public override void Apply(DataRow2 row)
        {

        }
        public override bool CanProcess()
        {
            return isEmpty && !showEmptyRows;
        }
        /// <summary>
        /// Dropped rows count as progress, so they are not pushed.
        /// </summary>
        public override bool SignalsProgress()
        {
            return CanProcess();
        }

    }

    /// <summary>
    /// Records the key value of the rows it applies to. In Complete, when a key was recorded, it
    /// builds the next-page URL and posts it to the "pageprovider" sink. The step sets neither
    /// flag, so every row is still passed on and pushed.
    /// </summary>
    internal class PagingTransform : TransformStep
    {
        public override void ReadSettings(RequestContext3 context)
        {
            // The key attribute defaults to "Id".
            this.keyAttribute = StringUtil.ValueOrDefault(context.GetValue("KeyAttr"), "Id");
            this.urlParameter = context.GetValue("UrlParam");

            rowCount = 0;
            // Number of rows before we stop reading.
            // or -1 for no limit.
            pageSize = StringUtil.ToInt(context.GetValue(PageSizeKey), -1);
            // This only holds until the first row, because OnRow overwrites hasMorePages on every
            // row.
            hasMorePages = !StringUtil.ToBoolean(context.GetValue("isSingleRow"), false);
        }

        public override void OnRow(DataRow2 row)
        {
            // With pageSize 3, rows 1 and 2 give false and are not applied, and rows 3 and later
            // give true. With the default of -1, every row gives true, so lastKey ends as the key
            // of the last row.
            hasMorePages = (++rowCount) >= pageSize;
        }

        private String lastKey;

        public override void Apply(DataRow2 row)
        {
            // Overwritten on every applied row, so Complete uses the key of the last row applied.
            lastKey = row.GetValue(keyAttribute);
        }

        public override void Complete(RequestContext3 context)
        {
            var url = context.GetValue("url");

            if (!StringUtil.IsNullOrEmpty(lastKey))
            {
                // For example, url "/items?q=1&after=5" with UrlParam "after" and lastKey "9"
                // becomes "/items?q=1&after=9", and anything after the old value is dropped. Url
                // "/items?q=1" becomes "/items?q=1&after=9".
                var parameter = "&" + urlParameter + "=";
                int index = url.IndexOf(parameter);
                String nextUrl = "";
                // The parameter is only matched with a leading '&', and only after position 0. A
                // parameter right after '?' is therefore not found and is appended again.
                if (index > 0)
                {
                    nextUrl = url.Substring(0, (index + parameter.Length)) + lastKey;
                }
                else
                {
                    nextUrl = url + parameter + lastKey;
                }
                ((IMessageSink)context.GetContextAttribute("pageprovider")).Post(nextUrl);
            }

        }

        public override bool CanProcess()
        {
            return hasMorePages;
        }

        internal bool hasMorePages = true;

        private String keyAttribute;
        private String urlParameter;

        private int pageSize;
        private int rowCount;

        private static String PageSizeKey = "transform:pageSize";
    }


    /// <summary>
    /// Turns Unix-seconds values into date strings. It acts on the columns of the "query:table"
    /// table whose data type code is 6.
    /// </summary>
    internal class UnixTimeTransform : TransformStep
    {
        private ItemList2<string> timestampColumns = new ItemList2<string>();

        public override void ReadSettings(RequestContext3 context)
        {

            var menu = ProviderHelper.GetColumnSetFromRequest(context, context.GetValue("query:table"));

            foreach (var column in menu.GetColumns())
            {
                String name = column.GetColumnName();
                if (column.GetDataType() == 6)
                {
                    // The output name, or the column name when there is none, is lower-cased.
                    // Apply then looks the row value up by that lower-case name.
                    timestampColumns.Add((StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:OutputName")) ? name.ToLower() : (column.GetExtraInfo("other:OutputName")).ToLower()));
                }
            }
        }

        public override void Apply(DataRow2 row)
        {
            foreach (string name in timestampColumns)
            {
                String value = row.GetValue(name);
                if (!StringUtil.IsNullOrEmpty(value))
                {
                    // A value that is not a whole number makes long.Parse throw, and that
                    // exception leaves AddRow.
                    value = DateValue.FromUnixSeconds(long.Parse(value), true).ToString();
                }
                // Written back in every case. Empty values are stored unchanged.
                row.SetAttributeValue(name, value);
            }
        }
    }

    internal partial class TransformChain2 : CachedQuery, EventSource
    {
        /// <summary>
        /// Without an inner query, Dispatch throws unless a subclass overrides it, as
        /// HttpRequestExecutor does.
        /// </summary>
        public TransformChain2()
        {
            transforms = new ItemList<ITransform>();
        }

        public TransformChain2(CachedQuery query)
        {
            transforms = new ItemList<ITransform>();
            innerQuery = query;
        }

        /// <summary>
        /// Builds a chain around the query, with the steps in the order given, and passes the chain
        /// and the item to context.CallWithItem.
        /// </summary>
        public static void Execute(RequestContext3 context, DataRow2 item,
             CachedQuery query, params ITransform[] steps)
        {
            TransformChain2 chain = new TransformChain2(query);
            foreach (var step in steps)
            {
                chain.Add(step);
            }
            context.CallWithItem(chain, item);
        }

        public void Add(ITransform transform)
        {
            transforms.Add(transform);
        }

        /// <summary>
        /// The context is stored first because Dispatch and AddRow read the field. An exception
        /// from a ReadSettings call or from Dispatch leaves the method before any Complete runs.
        /// </summary>
        public virtual void Execute(RequestContext3 requestContext)
        {
            context = requestContext;
            using (ItemEnumerator2<ITransform> settingsEnumerator = transforms.GetIterator())
            {
                while (settingsEnumerator.MoveNext())
                {
                    settingsEnumerator.Current.ReadSettings(context);
                }
            }
            Dispatch();
            using (ItemEnumerator2<ITransform> completeEnumerator = transforms.GetIterator())
            {
                while (completeEnumerator.MoveNext())
                {
                    completeEnumerator.Current.Complete(requestContext);
                }
            }
        }

        public virtual void Dispatch()
        {
            // Comparing as object uses reference equality, so any == overload on CachedQuery is
            // bypassed.
            if ((object)innerQuery == null)
            {
                throw ErrorMessages4.CreateError("You must override this method.");
            }
            // Runs the inner query on the input item, with this chain passed as the callback
            // target.
            context.CallWithCallback(innerQuery, context.GetInputItem(), this);
        }

        /// <summary>
        /// Trace with steps [EmptyRows, HeaderRows, SchemaGeneration]. An empty row stops at
        /// EmptyRows and is not pushed. The header row stops at HeaderRows, is not pushed, and
        /// SchemaGeneration never sees it. A data row within the scan depth passes HeaderRows, and
        /// SchemaGeneration then marks progress, so it is not pushed either.
        /// </summary>
        public void AddRow(DataRow2 row)
        {
            Boolean progressed = false;
            using (ItemEnumerator2<ITransform> enumerator = transforms.GetIterator())
            {
                while (enumerator.MoveNext())
                {
                    ITransform transform = enumerator.Current;
                    // OnRow runs for every step the loop reaches. Steps after one that stopped get
                    // no OnRow for that row, so row counters in those later steps miss it.
                    transform.OnRow(row);
                    if (transform.CanProcess())
                    {
                        transform.Apply(row);
                        if (transform.SignalsProgress())
                        {
                            progressed = true;
                        }
                        if (transform.StopsOnApply())
                        {
                            break;
                        }
                    }
                }
            }
            // PushResults takes no row argument, so it emits whatever the context currently holds.
            // It is only skipped when at least one applied step signalled progress.
            if (!progressed)
            {
                context.PushResults();
            }
        }

        protected internal RequestContext3 context;
        private CachedQuery innerQuery;

        public String GetDescription()
        {
            return "";
        }
    }

    /// <summary>
    /// Copies values between columns of the same row. Each target column takes the row's value of
    /// the column named in its "other:useoutputname" setting.
    /// </summary>
    internal class ColumnCopyTransform : TransformStep
    {
        public override void ReadSettings(RequestContext3 context)
        {
            var menu = ProviderHelper.GetColumnSetFromRequest(context, context.GetValue("tablename"));

            foreach (var column in menu.GetColumns())
            {
                String[] pair =
                {
                        column.GetColumnName(),
                        column.GetExtraInfo("other:useoutputname")
                      };

                // Every column adds a pair, even one with no setting. Apply then skips the pairs
                // with an empty part.
                columnPairs.Add(pair);
            }
        }

        public override void Apply(DataRow2 row)
        {
            for (int i = 0; i < columnPairs.GetCount(); i++)
            {
                string[] pair = columnPairs.Get(i);

                if (!StringUtil.IsNullOrEmpty(pair[0]) && !StringUtil.IsNullOrEmpty(pair[1]))
                {
                    row.SetAttributeValue(pair[0], row.GetValue(pair[1]));
                }
            }
        }

        private ItemList2<string[]> columnPairs = new ItemList2<string[]>();
    }

    /// <summary>
    /// Wraps a row so names can be looked up without regard to case. A map from each lower-case
    /// name to its stored spelling turns a lookup such as Get("id") into the row's "Id".
    /// </summary>
    internal class RowAccessor
    {
        private KeyValueMap<string, string> nameMap = new KeyValueMap<string, string>();
        private DataRow2 row;


        public RowAccessor(DataRow2 source)
        {
            Reload(source);
        }

        // reset the cache.
        private void Reload(DataRow2 source)
        {
            foreach (String name in source.GetNamesWithPrefix(null))
            {
                // The map is never cleared. After LoadFrom, names from the earlier table therefore
                // stay in the map next to the new ones.
                nameMap.Put(name.ToLower(), name);
            }

            this.row = source;
        }

        // get a particular group. null for all groups.
        public string[] GetArray(string prefix)
        {
            return row.GetNamesWithPrefix(prefix);
        }

        // Sets the value at this index.
        public void SetByIndex(int index, String value)
        {
            row.SetValueByIndex(index, value);
        }

        // Puts a name value pair into this.
        public void Set(String name, String value)
        {
            // Writes at value index 0 of the name.
            this.SetWithIndex(name, value, 0);
        }

        /// <summary>
        /// The map stores the original name under the lower-case key, so a later Get of that name
        /// finds the attribute.
        /// </summary>
        public void SetWithIndex(String name, String value, int index)
        {
            // A null name is ignored, so neither the map nor the row changes.
            if (name != null)
            {
                this.nameMap.Put(name.ToLower(), name);
                this.row.SetValueAtName(name, value, index);
            }
        }

        public String GetByIndex(int index)
        {
            return row.GetValueByIndex(index);
        }

        public string Get(string name)
        {
            return this.GetAt(name, 0);
        }

        public string GetAt(String name, int index)
        {
            // A null name returns null without touching the row.
            if (name == null)
            {
                return null;
            }
            return row.GetValueAt(nameMap.Get(name.ToLower()), index);
        }

        /// <summary>
        /// Like GetAt, the name is lower-cased before the lookup.
        /// </summary>
        public int GetCountByName(string name)
        {
            return row.GetCount(nameMap.Get(name.ToLower()));
        }

        public int GetCountByIndex(int index)
        {
            return row.GetCountAt(index);
        }

        /// <summary>
        /// Replaces the row's table and then rebuilds the lookup map from its names.
        /// </summary>
        public void LoadFrom(System.Collections.Hashtable table)
        {
            row.SetHashtable(table);
            this.Reload(row);
        }

        public System.Collections.Hashtable GetHashtable()
        {
            return row.GetHashtable();
        }

        public System.Collections.ArrayList GetArrayList()
        {
            return row.GetArrayList();
        }

        public void SetArrayList(System.Collections.ArrayList list)
        {
            row.SetArrayList(list);
        }
    }

    /// <summary>
    /// Sends an HTTP request, streams the reply through a decoder into the record writer, and turns
    /// transport or reply errors into MirorelException.
    /// </summary>
    internal class HttpRequestExecutor : TransformChain2, ResponseBase, IHttpEventSink, ICharSink, IRowSink, IRecordSink, ItemConsumer
    {
        /// <summary>
        /// A copy of the raw reply bytes, capped near bufferLimit. HandleError's error parser reads
        /// it.
        /// </summary>
        protected internal ByteBuffer responseBuffer = new ByteBuffer();
        public HttpRequestRunner requestSender;
        public HttpRequestConfig requestOptions;
        public RecordWriter2 responseHandler;
        /// <summary>
        /// Errors from data callbacks and ReadResponse are stored here instead of being thrown
        /// inside the runner's callbacks. HandleError raises them after the request returns.
        /// </summary>
        protected internal System.Exception lastError;
        private StreamDecoder decoder;

        /// <summary>
        /// The cap is checked before each append, so the buffer can pass it by up to one chunk.
        /// With 1000 bytes stored, a 4000-byte chunk is still appended, giving 5000.
        /// </summary>
        private int bufferLimit = (1024 * 1);

        /// <summary>
        /// The context is still null here, so the decoder always uses utf-8.
        /// </summary>
        public HttpRequestExecutor()
        {
            InitializeDecoder();
        }

        /// <summary>
        /// The context is set before InitializeDecoder, so its "charset" setting can apply.
        /// </summary>
        public HttpRequestExecutor(RequestContext3 requestContext)
        {
            this.context = requestContext;
            responseHandler = CreateHandler();
            InitializeDecoder();
        }

        public HttpRequestExecutor(RequestContext3 requestContext, RecordWriter2 writer)
        {
            this.context = requestContext;
            responseHandler = writer;
            InitializeDecoder();
        }

        /// <summary>
        /// Dispatch assigns a new writer from CreateHandler, replacing any writer given to the
        /// constructor.
        /// </summary>
        public override void Dispatch()
        {
            responseHandler = CreateHandler();

            // When "usetransformsink" is true, this object is passed to the writer through
            // WriteValue.
            if (StringUtil.ToBoolean(context.GetValue("usetransformsink"), false))
            {
                responseHandler.WriteValue(this);
            }
            // SendPayload creates requestSender, and Execute uses it, so this order is required.
            SendPayload(context.GetValue("postdata"), context.GetValue("url"));
            Execute(context.GetValue("requesttype"));
        }

        public virtual void SendPayload(string body, string url)
        {
            ConfigureRequest(url);
            SendBody(body);
        }

        /// <summary>
        /// A MirorelException from the runner is rethrown through HandleError, and other exception
        /// types pass out directly. Reset runs in every case. After that, HandleError(lastError)
        /// raises a stored error, or else checks the transport or the buffered reply.
        /// </summary>
        public virtual void Execute(string requestType)
        {
            try
            {
                this.requestSender.Execute(requestType);
            }
            catch (MirorelException ex)
            {
                this.HandleError(ex);
            }
            finally
            {
                this.requestSender.Reset();
            }

            this.HandleError(lastError);
        }

        public string ExecuteAsString(string body)
        {
            return ExecuteAsText(body, "utf-8");
        }

        /// <summary>
        /// requestSender must already exist, created by SendBody or SendPayload. The whole reply is
        /// returned as text in the given charset, and errors are handled as in Execute.
        /// </summary>
        public string ExecuteAsText(string body, string charset)
        {

            string result = null;
            try
            {
                result = new ResponseHandler().SendRequestWithBody(requestSender, body, charset);
            }
            catch (MirorelException ex)
            {
                this.HandleError(ex);
            }
            finally
            {
                this.requestSender.Reset();
            }

            this.HandleError(this.lastError);

            return result;
        }

        public byte[] ExecuteAsBytes(string body)
        {

            byte[] result = null;
            try
            {
                result = new ResponseHandler().SendRequestForBytes(requestSender, body);
            }
            catch (MirorelException ex)
            {
                this.HandleError(ex);
            }
            finally
            {
                this.requestSender.Reset();
            }

            this.HandleError(lastError);

            return result;
        }

        public virtual void ConfigureRequest(string url)
        {
            // Options start from the input item, then the URL is set and streaming is turned on.
            requestOptions = new HttpRequestConfig(context.GetInputItem());
            requestOptions.SetUrl(url);

            requestOptions.SetStreaming(true);

            // Check for unit test.
            if (StringUtil.IsNullOrEmpty(context.GetValue("__genhttptestfile")) && StringUtil.IsNullOrEmpty(context.GetValue("__httptestfile")))
            {
                requestOptions.SetTimeout(10000);
            }
            // SetContentType checks the writer's type, so responseHandler must be set before this
            // call. Dispatch does that.
            SetContentType();
            // This throws when no token, user or password is given, so the request is never built
            // in that case.
            SetAuthorization();
        }

        public virtual void SendBody(string body)
        {

            // Each body gets a new runner with this object as its listener. The On* methods below
            // receive its events.
            requestSender = new HttpRequestRunner(requestOptions);
            requestSender.SetEventListener(this);
            requestSender.SetRequestBody(body);
        }

        public virtual void SendBody(byte[] body)
        {

            requestSender = new HttpRequestRunner(requestOptions);
            requestSender.SetEventListener(this);
            requestSender.SetBodyBytes(body);
        }

        /// <summary>
        /// Runs from OnRequestComplete. A failure in Finish is stored rather than thrown, so
        /// HandleError raises it once the runner has returned.
        /// </summary>
        public virtual void ReadResponse()
        {
            try
            {
                responseHandler.Finish();
            }
            catch (MirorelException ex)
            {
                lastError = ex;
            }
        }

        public virtual void SetContentType()
        {
            // A JSON writer gets application/json and a StreamRecordWriter gets application/xml.
            // Any other writer leaves both options unset.
            if ((responseHandler is ResultSetRecordWriter) || (responseHandler is JsonRecordWriter))
            {
                requestOptions.SetAccept("application/json");
                requestOptions.SetMethod("application/json");
            }
            else if (responseHandler is StreamRecordWriter)
            {
                requestOptions.SetAccept("application/xml");
                requestOptions.SetMethod("application/xml");
            }
        }

        /// <summary>
        /// Subclasses must override this. Dispatch calls it on every request.
        /// </summary>
        public virtual RecordWriter2 CreateHandler()
        {

            throw ErrorMessages4.Create("500", "You must override this method.");
        }

        // Default exception handling. may be wrapped by others.
        public virtual void HandleError(System.Exception e)
        {
            if (e != null)
            {
                if (e is MirorelException)
                {
                    throw (MirorelException)e;
                }
                throw new MirorelException("ExecuteRequest", StringUtil.GetMessage(e));
            }
            else if (responseHandler.transport != null)
            {
                System.Exception error = responseHandler.transport.BuildResult();
                if (error != null)
                {
                    throw new MirorelException("ExecuteRequest", StringUtil.GetMessage(error));
                }
            }
            else if ((responseHandler.recordCount == 0) || (responseHandler.recordCount == 1))
            {
                ErrorResponseParser parser = new ErrorResponseParser(requestSender.GetContentTypeHeader(), requestOptions);
                parser.SetCollectAll(true);

                // Only the bytes kept under bufferLimit are parsed.
                parser.ParseResponse(responseBuffer.ToArray());
                // In test-file mode the buffer is emptied after parsing.
                if (!StringUtil.IsNullOrEmpty(context.GetValue("__httptestfile")))
                {
                    responseBuffer.Reset();
                }
                if (!StringUtil.IsNullOrEmpty(parser.GetErrorText()))
                {
                    throw new MirorelException("500", parser.GetErrorText());
                }
            }
        }

        /// <summary>
        /// A "token" setting is used first, then "authtoken", and either one gives a Bearer header.
        /// If neither is set, a user or password that is not null gives a Basic header. With only
        /// user "u", the encoded text is "u:", because C# concatenates a null as empty. With none
        /// of these, the call throws.
        /// </summary>
        public virtual void SetAuthorization()
        {
            // try token first.
            String token = context.GetValue("token");
            if (StringUtil.IsNullOrEmpty(token))
            {
                token = context.GetValue("authtoken");
            }

            String user = context.GetValue("user");
            String password = context.GetValue("password");
            if (!StringUtil.IsNullOrEmpty(token))
            {
                requestOptions.SetAuthorizationHeader("Bearer " + token);
            }
            else if ((user != null) | (password != null))
            {
                requestOptions.SetAuthorizationHeader("Basic " + StringUtil.Base64Encode(user + ":" + password));
            }
            else
            {
                throw ErrorMessages4.Create("500", "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
            }
        }

        public void SetBufferLimit(int limit)
        {
            this.bufferLimit = limit;
        }

        public String GetResponseText()
        {
            return this.responseBuffer.TakeLastChar();
        }

        /// <summary>
        /// Uses the "charset" setting when it is not empty, or utf-8 otherwise. A MirorelException
        /// from reading the setting is ignored, so utf-8 stays. This object is passed to the
        /// decoder as its sink.
        /// </summary>
        private void InitializeDecoder()
        {
            String charset = "utf-8";
            if (context != null)
            {
                try
                {
                    var value = this.context.GetValue("charset");
                    if (!StringUtil.IsNullOrEmpty(value))
                    {
                        charset = value;
                    }
                }
                catch (MirorelException)
                {
                }
            }
            this.decoder = new StreamDecoder(charset, this);
        }

        public virtual void OnStatusReceived(int e, string g)
        {
        }

        public virtual void OnConnectionLog(string e, int g, string i)
        {
        }

        public virtual void OnSending(int e, string g)
        {
        }

        public virtual void OnRequestComplete(int status)
        {
            // Only status 1 triggers ReadResponse. Other statuses do nothing here.
            if (status == 1)
            {
                ReadResponse();
            }
        }

        public virtual void OnErrorStatus(int e, string g)
        {
        }

        public virtual void OnHeaderReceived(string name, string value)
        {
            // The Content-Type value is passed to the writer as a string. Other headers are
            // ignored.
            if (StringUtil.EqualsIgnoreCase(name, "Content-Type"))
            {
                this.responseHandler.WriteString(value);
            }
        }

        public virtual void OnAuthLog(int e, string g, string i)
        {
        }

        public virtual void OnRedirect(string e, bool[] g)
        {
        }

        public virtual void OnCookieSet(string e, string g, string i, string n, string o, bool r)
        {
        }

        public virtual void OnContentReceived(byte[] e, string g, string i, string n, bool[] o)
        {
        }

        public virtual void OnMessage(string e)
        {
        }

        public virtual void OnRequestStarted(int e)
        {
            // Clearing the buffer when each request starts keeps bytes from an earlier reply out
            // of the error parsing.
            this.responseBuffer.Reset();
        }

        public virtual void OnResponseStatus(string e, int g, string i)
        {
        }

        public virtual void OnDataReceived(int status, long g, int i, byte[] data)
        {
            // Chunks are ignored once an error is stored or when the status is not 1. A failure
            // while buffering or decoding is stored rather than thrown.
            if (status == 1 && this.lastError == null)
            {
                try
                {
                    if (this.responseBuffer.CountBytes() < this.bufferLimit)
                    {
                        this.responseBuffer.Append(data);
                    }

                    // The decoder receives every chunk, including those past the buffer cap.
                    this.decoder.Write(data, 0, data.Length);
                }
                catch (System.Exception ex)
                {
                    this.lastError = ex;
                }
            }
        }

        public virtual void OnChars(char[] chars, int offset, int count)
        {
            // Decoded characters go straight to the writer.
            responseHandler.WriteChars(chars, offset, count);
        }

        public virtual void OnRowRead(RequestContext3 requestContext)
        {
            // Rows parsed from the reply reach the transform chain through here, by way of AddRow.
            this.AddRow(requestContext.GetWorkItem());
        }

        public virtual void OnRecords(ItemList<DataRow2> records)
        {
        }
    }

    /// <summary>
    /// Builds localized MirorelExceptions. Compose returns the translation only for the alternate
    /// language, and only when one exists; otherwise it returns the message unchanged.
    /// </summary>
    internal class ErrorMessages4 : IKeyComposer
    {
        protected internal ErrorMessages4()
        {
            // The translations map starts empty.
            translations = new KeyValueMap<string, string>();
        }

        public static string Format(string message, object[] args)
        {
            // Translation is delegated to Localizer, with the shared Instance as the composer.
            return Localizer.Translate(Instance, message, args);
        }

        public static MirorelException Create(string code, string message)
        {
            // Same as CreateWithArgs with no format arguments.
            return CreateWithArgs(code, message, new object[0]);
        }

        public static MirorelException CreateWithArgs(string code, string message, object[] args)
        {
            return Localizer.CreateException(Instance, code, message, args);
        }

        public static MirorelException CreateError(string message, params object[] args)
        {
            // Always uses code "500".
            return Localizer.CreateException(Instance, "500", message, args);
        }

        public string Compose(string language, string message)
        {
            string result = message;

            if (language.Equals(Localizer.AlternateLanguage))
            {
                var translated = translations.Get(message);
                if (!StringUtil.IsNullOrEmpty(translated))
                {
                    result = translated;
                }
            }
            return result;
        }

        /// <summary>
        /// One shared composer, used by every static builder above.
        /// </summary>
        public static ErrorMessages4 Instance = new ErrorMessages4();
        private KeyValueMap<string, string> translations;

        public const string MustOverrideMessage = "You must override this method.";

        public const string SqlNotSupportedMessage = "The SQL statement '{0}' is not supported.";

        public const string ConnectionPropertyRequired = "{0} connection property is required.";

        public const string ColumnRequired = "Column {0} is required";

        public const string OperatorNotSupported = "Operator {0} not supported";

        public const string OAuthTokenRequired = "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.";

        public const string RequestTimedOut = "Request timed out. Either there is a server issue, or you've entered wrong credentials or wrong callback url.";

        public const string ColumnsRequired = "Columns {0} are required for a {1} operation on table {2}.";

        public const string TableNotSupported = "'{0}' is not supported by this table";

        public const string InvalidPropertyValue = "The specified value: [{0}] is not valid for property: [{1}].";

        public const string TransformNotFound = "The transform id: {0}, does not exist.";
    }


    // Holds convenience methods shared across files.
    internal class ConnectionHelper
    {
        /// <summary>
        /// Returns null when the store has no entry for the key.
        /// </summary>
        public static object GetStateValue(RequestContext3 context, string key)
        {
            var entry = (StateEntry)ConnectionHelper.GetStore(context).GetHandler(key);
            if (entry != null)
                return entry.Value;

            return null;
        }

        /// <summary>
        /// An existing entry is reused and registered again under the same key. Otherwise a new
        /// entry is created first.
        /// </summary>
        public static void SetStateValue(RequestContext3 context, string key, object value)
        {
            IPageHandler store = ConnectionHelper.GetStore(context);
            StateEntry entry = (ConnectionHelper.StateEntry)store.GetHandler(key);
            if (entry == null)
            {
                entry = new ConnectionHelper.StateEntry();
            }
            entry.Value = value;
            store.Register(key, entry);
        }

        /// <summary>
        /// Dispose only clears the stored value.
        /// </summary>
        public sealed class StateEntry : IDisposer
        {
            public object Value;

            public void Dispose()
            {
                Value = null;
            }
        }

        /// <summary>
        /// The state store is the metadata logger of the "connection" context attribute, cast to
        /// IPageHandler.
        /// </summary>
        public static IPageHandler GetStore(RequestContext3 context)
        {
            return (IPageHandler)((ConnectionBase)context.GetContextAttribute("connection")).GetMetadataLogger();
        }

        // put/get from state store
        public static IPageHandler GetStateStore(RequestContext3 context)
        {
            return (IPageHandler)context.GetContextAttribute("statestore");
        }

        /// <summary>
        /// Keeps every character except Unicode currency symbols and '%'. For example, "$1,234.50"
        /// becomes "1,234.50" and "-12%" becomes "-12". Digits, separators and signs are kept.
        /// </summary>
        public static string StripCurrency(string value)
        {
            TextBuilder builder = new TextBuilder();
            for (int l = 0; l < value.Length; l++)
            {
                char ch = value[l];
                if (char.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.CurrencySymbol
                    && (ch != '%'))
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keeps the first occurrence of each item in input order. For example, [b, a, b, c, a]
        /// becomes [b, a, c].
        /// </summary>
        public static ItemList<y> Distinct<y>(ItemList<y> items)
        {
            ItemList<y> result = new ItemList<y>();

            KeyValueMap<y, Boolean> seen = new KeyValueMap<y, Boolean>();

            using (ItemEnumerator2<y> enumerator = items.GetIterator())
            {
                while (enumerator.MoveNext())
                {
                    y item = enumerator.Current;
                    if (!seen.ContainsKey(item))
                    {
                        result.Add(item);
                    }
                    seen.Put(item, true);
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts ascending with the default comparer, then reverses the list for descending order.
        /// </summary>
        public static void SortList<j>(System.Collections.Generic.List<j> list, Boolean descending)
        {
            list.Sort();
            if (descending)
            {
                list.Reverse();
            }
        }

        /// <summary>
        /// The target is cleared first, then every value index of every source name is copied to
        /// the same name and index.
        /// </summary>
        public static void CopyRecord(DataRow2 source, DataRow2 target)
        {
            target.ClearAttribute(null);
            target.SetItemCaseSensitive(source.IsIndexed());
            foreach (var s in source.GetNames())
            {
                for (int i = 0; i < source.GetCount(s); i++)
                {
                    target.SetValueAtName(s, source.GetValueAt(s, i), i);
                }
            }
        }

        // Build the chain of responsibility.
        public static EvdeFen.Sql.IDataAccess CreateDataAccess(EvdeFen.Sql.IDataConnection c,
                                 EvdeFen.Sql.DataAccessOptions do_,
                                 System.Type da)
        {
            // The layers are built inside out. ScriptConnection is wrapped by
            // SchemaCacheConnection, then by ExecutionModel when the options are EnhancedQuery,
            // then by DelegatingDataAccess, then by OAuthConnection when "initiateoauth" is not
            // empty. Each layer takes the previous one as its inner access.
            Boolean initiateOAuth = !StringUtil.IsNullOrEmpty(c.GetConnectionProperty("initiateoauth"));
            Boolean bufPageResults = do_ == EvdeFen.Sql.DataAccessOptions.EnhancedQuery;

            EvdeFen.Sql.IDataAccess ccpage = new ScriptConnection(c, null);

            EvdeFen.Sql.IDataAccess child = new SchemaCacheConnection(c, ccpage);

            EvdeFen.Sql.IDataAccess pageResults, httpLog, oauthdance, tool;

            tool = child;

            if (bufPageResults)
            {
                tool = new ExecutionModel(c, tool);
            }

            pageResults = tool;

            httpLog = new DelegatingDataAccess(c, pageResults);

            if (initiateOAuth)
            {
                oauthdance = new OAuthConnection(c, httpLog);
            }
            else
            {
                oauthdance = httpLog;
            }
            tool = oauthdance;
            // The optional type needs a public constructor taking (IDataConnection, IDataAccess).
            // Any failure to build it, including a missing constructor, is caught, and the chain
            // without it is returned.
            if (da != null)
            {
                try
                {
                    tool = (EvdeFen.Sql.IDataAccess)da.GetConstructor(new System.Type[] { typeof(EvdeFen.Sql.IDataConnection), typeof(EvdeFen.Sql.IDataAccess) })
                        .Invoke(new object[] { c, oauthdance });
                }
                catch (System.Exception)
                {

                }
            }

            return tool;
        }

        /// <summary>
        /// Parses and runs the query with no parameters and copies each result row into a new
        /// record, with every value as a string and null as "". Any exception is rethrown wrapped
        /// in WrappedException2.
        /// </summary>
        public static DataRow2[] QueryRecords(string query, ConnectionBase connection)
        {
            try
            {
                EvdeFen.Sql.IResultSet r = connection.GetDataAccess().ExecuteQuery(new SQLQuery(EvdeFen.Sql.SqlParser.Parse(query),
                        1), new
                    QueryParameterCollection(), 0);
                ItemList<DataRow2> records = new ItemList<DataRow2>();
                while (r.Next())
                {
                    DataRow2 record = RecordFactory.CreateEmptyRecord();
                    foreach (ColumnInfo ci in r.GetMetadata())
                    {
                        object val = r.GetValue(ci.GetOrdinal());
                        record.SetAttributeValue(ci.GetColumnName(), ((val == null) ? "" : val.ToString()));
                    }
                    records.Add(record);
                }
                return records.ToArray();
            }
            catch (System.Exception ex)
            {
                throw new WrappedException2(ex);
            }
        }

        /// <summary>
        /// Builds one record from the parsed statement's columns, each value evaluated to a string
        /// with "" as the default. Only for an update statement is the key name and value added
        /// too. For example, SET Name='x' with key Id=7 gives {Name: x, Id: 7}.
        /// </summary>
        static public DataRow2[] ParseStatementValues(EvdeFen.Sql.SqlParser parser, String keyName, String keyValue)
        {
            DataRow2 l = RecordFactory.CreateEmptyRecord();
            foreach (SqlColumn sc in parser.GetStatement().GetColumns())
            {
                l.SetAttributeValue(sc.GetColumnName(), sc.GetValueExpr().Evaluate().GetValueAsString(""));
            }
            if (parser.GetStatement() is SqlUpdateStatement)
            {
                l.SetAttributeValue(keyName, keyValue);
            }
            return new DataRow2[] { l };
        }
    }
}

/*
 * Implements a database connection over a session borrowed from the shared ConnectionPool, and
 * answers ADO.NET-style schema requests for it. Open first copies the previous session's
 * properties into the local PropertyMap and releases that session. It then acquires a new one and
 * registers this object as log sink, transform listener and schema source, depending on which
 * handlers are set; Close hands the session back. GetSchema2 checks the request against a static
 * table of collections and sends it to a getter for that collection. Each getter either runs
 * LIKE-filtered queries on sys_* tables through QuerySystemTable or builds rows in memory through
 * CreateStaticResult. The collection table and the data-type rows are static, so every instance
 * shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Abstract base that implements IWaitable and ITransformListener, which lets Open pass the
    /// instance itself to the session's SetLogSink and SetCustomFunctions so that session callbacks
    /// come back through the explicit interface methods at the end of the class.
    /// </summary>
    public abstract class PooledConnection2 : DbConnection, IWaitable, ITransformListener
    {
        public delegate void InfoMessageHandler(object p0, InfoMessageEventArgs p1);

        /// <summary>
        /// Equals the literal level 5 that every Log call in this class passes.
        /// </summary>
        public const int TraceLevel = 5;

        /// <summary>
        /// Rows for the DataTypes collection. GetDataTypes builds them on first use and then reuses
        /// them for every instance, because the field is static.
        /// </summary>
        private static ObjectList3 dataTypeRows;

        /// <summary>
        /// Pooled session backing this connection. It is null before Open and after Close, and most
        /// members dereference it without checking.
        /// </summary>
        internal PooledConnection session;

        /// <summary>
        /// Key passed to ConnectionPool.Acquire with the property map when Open asks for a session.
        /// </summary>
        internal string connectionKey;

        /// <summary>
        /// Properties sent to the pool on Open. Before a session is swapped out, its property
        /// values are copied back in here, so settings survive a re-Open.
        /// </summary>
        internal PropertyMap properties;

        /// <summary>
        /// Connection options that ApplyConnectionProperty does not route to the session. Keys are
        /// lowercased names and values are the raw strings that were written.
        /// </summary>
        private Hashtable extraProperties = new Hashtable();

        internal PooledConnection2.InfoMessageHandler InfoMessage;

        /// <summary>
        /// Invoked through DynamicInvoke from ITransformListener.OnStart, so its signature is
        /// checked only at call time and must accept (this, TransformEventArgs). OnEnd uses
        /// transformedHandler the same way.
        /// </summary>
        internal Delegate transformingHandler;

        internal Delegate transformedHandler;

        /// <summary>
        /// Static list of KeyDefinition entries, one per schema collection and built once by
        /// GetCollections. ValidateRestrictions, BuildCollectionRows and BuildRestrictionRows all
        /// read it.
        /// </summary>
        private static ObjectList3 collections;

        /// <summary>
        /// Plan builder that GetMetaProvider creates from the session on first use. Open does not
        /// reset it, so it stays the one made from whichever session was current at that first
        /// call.
        /// </summary>
        private IPlanBuilder metaProvider;

        /// <summary>
        /// Starts with an empty PropertyMap, so Open can merge session properties into it before
        /// the first session exists.
        /// </summary>
        public PooledConnection2()
        {
            this.properties = new PropertyMap();
        }

        /// <summary>
        /// Turns the last row of the session's metadata loader results into a name-to-value table.
        /// Without a session, loader or results, the table comes back empty. Hashtable.Add throws
        /// ArgumentException if two entries produce the same key, for example when two recognised
        /// prefixes leave the same short name.
        /// </summary>
        internal Hashtable BuildParameterTable()
        {
            Hashtable hashtable = new Hashtable();
            QueryState state = (this.session == null) ? null : this.session.GetMetadataLoader();
            ItemList<DataRow2> results = (state == null) ? null : state.GetResults();
            if (results == null || results.Size() == 0)
            {
                return hashtable;
            }
            // Only the final row is used; earlier rows in the results are ignored.
            DataRow2 row = results[results.Size() - 1];
            ObjectList3 prefixes = ((MirorelItemView)row).GetData().GetPrefixes();
            List<string> list = new List<string>(row.GetNames());
            foreach (string text in row.GetNames())
            {
                // A name such as "ns:id" is split at the first colon into prefix "ns" and short
                // name "id". The short name is kept only when the prefix is among the row data's
                // known prefixes.
                int num = text.IndexOf(":");
                string text2 = null;
                string text3 = null;
                if (num > -1)
                {
                    text3 = text.Substring(0, num);
                    text2 = text.Substring(num + 1);
                    if (!prefixes.Contains(text3))
                    {
                        text2 = null;
                    }
                }
                // A name with one value is stored as-is. A name with several values gets a 1-based
                // "#n" suffix per value: with two values, "ns:id" gives "ns:id#1" and "ns:id#2",
                // and also "id#1" and "id#2" when the prefix is known.
                for (int i = 0; i < row.GetCount(text); i++)
                {
                    if (row.GetCount(text) == 1)
                    {
                        // The short alias is skipped when the row also has a field literally named
                        // with that short name, so the real field keeps that key.
                        if (text2 != null && !list.Contains(text2))
                        {
                            hashtable.Add(text2, row.GetValueAt(text, i));
                        }
                        hashtable.Add(text, row.GetValueAt(text, i));
                    }
                    else
                    {
                        if (text2 != null && !list.Contains(text2))
                        {
                            hashtable.Add(text2 + "#" + (i + 1), row.GetValueAt(text, i));
                        }
                        hashtable.Add(text + "#" + (i + 1), row.GetValueAt(text, i));
                    }
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Entry point for schema requests, also registered with the pool in Open.
        /// ValidateRestrictions runs outside the try, so its "not defined" and "too many
        /// restrictions" errors reach the caller unwrapped. Any failure inside the try goes through
        /// MakeShopErrors.WrapException instead.
        /// </summary>
        internal DataTable GetSchema2(string collectionName, string[] restrictionValues)
        {
            this.ValidateRestrictions(collectionName, restrictionValues);
            IResultSet resultSet = null;
            // A null or empty array becomes one null element. Getters that read restrictions[0]
            // without a length check then see "no filter" rather than failing on an empty array.
            if (restrictionValues == null || restrictionValues.Length == 0)
            {
                restrictionValues = new string[1];
            }
            try
            {
                if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Columns))
                {
                    resultSet = this.GetColumns(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.ConnectionProperties))
                {
                    resultSet = this.GetConnectionProperties(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.DataSourceInformation))
                {
                    // DataSourceInformation is built directly as a DataTable, so it skips the
                    // IResultSet-to-DataTable conversion below.
                    return this.GetDataSourceInformation();
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.DataTypes))
                {
                    resultSet = this.GetDataTypes();
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.ForeignKeys))
                {
                    resultSet = this.GetForeignKeys(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.IndexColumns))
                {
                    resultSet = this.GetIndexColumns(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Indexes))
                {
                    resultSet = this.GetIndexes(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.MetaDataCollections))
                {
                    resultSet = this.GetMetadataCollections();
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.ProcedureParameters))
                {
                    resultSet = this.GetProcedureParameters(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Procedures))
                {
                    resultSet = this.GetProcedures(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.ReservedWords))
                {
                    resultSet = this.GetReservedWords();
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Tables))
                {
                    resultSet = this.GetTables(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.ViewColumns))
                {
                    resultSet = this.GetViewColumns(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Views))
                {
                    resultSet = this.GetViews(restrictionValues);
                }
                else if (StringUtil.EqualsIgnoreCase(collectionName, SchemaCollectionNames.Restrictions))
                {
                    resultSet = this.GetRestrictions();
                }
                // Each of the fifteen collection names accepted by ValidateRestrictions has a
                // branch, so this path runs only when a getter returns null, and the caller gets
                // an empty table.
                if (resultSet == null)
                {
                    return new DataTable();
                }
                return SchemaSupport.ToDataTable(resultSet, collectionName);
            }
            catch (Exception y)
            {
                throw MakeShopErrors.WrapException(y);
            }
        }

        /// <summary>
        /// Close runs only on explicit disposal (disposing true), so the session goes back to the
        /// pool before the base class cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each Open starts from a fresh session, even when one is already held.
        /// </summary>
        public override void Open()
        {
            if (this.session != null)
            {
                // Copies every property key and value from the current session into the local map.
                // The pool is then asked for the new session with those values.
                IReadable enumerator = this.session.properties.GetKeys();
                while (enumerator.HasValue())
                {
                    string text = (string)enumerator.GetValueObject();
                    this.properties.Put(text, this.session.properties.Get(text));
                }
                ConnectionPool.GetInstance().ReleaseConn(this.session);
                this.session = null;
            }
            // The cast assumes the pool returns a PooledConnection for this provider description.
            this.session = (PooledConnection)ConnectionPool.GetInstance().Acquire(ProviderConfig.ProviderDescription, this.connectionKey, this.properties);
            // Callbacks are wired only for the handlers set at this moment. A handler assigned
            // after Open is not registered with the session until the next Open.
            if (this.InfoMessage != null)
            {
                this.session.SetLogSink(this);
            }
            if (this.transformingHandler != null || this.transformedHandler != null)
            {
                this.session.SetCustomFunctions(this);
            }
            // Lets the pool obtain schema tables through this connection's GetSchema2. Skipped
            // when the session has no pool.
            if (this.session.GetPool() != null)
            {
                this.session.GetPool().SetSchemaSource(this.GetSchema2);
            }
        }

        /// <summary>
        /// Returns the session to the pool and clears the field, so a second Close or Dispose
        /// passes null to ReleaseConn.
        /// </summary>
        public override void Close()
        {
            ConnectionPool.GetInstance().ReleaseConn(this.session);
            this.session = null;
        }

        /// <summary>
        /// Guard for connection string changes. It throws error code 200 only when a session exists
        /// and reports itself open; a closed or absent session passes.
        /// </summary>
        internal void EnsureNotOpened()
        {
            if (this.session != null && this.session.IsOpen())
            {
                throw MakeShopErrors.CreateDbException(200, ErrorFactory2.Format("The connection string cannot be modified after the connection has been opened."), null);
            }
        }

        /// <summary>
        /// Fails with code 201 unless a session exists and is open, then delegates the actual check
        /// to the session.
        /// </summary>
        internal void TestConnection2()
        {
            if (this.session == null || !this.session.IsOpen())
            {
                throw MakeShopErrors.CreateDbException(201, MakeShopErrors.FormatMessage("A connection must be opened before it can be tested."));
            }
            this.session.TestConnection();
        }

        /// <summary>
        /// Reads or writes one connection option. When property.IsRead() is true the call is a read and
        /// returns the current value; otherwise it writes and returns "". Timeout and
        /// FlatProcedureResults go to the session. Any other key is kept locally under a normalized
        /// name, and reading an unknown key returns "".
        /// </summary>
        internal string ApplyConnectionProperty(ConfigParser property)
        {
            // Both the read and write branches dereference the session, so Timeout needs Open to
            // have run first.
            if (property.IsNamed("Timeout"))
            {
                if (property.IsRead())
                {
                    return StringUtil.IntToString(this.session.GetTimeoutSeconds());
                }
                // Set as a session property: SetConnectionProperty ignores it once the session
                // is open, and Config only runs on one.
                this.session.SetProperty("Timeout", property.GetRawValue());
            }
            else if (property.IsNamed("FlatProcedureResults"))
            {
                if (property.IsRead())
                {
                    // Returns the capitalised strings "True" or "False", which is what
                    // bool.ToString would produce.
                    if (!this.session.IsTraceEnabled())
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.session.SetTraceEnabled(property.GetBool());
                }
            }
            else
            {
                // Names are lowercased first, so "MyOption" and "myoption" refer to the same
                // entry, and writing either overwrites the value read by the other.
                string text = StringUtil.ToLower(property.GetName());
                if (this.extraProperties.ContainsKey(text))
                {
                    if (property.IsRead())
                    {
                        return (string)this.extraProperties[text];
                    }
                    this.extraProperties[text] = property.GetRawValue();
                }
                else if (!property.IsRead())
                {
                    this.extraProperties.Add(text, property.GetRawValue());
                }
            }
            return "";
        }

        /// <summary>
        /// Builds an executable statement for schema SQL through the cached plan builder.
        /// QueryScalar uses it with command type 1.
        /// </summary>
        internal StatementBase CreateSchemaCommand(int commandType, string sql)
        {
            return this.GetMetaProvider().BuildPlan(this.session, commandType, sql);
        }

        /// <summary>
        /// Lazily creates and caches the plan builder. The first call needs a non-null session.
        /// </summary>
        internal IPlanBuilder GetMetaProvider()
        {
            if (this.metaProvider == null)
            {
                this.metaProvider = this.session.CreateProviderInfo();
            }
            return this.metaProvider;
        }

        internal ConnectionBase GetSession()
        {
            return this.session;
        }

        /// <summary>
        /// Maps the Columns restrictions onto sys_tablecolumns. ValidateRestrictions allows at most
        /// four values here, and GetSchema2 ensures at least one.
        /// </summary>
        private IResultSet GetColumns(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetColumns(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            string text4 = null;
            // With one or two values, only the first is used, as the table name, and a second
            // value is ignored. With three or four, they are catalog, schema and table in that
            // order, and a fourth filters the column name.
            if (restrictions.Length < 3)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length == 3 || restrictions.Length == 4)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
            }
            if (restrictions.Length == 4)
            {
                text4 = restrictions[3];
            }
            string[] array = new string[]
            {
                "TABLE_CATALOG",
                "TABLE_SCHEMA",
                "TABLE_NAME",
                "ColumnName"
            };
            string[] array2 = new string[]
            {
                text2,
                text3,
                text,
                text4
            };
            // Example: restrictions {"Orders"} give filter values {null, null, "Orders", null}.
            // Only index 2 is non-empty, so the query gets " WHERE <TABLE_NAME or its alias> LIKE
            // @p2" with p2 = "Orders". Because LIKE is used, % and _ in restrictions act as
            // wildcards.
            return this.QuerySystemTable("sys_tablecolumns", array, array2, SchemaSupport.ColumnsSchemaFields);
        }

        private IResultSet GetTables(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetTables(" + this.FormatArguments(restrictions) + ")", 5);
            // Tables goes through QueryTablesOfType, which picks sys_tables, sys_views or
            // sys_tablesviews from the fourth restriction.
            return this.QueryTablesOfType(restrictions, SchemaSupport.TablesSchemaFields);
        }

        private IResultSet GetViews(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetViews(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            // With three or more values, the first three are catalog, schema and table. The fourth
            // value (TableType), which validation allows for Views, is not used.
            if (restrictions.Length < 3)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length >= 3)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
            }
            string[] array = new string[]
            {
                "TABLE_CATALOG",
                "TABLE_SCHEMA",
                "TABLE_NAME"
            };
            string[] array2 = new string[]
            {
                text2,
                text3,
                text
            };
            return this.QuerySystemTable("sys_views", array, array2, SchemaSupport.ViewsSchemaFields);
        }

        private IResultSet GetProcedures(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetProcedures(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            // With one or two values, the first is the procedure name. Exactly three means
            // catalog, schema and name.
            if (restrictions.Length < 3)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length == 3)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
            }
            string[] array = new string[]
            {
                "CatalogName",
                "SchemaName",
                "ProcedureName"
            };
            string[] array2 = new string[]
            {
                text2,
                text3,
                text
            };
            return this.QuerySystemTable("sys_procedures", array, array2, SchemaSupport.ProceduresSchemaFields);
        }

        /// <summary>
        /// Queries sys_procedureparameters and then collapses rows that name the same parameter of
        /// the same procedure into one row. Row order follows the first occurrence of each
        /// parameter.
        /// </summary>
        private IResultSet GetProcedureParameters(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetProcedureParameters(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            // Exactly one value filters by procedure name, and exactly three by catalog, schema
            // and name. Two values leave every filter null, so all parameters are returned.
            if (restrictions.Length == 1)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length == 3)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
            }
            string[] array = new string[]
            {
                "CatalogName",
                "SchemaName",
                "ProcedureName"
            };
            string[] array2 = new string[]
            {
                text2,
                text3,
                text
            };
            IResultSet resultSet = this.QuerySystemTable("sys_procedureparameters", array, array2, SchemaSupport.ProcedureParametersSchemaFields);
            if (resultSet == null)
            {
                return resultSet;
            }
            ColumnInfo[] metadata = resultSet.GetMetadata();
            if (metadata == null)
            {
                return resultSet;
            }
            // The rebuilt result keeps the source metadata, so columns and ordinals are unchanged
            // and only the row set shrinks.
            ListResultSet rows = new ListResultSet(resultSet.GetMetadata());
            if (resultSet != null)
            {
                ColumnInfoCollection columns = new ColumnInfoCollection(resultSet.GetMetadata());
                int fieldID = columns.OrdinalByName("PARAMETER_NAME");
                int fieldID2 = columns.OrdinalByName("SPECIFIC_NAME");
                int fieldID3 = columns.OrdinalByName("PARAMETER_MODE");
                Hashtable hashtable = new Hashtable();
                while (resultSet.Next())
                {
                    string text4 = ((string)resultSet.GetValue(fieldID, 16)).ToUpperInvariant();
                    // Case-insensitive key "SPECIFIC_NAME,PARAMETER_NAME", for example "P1,@X" for
                    // procedure p1 and parameter @x.
                    string key = ((string)resultSet.GetValue(fieldID2, 16)).ToUpperInvariant() + "," + text4;
                    if (hashtable.ContainsKey(key))
                    {
                        string text5 = (string)resultSet.GetValue(fieldID3, 16);
                        ObjectList3 existing = (ObjectList3)hashtable[key];
                        string text6 = (string)existing.Get(fieldID3);
                        // A parameter listed once as IN and once as OUT, in either order, becomes
                        // a single row whose PARAMETER_MODE is "INOUT". Other repeats, such as IN
                        // twice, are dropped and the first row is kept unchanged.
                        if ((StringUtil.EqualsIgnoreCase(text5, "IN") && StringUtil.EqualsIgnoreCase(text6, "OUT")) || (StringUtil.EqualsIgnoreCase(text5, "OUT") && StringUtil.EqualsIgnoreCase(text6, "IN")))
                        {
                            existing.Set(fieldID3, "INOUT");
                        }
                    }
                    else
                    {
                        // Copies every column by ordinal, so existing.Get(fieldID3) above reads
                        // the PARAMETER_MODE value at the same position.
                        ObjectList3 row = new ObjectList3();
                        for (int i = 0; i < metadata.Length; i++)
                        {
                            row.Add(resultSet.GetValue(i));
                        }
                        hashtable.Add(key, row);
                        rows.AddRow(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Runs a LIKE-filtered SELECT * on a system table, then wraps the raw rows with a second,
        /// parsed statement. That statement selects each field's Alias as its Name, so the caller
        /// sees schema column names. Passing null for columnNames or values skips filtering
        /// completely.
        /// </summary>
        private IResultSet QuerySystemTable(string table, string[] columnNames, string[] values, FormulaColumnInfo[] fields)
        {
            QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
            string text = "SELECT * FROM " + table + " ";
            string text2 = "SELECT " + this.BuildSelectList(fields) + " FROM " + table + " ";
            if (columnNames != null && values != null)
            {
                // The names and values are paired by index, so arrays of different lengths are
                // rejected with code 500.
                if (values.Length != columnNames.Length)
                {
                    throw MakeShopErrors.CreateDbException(500, MakeShopErrors.FormatMessage("Invalid parameters."));
                }
                bool flag = true;
                // A filter column that matches a field's Name is written in the WHERE clause as
                // that field's Alias. A column with no match (index -1) is used verbatim.
                int[] array = this.MapColumnIndexes(fields, columnNames);
                for (int i = 0; i < columnNames.Length; i++)
                {
                    // Null or empty values add no condition. The first condition starts with WHERE
                    // and later ones with AND.
                    if (!string.IsNullOrEmpty(values[i]))
                    {
                        string text3 = columnNames[i];
                        if (array[i] != -1)
                        {
                            text3 = fields[array[i]].Alias;
                        }
                        if (flag)
                        {
                            text = string.Concat(new object[]
                            {
                                text,
                                " WHERE ",
                                text3,
                                " LIKE @p",
                                i
                            });
                            flag = false;
                        }
                        else
                        {
                            text = string.Concat(new object[]
                            {
                                text,
                                " AND ",
                                text3,
                                " LIKE @p",
                                i
                            });
                        }
                        // Parameter names reuse the column index, so gaps are normal: values
                        // {null, "dbo", "T"} bind @p1 and @p2 but not @p0.
                        queryParameterCollection.Add(new QueryParameter("p" + i, values[i]));
                    }
                }
            }
            LiveDataTableQuery query = new LiveDataTableQuery(false);
            query.SetConnection(this.session);
            query.SetQuery(SqlParser.Parse(text));
            query.SetCommandType(1);
            query.LoadTable();
            query.SetParameters(queryParameterCollection);
            // If the execution mode has bit 2 set, an open session is required, and the method
            // throws code 201 before executing anything.
            int num = query.GetExecutionMode();
            if (!this.session.IsOpen() && (num & 2) > 0)
            {
                throw MakeShopErrors.CreateDbException(201, null);
            }
            IResultSet t = query.Execute(query.GetCommandParameters());
            // Only the select-list statement goes through ColumnMapper; the filtering query above
            // is executed as written.
            SqlParser sqlParser = SqlParser.Parse(text2);
            sqlParser.GetStatement().Accept(new ColumnMapper(this.session, fields));
            return new PagedResultWrapper(t, sqlParser.GetStatement(), this.session);
        }

        /// <summary>
        /// Returns the first column of the first row as a string. No rows and a null value both
        /// give "".
        /// </summary>
        private string QueryScalar(string sql)
        {
            StatementBase command = this.CreateSchemaCommand(1, sql);
            IResultSet iResultSet = command.Execute(command.GetCommandParameters());
            if (iResultSet.Next())
            {
                object value = iResultSet.GetValue(0);
                if (value == null)
                {
                    return "";
                }
                return value.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Fills the static collection table if needed, then finds the requested collection by
        /// case-insensitive name. An unknown name throws code 500, as does passing more
        /// restrictions than the collection defines. For example, four values for Procedures (three
        /// defined) fail, while a null or empty array always passes.
        /// </summary>
        private void ValidateRestrictions(string collectionName, string[] restrictions)
        {
            this.GetCollections();
            bool flag = false;
            int num = -1;
            foreach (KeyDefinition current in PooledConnection2.collections)
            {
                if (StringUtil.EqualsIgnoreCase(current.Name, collectionName))
                {
                    flag = true;
                    num = current.Columns.Length;
                    break;
                }
            }
            if (!flag)
            {
                throw MakeShopErrors.CreateDbException(500, string.Format("The requested collection ({0}) is not defined.", collectionName));
            }
            if (restrictions != null && restrictions.Length > num)
            {
                throw MakeShopErrors.CreateDbException(500, string.Format("More restrictions were provided than the requested schema ('{0}') supports.", collectionName));
            }
        }

        /// <summary>
        /// Uses the optional fourth restriction (table type) to choose the system table. The first
        /// three restrictions are handled as in the other getters.
        /// </summary>
        private IResultSet QueryTablesOfType(string[] restrictions, FormulaColumnInfo[] fields)
        {
            string text = null;
            string text2 = null;
            string text3 = null;
            if (restrictions != null && restrictions.Length >= 1)
            {
                // The four-slot copy only serves the short case, where the table name is read from
                // slot 0. Validation caps Tables at four restrictions, so CopyTo fits.
                string[] array = new string[4];
                restrictions.CopyTo(array, 0);
                if (restrictions.Length < 3)
                {
                    text = array[0];
                }
                else
                {
                    text2 = restrictions[0];
                    text3 = restrictions[1];
                    text = restrictions[2];
                }
            }
            int num = 0;
            // Type selection: null or fewer than four values means both tables and views (0),
            // "TABLE" or "BASE TABLE" means tables (1), and "VIEW" means views (2), all matched
            // ignoring case.
            if (restrictions.Length > 3)
            {
                if (restrictions[3] == null)
                {
                    num = 0;
                }
                else if (string.Compare("TABLE", restrictions[3], true) == 0 || string.Compare("BASE TABLE", restrictions[3], true) == 0)
                {
                    num = 1;
                }
                else if (string.Compare("VIEW", restrictions[3], true) == 0)
                {
                    num = 2;
                }
                else
                {
                    // Any other type name returns every row of sys_tables with no name filtering
                    // at all, because the catalog, schema and table restrictions are dropped too.
                    return this.QuerySystemTable("sys_tables", null, null, fields);
                }
            }
            string[] array2 = new string[]
            {
                "TABLE_CATALOG",
                "TABLE_SCHEMA",
                "TABLE_NAME"
            };
            string[] array3 = new string[]
            {
                text2,
                text3,
                text
            };
            switch (num)
            {
                case 1:
                    return this.QuerySystemTable("sys_tables", array2, array3, fields);
                case 2:
                    return this.QuerySystemTable("sys_views", array2, array3, fields);
                // Example: {null, null, "Ord%", null} queries sys_tablesviews with TABLE_NAME LIKE
                // @p2. The single result is wrapped in a ChainedResultSet.
                default:
                {
                    ChainedResultSet chained = new ChainedResultSet();
                    chained.AddResultSet(this.QuerySystemTable("sys_tablesviews", array2, array3, fields));
                    return chained;
                }
            }
        }

        private IResultSet GetViewColumns(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetViewColumns(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            string text4 = null;
            // With fewer than four values, only the first is used, as the table name. Exactly four
            // means catalog, schema, table and column.
            if (restrictions.Length < 4)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length == 4)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
                text4 = restrictions[3];
            }
            string[] array = new string[]
            {
                "TABLE_CATALOG",
                "TABLE_SCHEMA",
                "TABLE_NAME",
                "ColumnName"
            };
            string[] array2 = new string[]
            {
                text2,
                text3,
                text,
                text4
            };
            return this.QuerySystemTable("sys_viewcolumns", array, array2, SchemaSupport.ViewColumnsSchemaFields);
        }

        /// <summary>
        /// Builds a one-row DataSourceInformation table. Most values are fixed. The quote
        /// characters come from sys_sqlinfo queries that need an open session, and the product name
        /// and version come from the DataSource and ServerVersion properties.
        /// </summary>
        private DataTable GetDataSourceInformation()
        {
            this.Log("ADOConnectionImpl.GetDataSourceInformation()", 5);
            DataTable dataTable = new DataTable(SchemaCollectionNames.DataSourceInformation);
            dataTable.Columns.Add(DataSourceColumnNames.CompositeIdentifierSeparatorPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.DataSourceProductName, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.SupportsQuotedIdentifiers, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.IdentifierOpenQuote, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.IdentifierCloseQuote, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.DataSourceProductVersion, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.DataSourceProductVersionNormalized, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.GroupByBehavior, typeof(System.Data.Common.GroupByBehavior));
            dataTable.Columns.Add(DataSourceColumnNames.IdentifierPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.IdentifierCase, typeof(System.Data.Common.IdentifierCase));
            dataTable.Columns.Add(DataSourceColumnNames.OrderByColumnsInSelect, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.ParameterMarkerFormat, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.ParameterMarkerPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.ParameterNameMaxLength, typeof(int));
            dataTable.Columns.Add(DataSourceColumnNames.ParameterNamePattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.QuotedIdentifierPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.QuotedIdentifierCase, typeof(System.Data.Common.IdentifierCase));
            dataTable.Columns.Add(DataSourceColumnNames.StatementSeparatorPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.StringLiteralPattern, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.SupportedJoinOperators, typeof(System.Data.Common.SupportedJoinOperators));
            dataTable.Columns.Add(DataSourceColumnNames.SupportsNamedParameters, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.ParameterPrefix, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.Property01, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property02, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property03, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property04, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property05, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property06, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property07, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property08, typeof(string));
            dataTable.Columns.Add(DataSourceColumnNames.Property09, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property10, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property11, typeof(bool));
            dataTable.Columns.Add(DataSourceColumnNames.Property12, typeof(bool));
            string connectionProperty = null;
            if (this.session != null)
            {
                // A session can override the parameter marker format through its
                // "DSIParameterNamePattern" property. The default used below is "{0}".
                connectionProperty = this.session.GetConnectionProperty("DSIParameterNamePattern");
            }
            DataRow dataRow = dataTable.NewRow();
            dataRow[DataSourceColumnNames.CompositeIdentifierSeparatorPattern] = "\\.";
            dataRow[DataSourceColumnNames.DataSourceProductName] = this.DataSource;
            dataRow[DataSourceColumnNames.SupportsQuotedIdentifiers] = "true";
            dataRow[DataSourceColumnNames.IdentifierOpenQuote] = this.GetIdentifierOpenQuote();
            dataRow[DataSourceColumnNames.IdentifierCloseQuote] = this.GetIdentifierCloseQuote();
            dataRow[DataSourceColumnNames.DataSourceProductVersion] = this.ServerVersion;
            dataRow[DataSourceColumnNames.DataSourceProductVersionNormalized] = this.ServerVersion;
            dataRow[DataSourceColumnNames.GroupByBehavior] = "2";
            dataRow[DataSourceColumnNames.IdentifierPattern] = "(^\\[\\p{Lo}\\p{Lu}\\p{Ll}_@#][\\p{Lo}\\p{Lu}\\p{Ll}\\p{Nd}@$#_]*$)|(^\\[[^\\]\\0]|\\]\\]+\\]$)|(^\\\"[^\\\"\\0]|\\\"\\\"+\\\"$)";
            dataRow[DataSourceColumnNames.IdentifierCase] = "1";
            dataRow[DataSourceColumnNames.OrderByColumnsInSelect] = "false";
            dataRow[DataSourceColumnNames.ParameterMarkerFormat] = ((!string.IsNullOrEmpty(connectionProperty)) ? connectionProperty : "{0}");
            dataRow[DataSourceColumnNames.ParameterMarkerPattern] = "@[\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}_@#][\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}\\p{Nd}\\uff3f_@#\\$]*(?=\\s+|$)";
            // Taken from the registered option ParameterNameMaxLength, with 128 when that option
            // is not configured.
            dataRow[DataSourceColumnNames.ParameterNameMaxLength] = DataAccessRegistry.OptionBuilder.GetConfigAsInteger(DbOptions.ParameterNameMaxLength, 128);
            dataRow[DataSourceColumnNames.ParameterNamePattern] = "^[\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}_@#][\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}\\p{Nd}\\uff3f_@#\\$]*(?=\\s+|$)";
            dataRow[DataSourceColumnNames.QuotedIdentifierPattern] = "(([^\\[]|\\]\\])*)";
            dataRow[DataSourceColumnNames.QuotedIdentifierCase] = "1";
            dataRow[DataSourceColumnNames.StatementSeparatorPattern] = ";";
            dataRow[DataSourceColumnNames.StringLiteralPattern] = "'(([^']|'')*)'";
            dataRow[DataSourceColumnNames.SupportedJoinOperators] = "15";
            dataRow[DataSourceColumnNames.SupportsNamedParameters] = true;
            dataRow[DataSourceColumnNames.ParameterPrefix] = "@";
            dataRow[DataSourceColumnNames.Property01] = true;
            dataRow[DataSourceColumnNames.Property02] = false;
            dataRow[DataSourceColumnNames.Property03] = true;
            dataRow[DataSourceColumnNames.Property04] = true;
            dataRow[DataSourceColumnNames.Property05] = false;
            dataRow[DataSourceColumnNames.Property06] = true;
            dataRow[DataSourceColumnNames.Property07] = true;
            dataRow[DataSourceColumnNames.Property08] = "M";
            dataRow[DataSourceColumnNames.Property09] = true;
            dataRow[DataSourceColumnNames.Property10] = false;
            dataRow[DataSourceColumnNames.Property11] = true;
            dataRow[DataSourceColumnNames.Property12] = true;
            dataTable.Rows.Add(dataRow);
            return dataTable;
        }

        private IResultSet GetMetadataCollections()
        {
            this.Log("ADOConnectionImpl.GetMetadataCollection()", 5);
            // One row per defined collection, in the order GetCollections adds them.
            return this.CreateStaticResult(SchemaSupport.CollectionsSchemaFields, this.BuildCollectionRows());
        }

        private IResultSet GetRestrictions()
        {
            this.Log("ADOConnectionImpl.GetRestrictions()", 5);
            // One row per restriction of every collection, so collections without restrictions
            // contribute no rows.
            return this.CreateStaticResult(SchemaSupport.RestrictionsSchemaFields, this.BuildRestrictionRows());
        }

        private IResultSet GetIndexes(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetIndexes(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            // With one or two values, the first is the table name; with three or more, catalog,
            // schema and table. The fourth value (Name) allowed by validation for Indexes is not
            // used.
            if (restrictions != null && restrictions.Length >= 1)
            {
                string[] array = new string[restrictions.Length];
                restrictions.CopyTo(array, 0);
                if (restrictions.Length < 3)
                {
                    text = array[0];
                }
                else
                {
                    text2 = restrictions[0];
                    text3 = restrictions[1];
                    text = restrictions[2];
                }
            }
            string[] array2 = new string[]
            {
                "INDEX_CATALOG",
                "INDEX_SCHEMA",
                "TABLE_NAME"
            };
            string[] array3 = new string[]
            {
                text2,
                text3,
                text
            };
            return this.QuerySystemTable("sys_indexes", array2, array3, SchemaSupport.IndexesSchemaFields);
        }

        /// <summary>
        /// Reads the same sys_indexes table as GetIndexes with the same filters, but shapes the
        /// rows with IndexColumnsSchemaFields. Only the first three of the five allowed
        /// restrictions take effect.
        /// </summary>
        private IResultSet GetIndexColumns(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetIndexColumns(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            if (restrictions != null && restrictions.Length >= 1)
            {
                string[] array = new string[restrictions.Length];
                restrictions.CopyTo(array, 0);
                if (restrictions.Length < 3)
                {
                    text = array[0];
                }
                else
                {
                    text2 = restrictions[0];
                    text3 = restrictions[1];
                    text = restrictions[2];
                }
            }
            string[] array2 = new string[]
            {
                "INDEX_CATALOG",
                "INDEX_SCHEMA",
                "TABLE_NAME"
            };
            string[] array3 = new string[]
            {
                text2,
                text3,
                text
            };
            return this.QuerySystemTable("sys_indexes", array2, array3, SchemaSupport.IndexColumnsSchemaFields);
        }

        private IResultSet GetForeignKeys(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetForeignKeys(" + this.FormatArguments(restrictions) + ")", 5);
            string text = null;
            string text2 = null;
            string text3 = null;
            if (restrictions.Length < 3)
            {
                text = restrictions[0];
            }
            else if (restrictions.Length == 3)
            {
                text2 = restrictions[0];
                text3 = restrictions[1];
                text = restrictions[2];
            }
            string[] array = new string[]
            {
                "IsForeignKey",
                "TABLE_CAT",
                "TABLE_SCHEM",
                "TABLE_NAME"
            };
            string[] array2 = new string[]
            {
                "TRUE",
                text2,
                text3,
                text
            };
            return this.QuerySystemTable("sys_keycolumns", array, array2, SchemaSupport.ForeignKeysSchemaFields);
        }

        private IResultSet GetDataTypes()
        {
            this.Log("ADOConnectionImpl.GetDataTypes()", 5);
            // Built once per process from SchemaSupport's type names and then shared. Later calls
            // return results over the same row list.
            if (PooledConnection2.dataTypeRows == null)
            {
                ObjectList3 rows = new ObjectList3();
                foreach (string current in SchemaSupport.GetTypeNames())
                {
                    rows.Add(this.BuildDataTypeRow(current));
                }
                PooledConnection2.dataTypeRows = rows;
            }
            return this.CreateStaticResult(SchemaSupport.DataTypesSchemaFields, PooledConnection2.dataTypeRows);
        }

        private IResultSet GetReservedWords()
        {
            this.Log("ADOConnectionImpl.GetReservedWords()", 5);
            // Returns the reserved-word columns with no rows.
            return this.CreateStaticResult(SchemaSupport.ReservedWordsSchemaFields, new ObjectList3());
        }

        private IResultSet GetConnectionProperties(string[] restrictions)
        {
            this.Log("ADOConnectionImpl.GetConnectionProperties(" + this.FormatArguments(restrictions) + ")", 5);
            // The first value is the property target, and the second, parsed as a bool defaulting
            // to false, is passed to the enumerator as its IncludeInVisible restriction.
            string text = (restrictions.Length >= 1) ? restrictions[0] : null;
            bool flag = restrictions.Length >= 2 && StringUtil.ParseBool(restrictions[1], false);
            if (string.IsNullOrEmpty(text))
            {
                // Without a target, the rows come straight from the sys_connection_props table,
                // unfiltered.
                return this.QuerySystemTable("sys_connection_props", null, null, SchemaSupport.ConfigurationSchemaFields);
            }
            ObjectList3 rows = new ObjectList3();
            ConnectionPropertyEnumerator enumerator = new ConnectionPropertyEnumerator(text, flag);
            while (enumerator.MoveNext())
            {
                // Values are positional and must follow the order of ConfigurationSchemaFields.
                // The eighth slot is always an empty string.
                ObjectList3 row = new ObjectList3();
                row.Add(enumerator.DisplayName());
                row.Add(enumerator.Description());
                row.Add(enumerator.DataType());
                row.Add(enumerator.AllowedValues());
                row.Add(enumerator.DefaultValue());
                row.Add(enumerator.Category());
                row.Add(enumerator.IsRequired());
                row.Add("");
                row.Add(enumerator.IsVisible());
                rows.Add(row);
            }
            return this.CreateStaticResult(SchemaSupport.ConfigurationSchemaFields, rows);
        }

        private string GetIdentifierOpenQuote()
        {
            return this.QueryScalar("SELECT VALUE FROM sys_sqlinfo WHERE NAME = 'IDENTIFIER_QUOTE_OPEN_CHAR'");
        }

        private string GetIdentifierCloseQuote()
        {
            return this.QueryScalar("SELECT VALUE FROM sys_sqlinfo WHERE NAME = 'IDENTIFIER_QUOTE_CLOSE_CHAR'");
        }

        /// <summary>
        /// Exposes in-memory rows as a result set with the same wrapper type as QuerySystemTable.
        /// It parses "SELECT &lt;field names&gt; FROM TABLE_EMPTY" for that wrapper and builds one
        /// MetaInfo per field from its Name and Length. Each element of rows must be an ObjectList3
        /// whose values line up with fields by position, or the cast below fails and is wrapped.
        /// </summary>
        private IResultSet CreateStaticResult(FormulaColumnInfo[] fields, ObjectList3 rows)
        {
            IResultSet result;
            try
            {
                MetaInfo[] array = new MetaInfo[fields.Length];
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("SELECT ");
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(", ");
                    }
                    stringBuilder.Append(fields[i].Name);
                    array[i] = new MetaInfo(-1, "", "", "", "", fields[i].Name, fields[i].Name, fields[i].Length, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
                }
                // Example: fields named A and B produce "SELECT A, B FROM TABLE_EMPTY". Only the
                // statement's shape is used; no query runs against it here.
                stringBuilder.Append(" FROM TABLE_EMPTY");
                SqlParser sqlParser = SqlParser.Parse(stringBuilder.ToString());
                sqlParser.GetSelect().Accept(new ColumnMapper(this.session, fields));
                ColumnInfo[] columns = array;
                ListResultSet listResult = new ListResultSet(columns);
                foreach (object obj in rows)
                {
                    listResult.AddRow((ObjectList3)obj);
                }
                result = new PagedResultWrapper(listResult, sqlParser.GetStatement(), this.session);
            }
            catch (Exception y)
            {
                throw MakeShopErrors.WrapException(y);
            }
            return result;
        }

        /// <summary>
        /// Turns a string array into a row list in the same order, as expected by
        /// CreateStaticResult.
        /// </summary>
        private ObjectList3 ToRow(string[] values)
        {
            ObjectList3 row = new ObjectList3();
            for (int i = 0; i < values.Length; i++)
            {
                row.Add(values[i]);
            }
            return row;
        }

        /// <summary>
        /// Example: a field with Alias "colA" and Name "TABLE_NAME" contributes "colA as
        /// TABLE_NAME", and entries are joined by commas with no spaces.
        /// </summary>
        private string BuildSelectList(FormulaColumnInfo[] fields)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (FormulaColumnInfo field in fields)
            {
                if (stringBuilder.Length != 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(field.Alias + " as " + field.Name);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// For each requested column name, finds the index of the field whose Name matches it
        /// ignoring case, or -1. There is no break, so if several fields match, the last one wins.
        /// </summary>
        private int[] MapColumnIndexes(FormulaColumnInfo[] fields, string[] columnNames)
        {
            int[] array = new int[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                array[i] = -1;
                for (int j = 0; j < fields.Length; j++)
                {
                    if (StringUtil.EqualsIgnoreCase(columnNames[i], fields[j].Name))
                    {
                        array[i] = j;
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Formats restriction values for log messages only. {null, "dbo"} becomes "null,'dbo'",
        /// and values are quoted but not escaped.
        /// </summary>
        private string FormatArguments(string[] values)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string text in values)
            {
                if (stringBuilder.Length != 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append((text == null) ? "null" : ("'" + text + "'"));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds one DataTypes row with 22 positional values that must match
        /// DataTypesSchemaFields. Flags are bool.ToString() results ("True"/"False"), mixed with
        /// literal "TRUE". For uint, the unsigned flag is "True" and the quote slots are null. For
        /// string, both quote slots are "'" and the primitive-or-string flag is "True".
        /// </summary>
        private ObjectList3 BuildDataTypeRow(string typeName)
        {
            Type type = SchemaSupport.GetTypeFromName(typeName);
            return new ObjectList3
            {
                typeName,
                (int)ProviderHelper.ToDbType(type),
                null,
                null,
                null,
                type.ToString(),
                null,
                "TRUE",
                null,
                null,
                (type != typeof(string)).ToString(),
                null,
                (type.GetTypeInfo().IsPrimitive || type == typeof(string)).ToString(),
                null,
                "TRUE",
                (type != typeof(object)).ToString(),
                null,
                (type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong)).ToString(),
                (type == typeof(string)) ? "'" : null,
                (type == typeof(string)) ? "'" : null,
                null,
                null
            };
        }

        /// <summary>
        /// Builds the fifteen collection definitions once and stores them in the static field. The
        /// number of ColumnSpec entries in each definition is the maximum number of restrictions
        /// ValidateRestrictions accepts for that collection.
        /// </summary>
        private ObjectList3 GetCollections()
        {
            if (PooledConnection2.collections == null)
            {
                ObjectList3 list = new ObjectList3();
                list.Add(new KeyDefinition(SchemaCollectionNames.DataSourceInformation, new ColumnSpec[0]));
                list.Add(new KeyDefinition(SchemaCollectionNames.Tables, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("TableType", 3)
                }, 3));
                list.Add(new KeyDefinition(SchemaCollectionNames.DataTypes, new ColumnSpec[0]));
                list.Add(new KeyDefinition(SchemaCollectionNames.ReservedWords, new ColumnSpec[0]));
                list.Add(new KeyDefinition(SchemaCollectionNames.ConnectionProperties, new ColumnSpec[]
                {
                    new ColumnSpec("Target", 0),
                    new ColumnSpec("IncludeInVisible", 1)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.Columns, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("Column", 3)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.Views, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("TableType", 3)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.ViewColumns, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("Column", 3)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.Procedures, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Name", 2)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.ProcedureParameters, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Name", 2)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.Indexes, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("Name", 3)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.IndexColumns, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2),
                    new ColumnSpec("TableUniqueKey", 3),
                    new ColumnSpec("Name", 4)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.ForeignKeys, new ColumnSpec[]
                {
                    new ColumnSpec("Catalog", 0),
                    new ColumnSpec("Schema", 1),
                    new ColumnSpec("Table", 2)
                }));
                list.Add(new KeyDefinition(SchemaCollectionNames.MetaDataCollections, new ColumnSpec[0]));
                list.Add(new KeyDefinition(SchemaCollectionNames.Restrictions, new ColumnSpec[0]));
                PooledConnection2.collections = list;
            }
            return PooledConnection2.collections;
        }

        /// <summary>
        /// Each row holds the collection name and its Count twice, as strings.
        /// </summary>
        private ObjectList3 BuildCollectionRows()
        {
            this.GetCollections();
            ObjectList3 rows = new ObjectList3();
            foreach (KeyDefinition collection in PooledConnection2.collections)
            {
                rows.Add(this.ToRow(new string[]
                {
                    collection.Name,
                    collection.Count.ToString(),
                    collection.Count.ToString()
                }));
            }
            return rows;
        }

        /// <summary>
        /// Each row holds the collection name, then the restriction's Name, Collation and Size.
        /// </summary>
        private ObjectList3 BuildRestrictionRows()
        {
            this.GetCollections();
            ObjectList3 rows = new ObjectList3();
            foreach (KeyDefinition collection in PooledConnection2.collections)
            {
                ColumnSpec[] columns = collection.Columns;
                for (int i = 0; i < columns.Length; i++)
                {
                    ColumnSpec restriction = columns[i];
                    rows.Add(this.ToRow(new string[]
                    {
                        collection.Name,
                        restriction.Name,
                        restriction.Collation,
                        restriction.Size.ToString()
                    }));
                }
            }
            return rows;
        }

        /// <summary>
        /// Raises InfoMessage with this connection as sender. The event arguments take the code
        /// first and then the message, the reverse of this method's parameters. Does nothing
        /// without a handler.
        /// </summary>
        void IWaitable.Wait(string message, int code)
        {
            if (this.InfoMessage != null)
            {
                this.InfoMessage(this, new InfoMessageEventArgs(code, message));
            }
        }

        /// <summary>
        /// Invokes the late-bound handler with (this, args). A handler with an incompatible
        /// signature fails only here, and exceptions thrown by the handler arrive wrapped in
        /// TargetInvocationException, as usual for DynamicInvoke.
        /// </summary>
        void ITransformListener.OnStart(TransformEventArgs args)
        {
            if (this.transformingHandler != null)
            {
                this.transformingHandler.DynamicInvoke(new object[]
                {
                    this,
                    args
                });
            }
        }

        /// <summary>
        /// Same late-bound pattern as OnStart, but uses transformedHandler.
        /// </summary>
        void ITransformListener.OnEnd(TransformEventArgs args)
        {
            if (this.transformedHandler != null)
            {
                this.transformedHandler.DynamicInvoke(new object[]
                {
                    this,
                    args
                });
            }
        }

        /// <summary>
        /// Writes through the session's log. Messages are dropped while there is no session, for
        /// example before Open or after Close.
        /// </summary>
        private void Log(string message, int level)
        {
            if (this.session != null)
            {
                this.session.WriteLog(message, level);
            }
        }
    }
}

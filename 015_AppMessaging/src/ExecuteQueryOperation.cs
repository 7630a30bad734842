/*
 * Runs a SELECT through a data access object taken from the request context and pushes its schema
 * and rows back as results. Execute takes the SQL and its parameters from the input item, or from
 * context attributes when the input has no query text. It then runs the query, registers itself as
 * a page watcher and hands the result set to WriteResult. OnPageEnd stores the next-page token in
 * a field, and WriteResult copies it into an extra rows@next column.
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using System;
using System.Data;

namespace App.Messaging
{
    /// <summary>
    /// An operation that executes a SELECT query through the data access layer.<br />
    /// Uses: parameters
    /// </summary>
    internal sealed class ExecuteQueryOperation : CachedQuery, EvdeFen.Sql.INextPageWatcher
    {
        public const string QueryKey = "query";
        public const string ParamKey = "param";
        /// <summary>
        /// Filled by OnPageEnd; it stays null when the result set never reports a page end.
        /// </summary>
        private String m_sToken;

        /// <summary>
        /// Set when the request carries a rows@next token. Once true it stays true for this
        /// instance, and WriteResult skips the schema rows.
        /// </summary>
        private bool m_bMultiPage;

        public string GetDescription()
        {
            return @"<mirorel:info title=""ExecOperation"" desc=""Execute a query by IDataAccess mode."">
  <input name=""query""       desc=""The query content."" />
  <input name=""param#""      desc=""The parameter.""/>
  <output name=""*""      
</mirorel:info>";
        }

        public void Execute(RequestContext3 ccVar)
        {
            DataRow2 sinkVar = ccVar.GetInputItem();
            EvdeFen.Sql.QueryParameterCollection parameterCollection = new EvdeFen.Sql.QueryParameterCollection();
            // Returns null when the input item has no query text, which sends control to the
            // context-attribute branch below.
            EvdeFen.Sql.SqlParser sqlParser = ParseQuery(sinkVar, parameterCollection);
            EvdeFen.Sql.SQLQuery sQLQuery;
            string nextpageToken = ccVar.GetValue("rows@next");

            EvdeFen.Sql.IDataAccess iDataAccess;
            EvdeFen.Sql.IResultSet iResultSet;
            // In this branch the statement was parsed earlier and placed in the context together
            // with its parameters and a query id.
            if (sqlParser == null)
            {
                sqlParser = (EvdeFen.Sql.SqlParser)ccVar.GetContextAttribute(QueryKey);
                if (sqlParser == null)
                {
                    return;
                }
                parameterCollection = (EvdeFen.Sql.QueryParameterCollection)ccVar.GetContextAttribute("parameters");
                string queryId = (string)ccVar.GetContextAttribute("queryid");
                sQLQuery = new EvdeFen.Sql.SQLQuery(sqlParser, (sqlParser.GetStatement() == null) ? 4 : 1, queryId);
                KeyValueMap<string, object> hashtable = new KeyValueMap<string, object>();
                sQLQuery.SetSettings(hashtable);
                // Every input name becomes a setting. A name with several values is stored as a
                // string array and a name with one value as that value, so ids=[1,2] gives a
                // two-element array and name=x gives "x".
                foreach (string name in sinkVar.GetNames())
                {
                    object obj;
                    int num = sinkVar.GetCount(name);
                    if (num > 1)
                    {
                        string[] array = new string[num];
                        for (int i = 0; i < num; i++)
                        {
                            array[i] = sinkVar.GetValueAt(name, i);
                        }
                        obj = array;
                    }
                    else
                    {
                        obj = sinkVar.GetValue(name);
                    }
                    hashtable.Put(name, obj);
                }

                // A non-empty continuation token is passed on as a PageInfo to ask for the
                // following page.
                if (nextpageToken != null && nextpageToken.Length > 0)
                {
                    hashtable.Put("rows@next", new PageInfo(nextpageToken));
                    m_bMultiPage = true;
                }
            }
            else {
                // A query taken from the input item gets no query id and no settings, so it is
                // never treated as a page continuation.
                sQLQuery = new SQLQuery(sqlParser,
                    sqlParser.GetStatement() == null ? 4 : 1);
            }

            if (sqlParser == null)
            {
                return;
            }
            iDataAccess = (EvdeFen.Sql.IDataAccess)ccVar.GetContextAttribute("dataaccess");
            iResultSet = null;
            try
            {
                // When the data access has a next object, the query runs on that object instead of
                // on the one from the context.
                var prevda = iDataAccess.GetNext();
                if (prevda != null)
                {
                    iResultSet = prevda.ExecuteQuery(sQLQuery, parameterCollection, 0);
                }
                else
                {
                    iResultSet = iDataAccess.ExecuteQuery(sQLQuery, parameterCollection, 0);
                }
                // Registered before WriteResult, so any page end reported while rows are read
                // updates m_sToken.
                iResultSet.AddNextPageWatcher(this);
                WriteResult(ccVar, iResultSet);
            }
            catch (Exception ex3)
            {
                // The result set is closed before rethrowing. A failure while closing is ignored,
                // so the reported message is the original one.
                if (iResultSet != null)
                {
                    try
                    {
                        iResultSet.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                throw new MirorelException("ExecOperation", StringUtil.GetExceptionMessage(ex3));
            }
        }

        /// <summary>
        /// Maps each lower-case column alias to its ordinal and adds rows@next one past the last
        /// column, so every row list has one more slot than there are columns. For columns a, b and
        /// c the map is a:0, b:1, c:2, rows@next:3, and each row has four slots.
        /// </summary>
        public void WriteResult(RequestContext3 ccVar, EvdeFen.Sql.IResultSet qIResultSet)
        {
            PropertyMap stringIntHashTable = new PropertyMap();
            EvdeFen.Sql.ColumnInfo[] metadata = qIResultSet.GetMetadata();
            // With no metadata, nothing at all is written.
            if (metadata == null)
            {
                return;
            }
            for (int i = 0; i < metadata.Length; i++)
            {
                string alias = metadata[i].GetColumnAlias();
                stringIntHashTable.Put(alias.ToLower(), i);
            }
            stringIntHashTable.Put("rows@next", metadata.Length);
            // On a first page each column is described by one pushed result flagged @isschema, and
            // all of these come before any data row.
            if (!m_bMultiPage)
            {
                for (int i = 0; i < metadata.Length; i++)
                {
                    EvdeFen.Sql.ColumnInfo columnInfo = metadata[i];
                    ccVar.SetField("Ordinal", "" + i);
                    ccVar.SetField("@isschema", "true");
                    ccVar.SetField("IsKey", columnInfo.GetIsKey() ? "true" : "false");
                    ccVar.SetField("NumericScale", "" + columnInfo.GetScale());
                    ccVar.SetField("NumericPrecision", "" + columnInfo.GetPrecision());
                    ccVar.SetField("ColumnSize", "" + columnInfo.GetColumnSize());
                    ccVar.SetField("SystemDataType", SqlMetadataHelper.MapCodeToTypeName(columnInfo.GetDataType()));
                    ccVar.SetField("Description", columnInfo.GetDescription());
                    ccVar.SetField("IsAutoIncrement", (!columnInfo.GetIsAutoIncrement()) ? "false" : "true");
                    ccVar.SetField("BaseCatalogName", columnInfo.GetCatalogName());
                    ccVar.SetField("BaseSchemaName", columnInfo.GetSchemaName());
                    ccVar.SetField("BaseTableName", columnInfo.GetTableName());
                    ccVar.SetField("TableName", columnInfo.GetTableAlias());
                    ccVar.SetField("BaseColumnName", columnInfo.GetColumnName());
                    ccVar.SetField("ColumnName", columnInfo.GetColumnAlias());
                    ccVar.PushResults();
                }
            }
            DataRow2 workItem = ccVar.GetWorkItem();
            // The same work item is reused for every row. Each pass swaps in a new value list and
            // the shared name map before pushing.
            workItem.SetItemCaseSensitive(true);
            ObjectList3 dataRow = null;
            bool flag = false;
            while (qIResultSet.Next())
            {
                dataRow = new ObjectList3(stringIntHashTable.Size());
                dataRow.SetSize(stringIntHashTable.Size());
                workItem.SetHashtable(stringIntHashTable);

                for (int j = 0; j < metadata.Length; j++)
                {
                    // Every value is read through GetValue with code 16 and stored as a string.
                    string value = (string)qIResultSet.GetValue(j, 16);
                    dataRow.Set(j, value);
                }
                // The token goes only into the first row pushed after it becomes known. The
                // rows@next slot of every other row stays empty.
                if (!flag && this.m_sToken != null)
                {
                    dataRow.Set((int)stringIntHashTable.Get("rows@next"), this.m_sToken);
                    flag = true;
                }
                workItem.SetArrayList(dataRow);
                ccVar.PushResults();
            }

            qIResultSet.Close();
            // When no row received the token during the loop, it is written into the last row
            // object after all rows have been pushed.
            if (!flag && this.m_sToken != null && dataRow != null)
            {
                dataRow.Set((int)stringIntHashTable.Get("rows@next"), this.m_sToken);
            }
        }

        private static EvdeFen.Sql.SqlParser ParseQuery(DataRow2 cgVar, EvdeFen.Sql.QueryParameterCollection QueryParameterCollection)
        {
            string str = cgVar.GetValue(QueryKey);
            if (StringUtil.IsNullOrEmpty(str))
            {
                return null;
            }
            EvdeFen.Sql.SqlParser sqlParser = EvdeFen.Sql.SqlParser.Parse(str);
            // A parse failure is raised only when no statement came back; a statement with a
            // recorded exception is still used.
            if (sqlParser.GetStatement() == null && sqlParser.GetFailedParseException() != null)
            {
                throw new MirorelException("", StringUtil.GetExceptionMessage(sqlParser.GetFailedParseException()));
            }
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlValueExpression> parameters = sqlParser.GetStatement().GetParameterList();
            for (int i = 0; i < parameters.Size(); i++)
            {
                string parameterName = parameters.Get(i).GetParameterName();
                string text2;
                string name = parameterName;
                if (parameterName.StartsWith("@"))
                {
                    name = StringHelper.Substring(parameterName, 1);
                }
                text2 = cgVar.GetValue(name);
                if (StringUtil.IsNullOrEmpty(text2))
                {
                    text2 = cgVar.GetValueAt(ParamKey, i);
                }
                EvdeFen.Sql.QueryParameter QueryParameter = new EvdeFen.Sql.QueryParameter(parameterName, text2);
                QueryParameterCollection.Add(QueryParameter);
            }
            try
            {
                ProviderHelper.BindStatementParameters(sqlParser, QueryParameterCollection, EvdeFen.Sql.SqlValue.DEFAULTDATETIMEFORMAT);
            }
            catch (Exception ex2)
            {
                throw new MirorelException("ExecOperation", StringUtil.GetExceptionMessage(ex2));
            }
            return sqlParser;
        }

        public void OnNextPage()
        {
        }

        /// <summary>
        /// Keeps the page token for WriteResult, which writes it into the rows@next slot.
        /// </summary>
        public void OnPageEnd(EvdeFen.Sql.PageInfo info)
        {
            m_sToken = info.GetPageToken();
        }
    }
}

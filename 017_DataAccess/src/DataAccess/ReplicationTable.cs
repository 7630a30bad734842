/*
 * Serves as an upgrade step that reads and manages a nine-column status table recording
 * replication progress for a replicate statement. Bind returns a new instance holding a
 * connection, data access object, table and cache options, and Replicate, ReadField and Finish
 * rely on those values, so Bind must come first. Replicate selects the configured columns and
 * filters by the statement's normalized SQL text, optionally narrowed by two more values. It wraps
 * the returned row, together with the statement, in an ExpressionContext. ReadField then maps
 * column names to positions in that row or computes a cache key and statement hash, and Finish
 * drops the table.
 */
using System;

using EvdeFen.Sql;
using MelmeTro.core;


namespace DataAccess
{ 
    internal sealed class ReplicationTable : UpgradeStep
    {

        #region Statics
        /// <summary>
        /// The order of this array fixes the row positions ReadField reads: Connection is index 0
        /// and QueryHash is index 8. ColumnsMatch compares a found schema against it, and Replicate
        /// builds its select list from it.
        /// </summary>
        static ColumnInfo[] cinfo = 
        { 
            new ColumnInfo(1, string.Empty, string.Empty, string.Empty, string.Empty, "Connection", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(2, string.Empty, string.Empty, string.Empty, string.Empty, "ReplicationTable", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(3, string.Empty, string.Empty, string.Empty, string.Empty, "LastSyncDate", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(4, string.Empty, string.Empty, string.Empty, string.Empty, "LastID", null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(5, string.Empty, string.Empty, string.Empty, string.Empty, "LastTimestamp", null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(6, string.Empty, string.Empty, string.Empty, string.Empty, "Status", null, 16, 1, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(7, string.Empty, string.Empty, string.Empty, string.Empty, "LastMessage", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(8, string.Empty, string.Empty, string.Empty, string.Empty, "Complete", null, 11, 11, 10, 0, false, false, false, true, true, false, false, null, null, null),
            new ColumnInfo(9, string.Empty, string.Empty, string.Empty, string.Empty, "QueryHash", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null)
        };
        #endregion

        /// <summary>
        /// Holds the table given to Bind, which Replicate queries and Finish drops.
        /// </summary>
        private MelmeTro.Formatters.json_avg.ConstraintTarget target = new MelmeTro.Formatters.json_avg.ConstraintTarget();
        
        #region PublicMethods

        /// <summary>
        /// True only when StatusTableUpgradeManager's first step is an instance of this class; this
        /// instance's own bound state plays no part.
        /// </summary>
        public override bool IsCurrent()
        {
            return StatusTableUpgradeManager.GetFirstStep() is ReplicationTable;
        }

        public override bool ColumnsMatch(ColumnInfo[] foundcols)
        {
            return UpgradeStep.ColumnsEqual(cinfo, foundcols);
        }

        /// <summary>
        /// This instance is left unchanged; the returned instance carries the state the other
        /// overrides use.
        /// </summary>
        public override UpgradeStep Bind(EvdeFenConnection c, IDataAccess db, SqlTable tbl, CacheOptions cache)
        {
            ReplicationTable s = new ReplicationTable();
            s.sourceConnection = c;
            s.dataAccess = db;
            s.target.Table = tbl;
            s.activeOptions = cache;

            return s;
        }

        public override void Finish()
        {
            // Uses dataAccess and target.Table, so it depends on Bind having set both.
            App.Messaging.TableHelper.DropTable(dataAccess, target.Table);
        }

        public override ExpressionContext Replicate(SqlReplicateStatement rs, string selecttable, string selectwhere)
        {
            // For a table whose full name is X, this yields "SELECT <column key built from cinfo>
            // FROM X", before a WHERE clause is appended.
            string query = Utilities.FormatString("SELECT {0} FROM {1}", new string[] { UpgradeStep.BuildColumnKey(cinfo), target.Table.GetFullName() });
            QueryParameterCollection parms = new QueryParameterCollection();

            // get cleansql version of replicate statement
            string cleansql = GetCleanSql(rs);
            
            // Both values add three conditions, selecttable alone adds two, and otherwise only
            // QueryHash is matched. A non-null selectwhere with a null selecttable reaches the
            // last branch and is not used.
            if (selecttable != null && selectwhere != null)
            {
                query += " WHERE QueryHash = @QueryHash AND Connection = @Connection AND ReplicationTable = @ReplicationTable";
                parms.Add(new QueryParameter("@QueryHash", 16, cleansql));
                parms.Add(new QueryParameter("@Connection", 16, selecttable));
                parms.Add(new QueryParameter("@ReplicationTable", 16, selectwhere));
            }
            else if (selecttable != null)
            {
                query += " WHERE QueryHash = @QueryHash AND Connection = @Connection";
                parms.Add(new QueryParameter("@QueryHash", 16, cleansql));
                parms.Add(new QueryParameter("@Connection", 16, selecttable));
            }
            else
            {
                query += " WHERE QueryHash = @QueryHash";
                parms.Add(new QueryParameter("@QueryHash", 16, cleansql));
            }
            // A null result from the query makes Replicate return null instead of a context.
            object[] ret = (object[])UpgradeStep.QueryValues(dataAccess, query, parms);
            if (ret == null) return null;

            // The statement is attached so ReadField can later compute CacheKey and StatementHash
            // from it.
            ExpressionContext result = new ExpressionContext(cinfo, ret);
            result.SetNegatedCondition(this);
            result.SetReplicateStatement(rs);
            return result;
        }

        /// <summary>
        /// Names are matched with case-sensitive Equals. CacheKey and StatementHash are computed,
        /// the nine column names read positions 0 to 8 of qr.Values in cinfo order, and any other
        /// name throws.
        /// </summary>
        public override object ReadField(string col, ExpressionContext qr)
        {
            if(col.Equals("CacheKey"))
            {
                string cstr = CacheLoader.BuildConnectionString(sourceConnection);
                string options = CacheLoader.ResolveDriverOptions(sourceConnection);
                return CacheLoader.BuildCacheKey(GetQueryHash(qr.GetReplicateStatement()), cstr, options);
            }
            else if(col.Equals("StatementHash"))
            {
                return GetQueryHash(qr.GetReplicateStatement());
            }
            else if(col.Equals("Connection"))
            {
                return qr.Values[0];
            }
            else if(col.Equals("ReplicationTable"))
            {
                // A null stored value falls back to the driver options resolved from the source
                // connection.
                if (qr.Values[1] == null)
                {
                    return CacheLoader.ResolveDriverOptions(sourceConnection);
                }
                return qr.Values[1];
            }
            else if(col.Equals("LastSyncDate"))
            {
                return qr.Values[2];
            }
            else if(col.Equals("LastID"))
            {
                return qr.Values[3];
            }
            else if(col.Equals("LastTimestamp"))
            {
                return qr.Values[4];
            }
            else if(col.Equals("Status"))
            {
                return qr.Values[5];
            }
            else if(col.Equals("LastMessage"))
            {
                return qr.Values[6];
            }
            else if(col.Equals("Complete"))
            {
                return qr.Values[7];
            }
            else if(col.Equals("QueryHash"))
            {
                return qr.Values[8];
            }
            throw new Exception("error");
        }
        #endregion

        /// <summary>
        /// Works on a clone, so clearing options leaves the caller's statement as it was.
        /// Statements that differ only in cache options produce the same normalized text.
        /// </summary>
        private static string GetCleanSql(SqlReplicateStatement stmt)
        {
            SqlReplicateStatement temp = (SqlReplicateStatement)stmt.Clone();
            temp.SetOptions(new SqlCollection<SqlCacheOption>());
            return CacheLoader.NormalizeKey(CacheLoader.BuildSql(temp));
        }

        private static string GetQueryHash(SqlReplicateStatement stmt)
        {
            // A value found in the statement's options takes priority. Only when none is found is
            // a hash computed from an option-free clone.
            string hash = CacheLoader.ExtractOptionValue(stmt.GetOptions());
            if (hash == null)
            {
                SqlReplicateStatement temp = (SqlReplicateStatement)stmt.Clone();
                temp.SetOptions(new SqlCollection<SqlCacheOption>());
                hash = CacheLoader.ComputeStatementHash(temp);
            }
            return hash;
        }
    }                                
          
}

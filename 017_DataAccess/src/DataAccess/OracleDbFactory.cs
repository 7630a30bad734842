/*
 * Supplies Oracle-specific behaviour to the shared database factory. It provides the column type
 * names used when generating DDL, formats parameters and identifiers, and normalizes values by
 * turning booleans into integers. Paging is done by NormalizeQuery, which wraps the built
 * statement in nested subqueries filtered on ROWNUM rather than using LIMIT, TOP or OFFSET.
 * GetMergeStatement assembles a MERGE statement from a column list and the indexes of the key
 * columns. The only per-instance state is the driver string set at construction.
 */
using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	class OracleDbFactory : MelmeTro.core.DbFactory
	{
        /// <summary>
        /// Static instance returned by every GetDialect call, so all factories of this type share
        /// one dialect object.
        /// </summary>
        public static EvdeFen.Sql.Dialect DefaultDialect = new EvdeFen.Sql.OracleDialect();

        private string driver;

        public OracleDbFactory(string driver)
		{
			this.driver = driver;
		}

        /// <summary>
        /// Without an argument, the driver string becomes this class's full type name,
        /// DataAccess.OracleDbFactory.
        /// </summary>
        public OracleDbFactory() : this(typeof(DataAccess.OracleDbFactory).ToString())
        { }

        public override Dialect GetDialect()
		{
			return DefaultDialect;
		}

		public override string CreateDbDateColumn()
		{
			return "DATE" as string;
		}
		
		public override string CreateDbDateTimeColumn()
		{
			return "TIMESTAMP" as string;
		}
		
		public override string CreateDbTimeColumn()
		{
			return "TIMESTAMP" as string;
		}
		
		public override string CreateDbDoubleColumn()
		{
			return "DECIMAL" as string;
		}

		protected internal override int GetMaxPrecision()
		{
			return 31;
		}
	
		public override string CreateDbBigIntColumn()
		{
			return "NUMBER" as string;
		}
		
		public override string CreateDbIntColumn()
		{
			return "INTEGER" as string;
		}
		
		public override string CreateDbSmallIntColumn()
		{
			return "DECIMAL" as string;
		}
		
		public override string CreateDbBooleanColumn()
		{
			return "BOOLEAN" as string;
		}

		public override string CreateDbTextColumn()
		{
			return "CLOB" as string;
		}
		
		/// <summary>
		/// When maxLengthSupported is true, VARCHAR2 of the requested length is returned whatever
		/// that length is. Otherwise lengths up to 4000 give VARCHAR2 and longer ones give CLOB.
		/// For example, 5000 with false gives CLOB, while 5000 with true gives VARCHAR2(5000).
		/// </summary>
		public override string CreateDbTextColumn(bool maxLengthSupported, int maxLength)
		{
			string typeName = "";
			if (maxLengthSupported || maxLength <= 4000)
			{
				typeName = "VARCHAR2(" + maxLength + ")"; 
			}
			else
			{
				typeName = "CLOB";
			}
			return typeName;
		}

		/// <summary>
		/// Parameters are named with a leading colon, so a parameter called id becomes :id.
		/// </summary>
		public override string GetParaNamePattern()
		{
			return ":{0}" as string;
		}

		public override bool StoresUpperCaseIdentifiers()
		{
			return true;
		}
	
		/// <summary>
		/// Reports no LIMIT support; paging in this factory is done by the ROWNUM filter in
		/// BuildPagedQuery instead.
		/// </summary>
		public override bool IsLimitSupport()
		{
			return false;
		}

		public override bool IsTopSupport()
		{
			return false;
		}
	
		public override bool IsOffsetSupport()
		{
			return false;
		}

		/// <summary>
		/// Booleans become 1 or 0, which matches NormalizeDbType mapping Boolean to Int32; every
		/// other value goes to the base implementation.
		/// </summary>
		public override object NormalizeValue(object value, DbType type)
		{
			// Convert bool to int
			if (value is bool)
			{
				return (bool)value ? 1 : 0;
			}
			return base.NormalizeValue(value, type);
		}
	
		public override DbType NormalizeDbType(DbType type)
		{
			DbType ret;
			if (type == DbType.Boolean)
			{
				ret = DbType.Int32;
			}
			else
			{
				ret = type;
			}
			return ret;
		}

        /// <summary>
        /// The copy is made with the parameterless constructor, so its driver is the type name and
        /// not this instance's driver string.
        /// </summary>
        protected internal override DbFactory CloneInternal()
		{
			return new OracleDbFactory() as DbFactory;
		}

		/// <summary>
		/// Delegates to BuildPagedQuery, passing this factory's rebuild options and the shared
		/// dialect.
		/// </summary>
		public override string NormalizeQuery(SqlParser parser)
		{
			return OracleDbFactory.BuildPagedQuery(parser, GetRebuildOptions(), GetDialect());
		}
		
		public override string CreateRenameStatement(string fromTable, string toTable)
		{
			return NativeSqliteFactory.BuildRenameSql(fromTable, toTable) as string;
		}

		public override bool UsesAsOnTableAliasing()
		{
			return false;
		}

		/**
         * This function is for internal use only!
         * 
         * @param parser
         * @param rebuildOptions
         * @param dialect
         * @return rebuilt statement
         */
		internal static string BuildPagedQuery(SqlParser parser, RebuildOptions rebuildOptions, Dialect dialect)
		{
			SqlStatement selectStatement = parser.GetSelect();
			SqlBuilder builder = SqlBuilder.CreateBuilder(dialect);

			builder.SetBuildOptions(rebuildOptions);

			// {0} receives the built statement, whose rows are numbered by ROWNUM in the innermost
			// subquery, and {1} receives the condition on that number. Numbering has to happen
			// inside before the outer filter, because ROWNUM is assigned as rows are returned.
			string sql = "SELECT * FROM (SELECT B.* FROM (SELECT A.*, ROWNUM RownumField__ FROM ({0}) A) B) WHERE {1}";
			string offset;
			
            // If the statement is not a query, or neither limit nor offset is positive, the
            // statement is built as it is and not wrapped.
            if (	(selectStatement as SqlQueryStatement) == null || 
					((selectStatement as SqlQueryStatement).GetLimit() <= 0 &&
					(selectStatement as SqlQueryStatement).GetOffset() <= 0) )
            {
                return builder.Build(parser.GetStatement());
            }

			if ((selectStatement as SqlQueryStatement).GetLimit() > 0 && (selectStatement as SqlQueryStatement).GetOffset() > 0)
			{
				// With both set, the rows kept are those after the offset up to offset plus limit.
				// For example, limit 10 and offset 20 gives RownumField__ <= 30 AND RownumField__
				// > 20, which is rows 21 to 30.
				offset = String.Format("RownumField__ <= {0} AND RownumField__ > {1}", (selectStatement as SqlQueryStatement).GetLimit() + (selectStatement as SqlQueryStatement).GetOffset(), (selectStatement as SqlQueryStatement).GetOffset());
			}
			else if ((selectStatement as SqlQueryStatement).GetLimit() > 0) 
			{
				offset = String.Format("RownumField__ <= {0}" , (selectStatement as SqlQueryStatement).GetLimit());
			}
			else // Offset > 0
			{
				offset = String.Format("RownumField__ > {0}", (selectStatement as SqlQueryStatement).GetOffset());
			}

            // The parser's statement is built again here and placed into the template together
            // with the condition.
            return Utilities.FormatString(sql as string, builder.Build(parser.GetStatement()), offset as string);
        }

        public override string GetDefaultDriver()
        {
            return driver;
        }

        /// <summary>
        /// Walks the columns once, filling four buffers. Every column goes into the INSERT column
        /// list and the B. value list. A column whose index appears in colIndexArray joins the ON
        /// condition, and any other column joins the UPDATE SET list.
        /// </summary>
        public override String GetMergeStatement(String sourceDest, String sourceAlias, JavaArrayList<String> columns, int[] colIndexArray)
        {
            ByteBuffer keyPartBuf = new ByteBuffer();
            ByteBuffer pColsBuf = new ByteBuffer();
            ByteBuffer insertPartBuf = new ByteBuffer();
            ByteBuffer pColsValBuf = new ByteBuffer();

            for (int counter = 0; counter < columns.Size(); counter++)
            {
                String strMergeCol = (String)columns.Get(counter);

                // INSERT
                if (insertPartBuf.Length > 0)
                {
                    insertPartBuf.Append(", ");
                }
                insertPartBuf.Append(QuoteColumnName((String)strMergeCol));

                bool found = false;

                // OPTIONAL in UPDATE, but we can't include the keys in update in some databases
                for (int i = 0; !found && i < colIndexArray.Length; i++)
                {
                    if (colIndexArray[i] == counter) // Key
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    if (keyPartBuf.Length > 0)
                    {
                        keyPartBuf.Append(" AND ");
                    }
                    keyPartBuf.Append("A." + QuoteColumnName((String)strMergeCol) + " = B." + QuoteColumnName(strMergeCol as String));
                }
                else
                {
                    if (pColsBuf.Length > 0)
                    {
                        pColsBuf.Append(", ");
                    }
                    pColsBuf.Append(" A." + QuoteColumnName((String)strMergeCol) + " = B." + QuoteColumnName(strMergeCol as String));
                }

                if (pColsValBuf.Length > 0)
                {
                    pColsValBuf.Append(", ");
                }

                pColsValBuf.Append("B." + QuoteColumnName((String)strMergeCol));

            }

            // The WHEN MATCHED clause is left out when every column is a key, so an empty UPDATE
            // SET is never written. For example, columns ID and NAME with key index 0 give ON
            // (A.ID = B.ID), UPDATE SET A.NAME = B.NAME and INSERT (ID, NAME) VALUES (B.ID,
            // B.NAME), each name passed through QuoteColumnName.
            return ("MERGE INTO " + sourceDest + " A "
                         + "USING " + sourceAlias + " B ON (" + keyPartBuf.ToString() + ") "
                         + (pColsBuf.Length > 0 ? "WHEN MATCHED THEN UPDATE SET " + pColsBuf.ToString() + " " : "")
                        + "WHEN NOT MATCHED THEN INSERT (" + insertPartBuf.ToString() + ") VALUES (" + pColsValBuf.ToString() + ")");
        }

        public override string GetDbMinVersionOfMergeSupport()
        {
            return "8";
        }

        public override string QuoteIdentifier(String ident)
        {
            // Non-empty identifiers are upper-cased before going into the quote pattern, in line
            // with StoresUpperCaseIdentifiers returning true. Null or empty values reach the
            // pattern unchanged.
            if (!Utilities.IsNullOrEmpty(ident))
            {
                ident = Utilities.ToUpper(ident);
            }
            return String.Format(GetIdentifierQuotePattern(), ident);
        }

        public override string CreateDbIntegerAutoIncrementColumn()
        {
            // Identity column numbered from 1 in steps of 1.
            return "NUMBER GENERATED AS IDENTITY(START WITH 1 INCREMENT BY 1)" + "";
        }
    }
}

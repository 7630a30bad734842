/*
 * Supplies the PostgreSQL flavour of a DbFactory: column type names, identifier quoting, rename
 * and merge statements, and query text with LIMIT and OFFSET appended after the built SQL.
 * Subclasses change only the driver name their constructor sets and the default they report, plus
 * a CloneInternal that builds their own type. The dialect object is static and shared by every
 * instance of this family.
 */
using System;
using MelmeTro.core;
using System.Data;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace DataAccess
{
	class PostgresDbFactory : DbFactory {
		/// <summary>
		/// Static, so this factory, its subclasses and every clone return the same dialect object
		/// from GetDialect.
		/// </summary>
		private static readonly Dialect sharedDialect = new PostgreSQLDialect();
		public PostgresDbFactory() : base() {
			SetDriver("com.melmetro.businessforce.BusinessForceDriver");
		}

		public override string GetDefaultDriver() {
			return "com.melmetro.businessforce.BusinessForceDriver" as string;
		}

		public override Dialect GetDialect() {
			return sharedDialect as Dialect;
		}

		public override string GetParaNamePattern() {
			return "[INT32]*" as string;
		}

		public override string CreateDbDateColumn() {
			return "DATE" as string;
		}

		public override string CreateDbDateTimeColumn() {
			return "TIMESTAMP" as string;
		}

		public override string CreateDbTimeColumn() {
			return "TIME" as string;
		}

		public override string CreateDbDoubleColumn() {
			return "NUMERIC" as string;
		}

		protected internal override int GetMaxPrecision() {
			return 31;
		}

		public override string CreateDbBigIntColumn() {
			return "BIGINT" as string;
		}

		public override string CreateDbIntColumn() {
			return "INTEGER" as string;
		}

		public override string CreateDbSmallIntColumn() {
			return "SMALLINT" as string;
		}

		public override string CreateDbBooleanColumn() {
			return "BOOLEAN" as string;
		}

		public override string CreateDbTextColumn() {
			return "TEXT" as string;
		}

		/// <summary>
		/// maxColumn is not used; the type is always fixed-length CHAR of the given size, so size
		/// 20 gives CHAR(20).
		/// </summary>
		public override string CreateDbTextColumn(bool maxColumn, int size) {
			String dataType = "CHAR(" + size + ")";
			return dataType;
		}

		public override string CreateDbIntegerAutoIncrementColumn() {
			return "SERIAL" as string;
		}

		public override String GetIdentifierQuotePattern() {
			return "\"[IDENTIFIER]\"";
		}

		public override string CreateRenameStatement(string  tableName, string  newName) {
			return "ALTER TABLE " + tableName + " RENAME TO " + newName;
		}

		/// <summary>
		/// Builds a fresh instance through the constructor; CloneInternal itself copies no state
		/// from this instance.
		/// </summary>
		protected internal override DbFactory CloneInternal() {
			DbFactory d = new PostgresDbFactory();
			return d;
		}

		/// <summary>
		/// Null input gives null for any type. A non-bool value for a Boolean column becomes true
		/// only when it equals a boxed int 1, so 1 gives true while "1" or 1L give false, since
		/// Equals also compares the type.
		/// </summary>
		public override object NormalizeValue(Object s, DbType type){
			Object returnValue = null;
			if (s != null) {
				if (type == DbType.Boolean && !(s is bool)) {
					returnValue = s.Equals(1);
				} else {
					returnValue = base.NormalizeValue(s, type);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Builds the statement with the shared dialect and the rebuild options. Only when the
		/// select has a positive limit or offset are those clauses appended, so limit 10 and offset
		/// 0 give the built text plus " LIMIT 10 ". A non-null select is cast to SqlQueryStatement.
		/// </summary>
		public override String NormalizeQuery(SqlParser s) {
			SqlStatement statement = s.GetSelect();
			RebuildOptions opts = GetRebuildOptions();
			SqlBuilder builder = SqlBuilder.CreateBuilder(GetDialect());
			builder.SetBuildOptions(opts);

			if (statement == null || (((SqlQueryStatement)statement).GetLimit() <= 0 && ((SqlQueryStatement)statement).GetOffset() <= 0)) {
				return builder.Build(s.GetStatement());
			}

			ByteBuffer append = new ByteBuffer();
			append.Append(builder.Build(s.GetStatement()));
			if (((SqlQueryStatement)statement).GetLimit() > 0) {
				append.Append(" LIMIT " + ((SqlQueryStatement)statement).GetLimit() + " ");
			}
			if (((SqlQueryStatement)statement).GetOffset() > 0) {
				append.Append(" OFFSET " + ((SqlQueryStatement)statement).GetOffset() + " ");
			}
			return append.ToString();
		}
		public override bool IsLimitSupport() {
			return false;
		}
		public override bool IsTopSupport() {
			return false;
		}
		public override bool IsOffsetSupport() {
			return false;
		}

		/// <summary>
		/// Key indexes pick names from cols, and those pairs are joined with AND into the ON
		/// condition. Every column, keys included, is set from eX. With cols [id, name] and keys
		/// [0], the result is ON oq.id=eX.id with UPDATE SET id=eX.id, name=eX.name, with each name
		/// quoted. There is only a WHEN MATCHED branch.
		/// </summary>
		public override String GetMergeStatement(String table, String query, JavaArrayList<String> cols, int[] keys) {
			ByteBuffer sb = new ByteBuffer();
			ByteBuffer vals = new ByteBuffer();

			for (int i = 0; i < keys.Length; i++) {
				if (sb.Length > 0) {
					sb.Append(" AND ");
				}
				sb.Append("oq." + QuoteColumnName(cols.Get(keys[i])) + "=eX." + QuoteColumnName(cols.Get(keys[i])));
			}

			for (int i = 0; i < cols.Size(); i++) {
				String c = cols.Get(i);

				if (vals.Length > 0) vals.Append(", ");

				vals.Append(QuoteColumnName(c) + "=eX." + QuoteColumnName(c));
			}
			return "MERGE INTO " + table + " AS oq USING (" + query + ") AS eX ON " + sb +
					" WHEN MATCHED THEN UPDATE SET " + vals.ToString();
		}

		public override String GetDbMinVersionOfMergeSupport() {
			return "9.1";
		}

		/// <summary>
		/// Embedded double quotes are doubled before wrapping, so a"b becomes "a""b".
		/// </summary>
		public override String QuoteIdentifier(String s) {
			if(!Utilities.IsNullOrEmpty(s) && s.IndexOf('"') != -1) {
				s = Utilities.ReplaceString(s, "\"", "\"\"");
			}
			// The [IDENTIFIER] marker of the pattern is turned into a {0} placeholder, so the
			// identifier appears in the result.
			Object ret = String.Format(GetIdentifierQuotePattern().Replace("[IDENTIFIER]", "{0}"), s);
			return ret as String;
		}
	}

	/// <summary>
	/// Identical to the parent except that "postgres" is both the driver it sets and the default it
	/// reports.
	/// </summary>
	sealed class PostgresLegacyFactory : PostgresDbFactory
	{
		public PostgresLegacyFactory() :
		base() {
			SetDriver("postgres");
		}
		public override string GetDefaultDriver() {
			return "postgres" as string;
		}

		protected internal override DbFactory CloneInternal() {
			DbFactory d = new PostgresLegacyFactory();
			return d;
		}
	}

	/// <summary>
	/// Only the reported default driver differs from the parent. The constructor leaves the driver
	/// that the parent constructor set.
	/// </summary>
	class ExtendedDbFactory2 : PostgresDbFactory
	{
        public ExtendedDbFactory2() : base() {
        }
		public override string GetDefaultDriver() {
			return "phoenix" as string;
		}
		protected internal override DbFactory CloneInternal() {
			DbFactory d = new ExtendedDbFactory2();
			return d;
		}
	}

	/// <summary>
	/// The parent constructors run first, so this SetDriver call decides the driver that ends up
	/// set.
	/// </summary>
	sealed class SecondaryDbFactory: ExtendedDbFactory2 {
		public SecondaryDbFactory():base() {
			SetDriver("azurefabric");
		}
		public override string GetDefaultDriver() {
			return "azurefabric" as string;
		}

		protected internal override DbFactory CloneInternal() {
			DbFactory d = new SecondaryDbFactory();
			return d;
		}
	}
}

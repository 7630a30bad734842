/*
 * Describes a database reached through the Npgsql provider: lowercase type names, double-quote
 * identifiers, @-style parameters, ALTER TABLE ... RENAME TO, and an INSERT ... ON CONFLICT
 * statement for merging. All instances share one static PostgreSqlDialect2 as their dialect.
 * BuildSelect hands that dialect to SqlBuilder with the rebuild options and appends LIMIT and
 * OFFSET itself. PostgreSqlDialect and RedshiftProviderDialect derive from this class.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class NpgsqlDialect : ProviderBase
	{
		public NpgsqlDialect() : base()
		{
			// Starts with an empty provider name. PostgreSqlDialect and RedshiftDialect set their
			// own names after this constructor runs.
			SetProviderName("");
		}

		/// <summary>
		/// The name of the PostgreSQL adapter.
		/// </summary>
		public const string NpgsqlProviderName = "Npgsql";

		public override string GetDefaultProviderName()
		{
			return NpgsqlProviderName;
		}
		private static EvdeFen.Sql.Dialect POSTGRESQL_GENERIC_DIALECT = new PostgreSqlDialect2();
		public override EvdeFen.Sql.Dialect GetDialect()
		{
			return POSTGRESQL_GENERIC_DIALECT;
		}
		public override string GetParameterFormat()
		{
			return "@{0}";
		}

		public override string GetDateTypeName()
		{
			return "date";
		}
		public override string DateTimeTypeName()
		{
			return "timestamp";
		}
		public override string TimeTypeName()
		{
			return "time";
		}

		public override string DoubleTypeName()
		{
			return "float";
		}
		protected internal override int GetMaxPrecision()
		{
			return 31;
		}
		public override string Int64TypeName()
		{
			return "bigint"; // 64bit
		}

		public override string Int32TypeName()
		{
			return "integer"; // 32bit
		}

		public override string TinyIntTypeName()
		{
			return "smallint";
		}

		public override string BooleanTypeName()
		{
			return "boolean";
		}

		public override string MaxStringTypeName()
		{
			return "text";
		}

		public override string GetStringTypeName(bool needMaxLen, int length)
		{
			return "varchar(" + length + ")";
		}

		public override string GetAutoIncrementClause()
		{
			return " SERIAL Primary Key";
		}

		public override string QuoteFormat()
		{
			return "\"{0}\"";
		}

		public override string BuildRenameSql(string tableExpr, string tableName)
		{
			TextBuilder sb = new TextBuilder();
			GetRebuildOptions();
			sb.Append("ALTER TABLE ");
			sb.Append(tableExpr);
			sb.Append(" RENAME TO ");
			sb.Append(tableName);
			return sb.ToString();
		}
		protected internal override ProviderBase CreateInstance()
		{
			return new NpgsqlDialect();
		}
		/// <summary>
		/// Null stays null. For a Boolean target, a non-bool value becomes true only when it equals
		/// the int 1, so 1 gives true while 0 or "1" gives false. All other cases go to the base
		/// conversion.
		/// </summary>
		public override object ConvertValue(object obj, DbType type)
		{
			if (obj == null)
				return null;

			if (type == DbType.Boolean && !(obj is bool))
				return obj.Equals(1);
			return base.ConvertValue(obj, type);
		}
		public override string BuildSelect(SqlParser p)
		{
			EvdeFen.Sql.SqlQueryStatement s = p.GetSelect();
			RebuildOptions o = GetRebuildOptions();
			SqlBuilder b = SqlBuilder.CreateBuilder(GetDialect());
			b.SetBuildOptions(o);
			if (s != null)
			{
				// LIMIT and OFFSET are appended after the built statement, and each only when its
				// value is positive. For example, limit 10 with offset 0 adds " LIMIT 10 " alone.
				if (s.GetLimit() > 0 || s.GetOffset() > 0)
				{
					TextBuilder sb = new TextBuilder();
					sb.Append(b.Build(p.GetStatement()));
					if (s.GetLimit() > 0)
						sb.Append(" LIMIT ").Append(s.GetLimit()).Append(" ");
					if (s.GetOffset() > 0)
						sb.Append(" OFFSET ").Append(s.GetOffset()).Append(" ");

					return sb.ToString();
				}
			}
			return b.Build(p.GetStatement());
		}
		public override bool SupportsAutoIncrement()
		{
			return false;
		}

		public override bool SupportsNationalStrings()
		{
			return false;
		}

		public override bool SupportsDuplicateKeyUpdate()
		{
			return false;
		}

		/// <summary>
		/// Inserts every row of oldTableExpr through SELECT *, so its columns must line up with
		/// those of newTableExpr by position. Conflicts are matched on the columns at keyRefs, and
		/// every column, keys included, is overwritten from excluded. For columns id and name with
		/// keyRefs {0}, the result is ON CONFLICT (id) DO UPDATE SET
		/// id=excluded.id,name=excluded.name, with names quoted by QuoteName.
		/// </summary>
		public override string BuildMergeStatement(string newTableExpr,
				string oldTableExpr,
				ItemList<string> columnNames,
				int[] keyRefs)
		{
			TextBuilder sb = new TextBuilder();
			TextBuilder match = new TextBuilder();
			for (int i = 0; i < keyRefs.Length; i++)
			{
				if (sb.Length > 0)
					sb.Append(",");
				sb.Append(QuoteName(columnNames.Get(keyRefs[i])));
			}

			for (int i = 0; i < columnNames.Size(); i++)
			{
				string o = columnNames.Get(i);
				if (match.Length > 0)
					match.Append(",");
				match.Append(QuoteName(o))
						.Append("=")
						.Append("excluded.")
						.Append(QuoteName(o));
			}


			return "INSERT INTO " + newTableExpr + " SELECT * FROM " + oldTableExpr + " ON CONFLICT (" + sb + ") DO UPDATE SET " + match.ToString();
		}
		public override string GetVersion()
		{
			return "9.5.0";
		}
		/// <summary>
		/// Embedded double quotes are doubled before wrapping, so a"b becomes "a""b".
		/// </summary>
		public override string FormatQuoted(string name)
		{
			if (!StringUtil.IsNullOrEmpty(name) && name.IndexOf('"') != -1)
			{
				name = StringUtil.Replace(name, "\"", "\"\"");
			}
			return string.Format(QuoteFormat(), name);
		}
	}
}

/*
 * Describes a database reached through the provider named by Db2ProviderName: its type names,
 * double-quote identifier quoting, a fixed version string and a MERGE statement for copying rows
 * between tables. Every instance shares one static Db2Dialect object as its SQL dialect.
 * BuildSelect passes that dialect to SqlBuilder along with this instance's rebuild options.
 * ConvertValue returns values unchanged, and renaming a table always throws.
 */
using EvdeFen.Sql;
using System.Data;

namespace App.Messaging
{
	internal sealed class Db2Dialect2 : ProviderBase
	{
		public const string Db2ProviderName = "IBM.Data.DB2";

		public override EvdeFen.Sql.Dialect GetDialect()
		{
			return GENERIC_DIALECT;
		}
		/// <summary>
		/// This field is static, so all Db2Dialect2 instances, including those made by
		/// CreateInstance, share the same dialect object.
		/// </summary>
		private static EvdeFen.Sql.Dialect GENERIC_DIALECT = new Db2Dialect();

		public override string Int64TypeName()
		{
			return "DOUBLE"; // 64bit
		}

		public override string DateTimeTypeName()
		{
			return "DATETIME";
		}
		public override string GetDecimalTypeName(int precision, int scale)
		{
			return "DECIMAL";
		}
		protected internal override int GetMaxPrecision()
		{
			return 31;
		}
		public override string DoubleTypeName()
		{
			return "DOUBLE";
		}

		public override string Int32TypeName()
		{
			return "INT"; // 32bit
		}

		public override string TinyIntTypeName()
		{
			return "SMALLINT";
		}

		public override string BooleanTypeName()
		{
			return "BIT";
		}

		public override string MaxStringTypeName()
		{
			return "CLOB";
		}

		public override string GetStringTypeName(bool needMaxLen, int length)
		{
			return "VARCHAR(" + length + ")";
		}


		public override string TimeTypeName()
		{
			return "DATETIME";
		}

		public override string GetDefaultProviderName()
		{
			return Db2ProviderName;
		}

		public override string QuoteFormat()
		{
			return "\"{0}\"";
		}

		protected internal override ProviderBase CreateInstance()
		{
			return new Db2Dialect2();
		}

		public override object ConvertValue(object obj, DbType type)
		{
			return obj;
		}
		public override bool SupportsAutoIncrement()
		{
			return true;
		}

		public override bool SupportsNationalStrings()
		{
			return false;
		}

		public override bool SupportsDuplicateKeyUpdate()
		{
			return false;
		}

		public override string BuildRenameSql(string tableExpr, string tableName)
		{
			throw ErrorMessages3.CreateException(404);
		}

		public override string BuildSelect(SqlParser p)
		{
			SqlBuilder sBuilder = SqlBuilder.CreateBuilder(GetDialect());
			sBuilder.SetBuildOptions(GetRebuildOptions());

			return sBuilder.Build(p.GetStatement());
		}
		public override string GetVersion()
		{
			return "9.7.0";
		}

		/// <summary>
		/// keyRefs holds indexes into columnNames. Every column goes into the INSERT list and the
		/// VALUES list; key columns join the ON condition, and the other columns join the UPDATE
		/// SET list. For columns id and name with keyRefs {0}, the result is ON (A.id=B.id) WHEN
		/// MATCHED THEN UPDATE SET A.name=B.name WHEN NOT MATCHED THEN INSERT (id,name) VALUES
		/// (B.id,B.name), with each name passed through QuoteName.
		/// </summary>
		public override string BuildMergeStatement(string newTableExpr,
				string oldTableExpr,
				ItemList<string> columnNames,
				int[] keyRefs)
		{
			TextBuilder cond = new TextBuilder();
			TextBuilder match = new TextBuilder();
			TextBuilder sb = new TextBuilder();
			TextBuilder not = new TextBuilder();

			for (int i = 0; i < columnNames.Size(); i++)
			{
				string o = columnNames.Get(i);
				if (sb.Length > 0)
					sb.Append(",");
				sb.Append(QuoteName(o));
				bool found = false;
				for (int j = 0; j < keyRefs.Length; j++)
				{
					if (keyRefs[j] == i)
					{
						found = true;
						if (cond.Length > 0)
							cond.Append(" AND ");
						cond.Append("A.").Append(QuoteName(o))
								.Append("=B.").Append(QuoteName(o));
					}
				}
				if (!found)
				{
					if (match.Length > 0)
						match.Append(",");
					match.Append("A.").Append(QuoteName(o))
							.Append("=B.").Append(QuoteName(o));
				}

				if (not.Length > 0)
					not.Append(",");
				not.Append("B.").Append(QuoteName(o));

			}

			// When every column is a key, the WHEN MATCHED clause is left out because there is
			// nothing to update.
			return "MERGE INTO " + newTableExpr + " AS A USING " + oldTableExpr + " AS B ON (" +
					cond + ")" +
					(match.Length > 0 ? " WHEN MATCHED THEN UPDATE SET " + match.ToString() : "") +
					" WHEN NOT MATCHED THEN INSERT (" + sb.ToString() + ") VALUES (" + not + ");";
		}
	}
}

/*
 * Supplies the column type names, bracket quoting, value conversion and SELECT building used when
 * a database is reached through System.Data.OleDb. Date values before the year 1753 become null or
 * cause an error, depending on the base class's null-on-overflow setting. SELECT text comes from
 * SqlServerProvider.BuildSql, which is given this instance's rebuild options and dialect. Renaming
 * a table is not supported and always throws.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class AccessDialect : ProviderBase
	{
		public const string AccessProviderName = "Microsoft.ACE.OLEDB.12.0";

		public override string Int64TypeName()
		{
			return "DOUBLE"; // 64bit
		}

		public override string GetDateTypeName()
		{
			return "DATE";
		}

		public override string DateTimeTypeName()
		{
			return "DATETIME";
		}
		/// <summary>
		/// Precision and scale are ignored, so every decimal column maps to CURRENCY.
		/// </summary>
		public override string GetDecimalTypeName(int precision, int scale)
		{
			return "CURRENCY";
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
			return "LONG"; // 32bit
		}

		public override string TinyIntTypeName()
		{
			return "LONG";
		}

		public override string BooleanTypeName()
		{
			return "BIT";
		}

		public override string MaxStringTypeName()
		{
			return "LONGTEXT";
		}

		/// <summary>
		/// Lengths above 255 switch to LONGTEXT, so a length of 300 gives LONGTEXT and a length of
		/// 100 gives VARCHAR(100). needMaxLen is not consulted.
		/// </summary>
		public override string GetStringTypeName(bool needMaxLen, int length)
		{
			if (length > 255)
				return "LONGTEXT";
			return "VARCHAR(" + length + ")";
		}


		public override string TimeTypeName()
		{
			return "DATETIME";
		}

		public override string GetDefaultProviderName()
		{
			return "System.Data.OleDb";
		}

		public override string QuoteFormat()
		{
			return "[{0}]";
		}
		/// <summary>
		/// Returns a fresh AccessDialect. JetDialect overrides this so that its copies keep the
		/// derived type.
		/// </summary>
		protected internal override ProviderBase CreateInstance()
		{
			return new AccessDialect();
		}
		public override object ConvertValue(object obj, DbType type)
		{
			if (obj is DateTime)
			{
				if (((DateTime)obj).Year < 1753)
				{ // 1753年より過去
					if (GetNullOnOverflow())
						return null;
					throw ErrorFactory2.Create("SQLException",
							"Value [{0}] does not fall within the expected range,",
							new object[] { obj.ToString() });
				}
			}
			return obj;
		}
		public override bool SupportsAutoIncrement()
		{
			return false;
		}

		public override bool SupportsNationalStrings()
		{
			return true;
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
			return SqlServerProvider.BuildSql(p, GetRebuildOptions(), GetDialect());
		}
	}
}

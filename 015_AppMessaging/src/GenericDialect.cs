/*
 * Provides a standard-SQL provider description for whatever provider name is given at
 * construction. It uses ANSI-style type names, double-quote quoting, and a StandardSqlDialect
 * built lazily from the rebuild options. The name is stored through SetProviderName; it serves as
 * the default provider name and is passed on to the copy that CreateInstance makes.
 */
using EvdeFen.Sql;
using System;
namespace App.Messaging
{
	internal sealed class GenericDialect : ProviderBase
	{
		private EvdeFen.Sql.Dialect myDialect;
		public GenericDialect(String name)
		{
			SetProviderName(name);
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
			return true;
		}
		public override String QuoteFormat()
		{
			return "\"{0}\"";
		}
		/// <summary>
		/// Takes the opening and closing characters from the first and last characters of
		/// QuoteFormat, both a double quote here. IdentifierFormatter.Escape handles those
		/// characters inside the name, and the result is then wrapped in the format.
		/// </summary>
		public override String FormatQuoted(String name)
		{
			String ip = QuoteFormat();
			String open = "" + ip[0];
			String close = "" + ip[ip.Length - 1];
			String s = IdentifierFormatter.Escape(name, open, close);
			return String.Format(ip, s);
		}
		/// <summary>
		/// The dialect is built on the first call and cached per instance, so the rebuild options
		/// are read only at that moment.
		/// </summary>
		public override EvdeFen.Sql.Dialect GetDialect()
		{
			if (myDialect == null)
			{
				StandardSqlDialect d = new StandardSqlDialect();
				d.SetRebuildOptions(GetRebuildOptions());
				myDialect = d;
			}
			return myDialect;
		}
		public override String GetDefaultProviderName()
		{
			return GetProviderName();
		}
		public override String DateTimeTypeName()
		{
			return "TIMESTAMP";
		}
		public override string TimeTypeName()
		{
			return "TIME";
		}

		public override string DoubleTypeName()
		{
			return "DOUBLE PRECISION";
		}

		public override string Int64TypeName()
		{
			return "BIGINT"; // 64bit
		}

		public override string Int32TypeName()
		{
			return "INTEGER"; // 32bit
		}

		public override string TinyIntTypeName()
		{
			return "SMALLINT";
		}

		public override string BooleanTypeName()
		{
			return "BOOLEAN";
		}

		public override string MaxStringTypeName()
		{
			return "CLOB(4294967295)";
		}

		public override string GetStringTypeName(bool needMaxLen, int length)
		{
			return "VARCHAR(" + length + ")";
		}
		public override String BuildRenameSql(String te, String tn)
		{
			return null;
		}
		protected internal override int GetMaxPrecision()
		{
			return 255;
		}
		protected internal override ProviderBase CreateInstance()
		{
			return new GenericDialect(GetProviderName());
		}
	}
}

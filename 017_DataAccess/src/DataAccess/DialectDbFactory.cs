/*
 * Describes one SQL dialect to the rest of the data access code. It reports that LIMIT and OFFSET
 * are supported and TOP is not, supplies column type strings, quotes identifiers, and builds a
 * SQLStandardDialect set up with the factory's rebuild options. The driver passed to the
 * constructor is stored through SetDriver and is reused as the default driver and when cloning.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed class DialectDbFactory : DbFactory
	{
		#region Fields

		/// <summary>
		/// Each instance has its own holder, so the dialect is cached per factory, and a clone
		/// starts with an empty holder.
		/// </summary>
		private DialectHolder _dialectContainer = new DialectHolder();

		#endregion

		#region Constructors and Destructors

		static DialectDbFactory()
		{
			// A static constructor runs once per application domain, before the first instance is
			// created or any static member is used.
			QueryNormalizer2.RegisterResourceResolver();
		}

		// Methods
		public DialectDbFactory(string driver)
		{
			// The driver is stored here so GetDefaultDriver and CloneInternal can read it back
			// through GetDriver.
			SetDriver(driver);
		}

		#endregion

		#region Public methods

		public override bool IsLimitSupport()
		{
			return true;
		}

		public override bool IsTopSupport()
		{
			return false;
		}

		public override bool IsOffsetSupport()
		{
			return true;
		}

		public override string GetIdentifierQuotePattern()
		{
			return (string)DaemonDataSourceFactory.ResolveName('S', 2, 1485131310, typeof(Options));
		}

		public override string QuoteIdentifier(string identifier)
		{
			string quotePattern = GetIdentifierQuotePattern();
			// The first and last characters of the pattern are passed as the opening and closing
			// quotes. The pattern is then used as a format string, with the encoded identifier as
			// argument {0}.
			var prefix = quotePattern[0].ToString();
			var suffix = quotePattern[quotePattern.Length - 1].ToString();
			var identifiers = BuilderCore.EncodeIdentifier(identifier, prefix, suffix);
			string quotedIdentifier = string.Format(quotePattern, (string)identifiers);
			return quotedIdentifier;
		}

		public override Dialect GetDialect()
		{
			// The dialect is created on the first call and returned on every later call, so
			// rebuild options are read only once. Nothing here synchronizes concurrent first
			// calls.
			if (this._dialectContainer.Dialect == null)
			{
				var dialect = new SQLStandardDialect();
				dialect.SetRebuildOptions(GetRebuildOptions());
				this._dialectContainer.Dialect = dialect;
			}
			return this._dialectContainer.Dialect;
		}

		public override string GetDefaultDriver()
		{
			return GetDriver();
		}

		public override string CreateDbDateTimeColumn()
		{
			return (string)MIMEPart.Ⴃ(null, 4, 'T', 278967293);
		}

		public override string CreateDbTimeColumn()
		{
			return ResponseParser.DecodeStringAlternate(7, 333518770, '®') as string;
		}

		public override string CreateDbDoubleColumn()
		{
			return (string)ReturnValueCommand.DecodeTableEntry(1079469934, 21, 5, 6L);
		}

		public override string CreateDbBigIntColumn()
		{
			return ConnectionOption.DecodeString(11, 1116022848, 8) as string;
		}

		public override string CreateDbIntColumn()
		{
			return (string)toitalic.Ⴃ(991554921, '\u008F', 2);
		}

		public override string CreateDbSmallIntColumn()
		{
			return (string)ReturnValueCommand.DecodeTableEntry(1079453582, 30, 3, 11L);
		}

		public override string CreateDbBooleanColumn()
		{
			return toitalic.Ⴃ(991534321, '¿', 7) as string;
		}

		public override string CreateDbTextColumn()
		{
			return ConnectionOption.DecodeString(11, 1116041215, 3) as string;
		}

		public override string CreateDbTextColumn(bool isFixed, int length)
		{
			return SqlExpression2.JoinStrings<object, object, object>(MIMEPart.Ⴃ(null, 5, 'á', 278983749), length, ConnectionOption.DecodeString(9, 1116023036, 6), 887, 864) as string;
		}

		public override string CreateRenameStatement(string oldName, string newName)
		{
			return null;
		}

		protected internal override int GetMaxPrecision()
		{
			// 0xff is 255.
			return 0xff;
		}

		protected internal override DbFactory CloneInternal()
		{
			// Only the driver is copied, so the clone builds its own dialect when it is first
			// asked for one.
			return new DialectDbFactory(this.GetDriver());
		}

		#endregion
	}
}

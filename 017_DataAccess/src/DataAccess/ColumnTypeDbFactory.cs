using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Column types, paging support and date handling shared with ExtendedDbFactory, which
	/// overrides only the driver and cloning.
	/// </summary>
	class ColumnTypeDbFactory : DbFactory
	{
		public override string CreateDbBigIntColumn()			{ return nsoftware.IPWorks.ECertMgr.Ⴍ(4, 5, 675254187) as string; }
		public override string CreateDbDateColumn()				{ return (TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.arrayaverage), 3, 1094168007)) as string; }
		public override string CreateDbDateTimeColumn()			{ return nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675253967) as string; }
		public override string CreateDbDecimalColumn(int precision, int scale) { return (TDS.Core.TDS_Token.DecodeCachedString(typeof(HandlerRegistry.MailHandler), 0, 1094171995)) as string; }
		/// <summary>
		/// Decimal precision is capped at 31 digits for this dialect.
		/// </summary>
		protected internal override int GetMaxPrecision()		{ int maxPrecision = 31;
return maxPrecision; }
		public override string CreateDbDoubleColumn()			{ return nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675254187) as string; }
		public override string CreateDbIntColumn()				{ return MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\x15', 278969183) as string; }
		public override string CreateDbSmallIntColumn()			{ return MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\x02', 278969180) as string; }
		public override string CreateDbBooleanColumn()			{ return ConnectionOption.DecodeString(8, 1116022862, 0) as string; }
		public override string CreateDbTextColumn()				{ return ResponseParser.DecodeStringAlternate(3, 333520623, 'I') as string; }
		public override string CreateDbTextColumn(bool bounded, int size) { IEnumerable<char> text = ResponseParser.DecodeStringAlternate(5, 333520617, 'Ã');
// A bounded column, or any size up to 255, gets the sized type name; an unbounded size over 255
// falls back to the unsized text type.
if (bounded || size <= 255)
	return (SqlExpression2.JoinStrings<object, object, object>(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Ü', 278983752), size, ConnectionOption.DecodeString(13, 1116023035, 1), 901, 914)) as string;
return text as string; }
		public override string CreateDbTimeColumn()				{ return (nsoftware.IPWorks.ECertMgr.Ⴍ(8, 5, 675253963)) as string; }

		public override string GetDefaultDriver()				{ return (ResponseParser.DecodeStringAlternate(5, 333521181, '\x02')) as string; }

		public override string GetIdentifierQuotePattern()
		{
			return (StringResolver.DecodeString(4L, null, 994151717, 3)) as string;
		}

		/// <summary>
		/// Must be overridden in each subclass, or a clone would lose the subclass's overrides.
		/// </summary>
		protected internal override DbFactory CloneInternal()
		{
			return (new ColumnTypeDbFactory()) as DbFactory;
		}

		/// <summary>
		/// Only DateTime values are checked; all other values and nulls are returned unchanged.
		/// </summary>
		public override object NormalizeValue(object value, DbType dbType)
		{
			if (value is DateTime)
			{
				var d = (DateTime)value;
				// Dates this check places before 1753 either become null or raise an error,
				// depending on the replace-invalid-dates setting.
				if (ValueConverter3.DateDigitSum(ref d, 445, 'ƹ') < 1753)
				{
					if (GetReplaceInvalidDatesWithNull())
						return null;
					throw CoreProviderExceptions.Exception(ResponseParser.DecodeStringAlternate(0, 333520578, '\x02'), ResponseParser.DecodeStringFromTable(0, 851964628, 'H'), new object[] { ValueConverter.GetValueOr<object>(value, 435, 'Ƅ') });
				}
			}

			return value;
		}

		/// <summary>
		/// Paging is expressed with TOP only; neither LIMIT nor OFFSET clauses are generated for
		/// this dialect.
		/// </summary>
		public override bool IsLimitSupport()
		{
			return false;
		}

		public override bool IsTopSupport()
		{
			return true;
		}

		public override bool IsOffsetSupport()
		{
			return false;
		}

		/// <summary>
		/// Renaming is not supported and always throws.
		/// </summary>
		public override string CreateRenameStatement(string oldName, string newName)
		{
			throw ExceptionHelper.CreateException(404);
		}

		public override string NormalizeQuery(EvdeFen.Sql.SqlParser q)
		{
			return SqlDbFactory.BuildRebuildQuery(q, GetRebuildOptions(), GetDialect()) as string;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ConnectionEntry
		{
			internal string PrimaryText;
			internal string SecondaryText;
			internal int Ordinal;
			internal long Ticks;
		}
	}
}

/*
 * Builds a per-instance set of table providers keyed by table name. The static constructor first
 * calls QueryNormalizer2.RegisterResourceResolver, then computes the fourteen names in
 * columnNames. Each constructor walks that list in order; for every name it fetches column
 * metadata from the context, picks a provider class by case-insensitive name match and stores it
 * in Tables. CreateTable later returns the stored provider, or null. Two branches build composite
 * providers from providers registered earlier in the same loop, so the order of columnNames
 * decides what they receive.
 */
using System;

using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class TypedColumnReader : ResultSetBase2
	{
		/// <summary>
		/// Only RegisterTable reads this, so it is used only while the constructor runs.
		/// </summary>
		private readonly MelmeTro.core.MIRORELInfoContext context;

		/// <summary>
		/// Registered in array order, so a composite entry sees only providers for names that come
		/// before it here.
		/// </summary>
		public static readonly string[] columnNames;

		public TypedColumnReader(MelmeTro.core.MIRORELInfoContext mirorelContext, DataSourceRegistry info) : base(info)
		{
			this.context = mirorelContext;
			// Each name runs through RegisterTable in turn; an exception from any step aborts
			// construction.
			foreach (string text in columnNames)
			{
				this.RegisterTable(text);
			}
		}

		/// <summary>
		/// Creates at most one provider for the name, passing this.Host and the name's columns to
		/// its constructor; names matching no branch leave Tables unchanged.
		/// </summary>
		private void RegisterTable(string text)
		{
			ResultSetProvider sqlelement = null;
			// The explicit cast throws InvalidCastException if the context returns any other array
			// type.
			EvdeFen.Sql.ColumnInfo[] columns = (EvdeFen.Sql.ColumnInfo[])this.context.GetColumns(null, MelmeTro.Formatters.toitalic.Ⴃ(991551605, '}', 2), text);
			// Branches are tested top to bottom with a case-insensitive comparison and the first
			// match wins; every comparison string is computed anew on each call.
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(7, 333554595, 'i')))
			{
				sqlelement = new RowItemResultSetProvider(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(0, 333537909, '\u0010')))
			{
				sqlelement = new SchemaResultSet2(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringFromTable(7, 851928871, '\a')))
			{
				sqlelement = new SchemaResultSet(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringFromTable(6, 851928892, '±')))
			{
				sqlelement = new EmptyResultSet4(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringFromTable(6, 851928774, 'K')))
			{
				sqlelement = new DaemonSchemaReader(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringFromTable(2, 851928794, 'h')))
			{
				// CreateTable returns null for a name not registered yet, and the cast then yields
				// null; a stored provider of another type makes the cast throw.
				object obj = (SchemaResultSet)this.CreateTable(ResponseParser.DecodeStringFromTable(5, 851928869, 'Ù'));
				object obj2 = (SchemaResultSet2)this.CreateTable(ResponseParser.DecodeStringAlternate(4, 333537905, 'ß'));
				// The second argument uses "as", so a provider of the wrong type arrives as null
				// rather than throwing.
				sqlelement = new AttributedResultSet(this.Host, columns, (SchemaResultSet)obj, obj2 as SchemaResultSet2);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'µ', 278940140)))
			{
				sqlelement = new EmptyResultSet3(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u008F', 278940149)))
			{
				sqlelement = new EmptyBufferedResultSet(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0012', 278940102)))
			{
				// "as" yields null both when the name is missing and when the stored provider is
				// not a SchemaResultSet.
				sqlelement = new GroupedResultSet(this.Host, columns, this.CreateTable(ResponseParser.DecodeStringFromTable(1, 851928865, '¿')) as SchemaResultSet);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaColumnRewriter5), 8, 1094142045)))
			{
				// Unlike the "as" above, this cast throws if the stored provider is not an
				// AttributedResultSet.
				sqlelement = new GroupedValuesResultSet(this.Host, columns, (AttributedResultSet)this.CreateTable(ResponseParser.DecodeStringFromTable(3, 851928795, '<')));
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ReturnValueCommand.DecodeTableEntry(1079397983, 29, 0, 6L)))
			{
				sqlelement = new EmptyResultSet2(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.Formatters.toitalic.Ⴃ(991495447, '¬', 7)))
			{
				sqlelement = new EmptyRowsResultSet(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0090', 278939650)))
			{
				sqlelement = new EmptyResultSetProvider(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringAlternate(4, 333555113, 'a')))
			{
				sqlelement = new ProviderInfoTable(this.Host, columns);
			}
			// An unmatched name gets no entry, so CreateTable returns null for it.
			if (sqlelement == null)
			{
				return;
			}
			// The store upper-cases every key, as its lookups do, so CreateTable finds the table
			// under any spelling of the name.
			this.Tables.Put(text, sqlelement);
		}

		/// <summary>
		/// Checks ContainsKey before Lookup and returns null for unknown names, and also for stored
		/// values that are not providers.
		/// </summary>
		public override ResultSetProvider CreateTable(string text)
		{
			if (!this.Tables.ContainsKey(text))
			{
				return null;
			}
			object table = this.Tables.Lookup(text);
			return table as ResultSetProvider;
		}

		static TypedColumnReader()
		{
			// Runs before any name is computed, so it precedes every call that builds a string in
			// this type.
			QueryNormalizer2.RegisterResourceResolver();
			columnNames = new string[]
			{
				ResponseParser.DecodeStringAlternate(5, 333554593, 'c'),
				MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'N', 278939658),
				ResponseParser.DecodeStringAlternate(3, 333537910, 'ï'),
				ResponseParser.DecodeStringFromTable(2, 851928866, 'ï'),
				ResponseParser.DecodeStringFromTable(4, 851928894, '\''),
				ResponseParser.DecodeStringFromTable(5, 851928773, 'í'),
				ResponseParser.DecodeStringFromTable(7, 851928799, '_'),
				MelmeTro.core.MIMEPart.Ⴃ(null, 0, ' ', 278940136),
				MelmeTro.core.MIMEPart.Ⴃ(null, 6, '«', 278940148),
				MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'H', 278940103),
				TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ResultSetBase), 3, 1094142038),
				ReturnValueCommand.DecodeTableEntry(1079397981, 21, 2, 8L),
				MelmeTro.Formatters.toitalic.Ⴃ(991495445, 'Ç', 5),
				ResponseParser.DecodeStringAlternate(8, 333555109, 'j')
			};
		}
	}
}

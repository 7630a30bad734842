using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// One row of the provider-types answer MetadataBuilder hands out (the 21 columns of
	/// ColumnCatalog.ColumnSetTen: type name, data type code, column size, literal prefix and
	/// suffix, create parameters, nullable, case sensitive, searchable, unsigned, fixed precision,
	/// auto-unique, local type name, minimum and maximum scale, guid, type library, version,
	/// long, best match, fixed length).
	/// </summary>
	internal sealed class ResultRow
	{
		private readonly object[] values;

		public ResultRow(string typeName, int dataType, int columnSize, string literalPrefix, string literalSuffix, string createParams, int nullable, int caseSensitive, int searchable, int unsignedAttribute, int fixedPrecScale, int autoUniqueValue, string localTypeName, int minimumScale, int maximumScale, string guid, string typeLib, string version, int isLong, int bestMatch, int isFixedLength)
		{
			values = new object[] { typeName, dataType, columnSize, literalPrefix, literalSuffix, createParams, nullable, caseSensitive, searchable, unsignedAttribute, fixedPrecScale, autoUniqueValue, localTypeName, minimumScale, maximumScale, guid, typeLib, version, isLong, bestMatch, isFixedLength };
		}

		/// <summary>
		/// The data type code the first restriction filters on.
		/// </summary>
		public int GetSourceId()
		{
			return (int)values[1];
		}

		/// <summary>
		/// The best-match flag the second restriction filters on.
		/// </summary>
		public int GetFlags()
		{
			return (int)values[19];
		}

		public JavaVector BuildValues()
		{
			JavaVector row = new JavaVector();
			row.AddRange(values);
			return row;
		}
	}
}

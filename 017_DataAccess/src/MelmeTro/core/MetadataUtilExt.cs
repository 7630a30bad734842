namespace MelmeTro.core
{
	/// <summary>
	/// The type defaults MetadataUtil completes a column's size, precision and scale with, and the
	/// named-value read of the metadata formulas: 015's SchemaSupport under 017's names.
	/// </summary>
	internal static class MetadataUtilExt
	{
		/// <summary>
		/// A missing (negative) scale takes the type's default scale.
		/// </summary>
		public static int GetPlatformScale(int dataType, int scale)
		{
			return scale < 0 ? App.Messaging.SchemaSupport.GetDefaultScale(dataType) : scale;
		}

		/// <summary>
		/// A missing (zero or negative) size takes the type's default display size.
		/// </summary>
		public static int GetPlatformColumnSize(int dataType, int columnSize, int scale)
		{
			return columnSize <= 0 ? App.Messaging.SchemaSupport.GetDefaultSize(dataType) : columnSize;
		}

		/// <summary>
		/// The digits a size of the type holds: the size, less the sign for the integer types.
		/// </summary>
		public static int GetPlatformPrecision(int dataType, int columnSize)
		{
			return App.Messaging.SchemaSupport.GetAdjustedLength(dataType, columnSize);
		}

		public static int GetDefaultColumnSize(int dataType)
		{
			return App.Messaging.SchemaSupport.GetDefaultSize(dataType);
		}

		internal static object GetNamedValue(object input, string columnName, int columnType)
		{
			return App.Messaging.SchemaSupport.GetNamedValue(input, columnName, columnType);
		}
	}
}

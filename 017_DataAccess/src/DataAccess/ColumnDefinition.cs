/*
 * Holds the metadata for one column: name, type name, default value, comment, label and numeric
 * type id, precision, scale, length and flags. Everything is set once in the constructor and read
 * through getters. The label is kept inside a FeedSession.StringHolder rather than a plain string
 * field.
 */
namespace DataAccess
{
	internal sealed class ColumnDefinition
	{
		public ColumnDefinition(string columnName, string typeName, string defaultValue, string comment, string label, int typeId, int precision, int scale, int length, int flags)
		{
			this.columnName = columnName;
			this.typeName = typeName;
			this.defaultValue = defaultValue;
			this.comment = comment;
			// The label is stored as the holder's Text, so GetLabel reads it back from the same
			// holder.
			this.label.Text = label;
			this.typeId = typeId;
			this.precision = precision;
			this.scale = scale;
			this.length = length;
			this.flags = flags;
		}

		public string GetColumnName()
		{
			return this.columnName;
		}

		public string GetTypeName()
		{
			return this.typeName;
		}

		public string GetDefaultValue()
		{
			return this.defaultValue;
		}

		public string GetComment()
		{
			return this.comment;
		}

		public string GetLabel()
		{
			// Casting with as yields null rather than throwing if Text does not hold a string.
			return this.label.Text as string;
		}

		public int GetPrecision()
		{
			return this.precision;
		}

		public int GetScale()
		{
			return this.scale;
		}

		public int GetLength()
		{
			return this.length;
		}

		public int GetFlags()
		{
			return this.flags;
		}

		private string columnName;

		private string typeName;

		private string defaultValue;

		private string comment;

		/// <summary>
		/// Stored by the constructor, but this class has no getter for it.
		/// </summary>
		private int typeId;

		private int precision;

		private int scale;

		private int length;

		private int flags;

		private FeedSession.StringHolder label = new FeedSession.StringHolder();

		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct FormulaRef
		{
			internal MelmeTro.core.IFormulaEx Formula;
		}
	}
}

namespace EvdeFen.Functions
{
	/// <summary>
	/// The value converter of an evaluation (EvalContext) and of the filter comparer (ValueComparer2):
	/// 015's argument converter under the GetValueAs* names, and values to a data type through the
	/// connection's client converter.
	/// </summary>
	internal sealed class ValueTypeConverter : DbFunctionConverter
	{
		private readonly MelmeTro.core.CoreTypeConverter converter;

		public ValueTypeConverter(MelmeTro.core.CoreTypeConverter converter)
		{
			this.converter = converter;
		}

		public bool GetValueAsBoolean(object value, bool defaultValue)
		{
			return ToBoolean(value, defaultValue);
		}

		/// <summary>
		/// The value as the data type, with the scale, read from its text in the client's culture; null stays null.
		/// </summary>
		public object GetValueAsType(object value, int dataType, int scale)
		{
			if (value == null)
			{
				return null;
			}
			return converter.ConvertToObject(value as string ?? converter.ConvertToString(value), dataType, scale);
		}
	}
}

using App.Messaging;

namespace EvdeFen.Functions
{
	/// <summary>
	/// The base of 017's SQL functions: 015's SqlFunctionBase under the names these functions call
	/// (CheckParameters, IsNullParameter and a Converter with GetValueAs* reads).
	/// </summary>
	internal abstract class DbFunction : SqlFunctionBase
	{
		protected new static readonly DbFunctionConverter Converter = new DbFunctionConverter();

		protected DbFunction(string name, int returnDataType, int minArgs, int maxArgs)
			: base(name, returnDataType, minArgs, maxArgs)
		{
		}

		protected void CheckParameters(object[] parameters)
		{
			CheckArgumentCount(parameters);
		}

		protected bool IsNullParameter(object parameter)
		{
			return IsNullValue(parameter);
		}

		public virtual bool IsPredictableReturnDataType()
		{
			return false;
		}
	}

	/// <summary>
	/// 015's argument converter read under the GetValueAs* names of 017's functions.
	/// </summary>
	internal class DbFunctionConverter : ArgumentConverter
	{
		public string GetValueAsString(object value)
		{
			return ToStringValue(value, null);
		}

		public string GetValueAsString(object value, string defaultValue)
		{
			return ToStringValue(value, defaultValue);
		}

		public int GetValueAsInt(object value, int defaultValue)
		{
			return ToInt32(value, defaultValue);
		}

		public long GetValueAsLong(object value, long defaultValue)
		{
			return ToInt64(value, defaultValue);
		}

		public byte GetValueAsByte(object value, byte defaultValue)
		{
			return ToByte(value, defaultValue);
		}

		public double GetValueAsDouble(object value, double defaultValue)
		{
			return ToDouble(value, defaultValue);
		}

		public float GetValueAsFloat(object value, float defaultValue)
		{
			return ToSingle(value, defaultValue);
		}

		public decimal GetValueAsDecimal(object value, decimal defaultValue)
		{
			return ToDecimal(value, defaultValue);
		}

		public MelmeTro.core.MIRORELDateTime GetValueAsMIRORELDateTime(object value)
		{
			return GetValueAsMIRORELDateTime(value, null);
		}

		public MelmeTro.core.MIRORELDateTime GetValueAsMIRORELDateTime(object value, MelmeTro.core.MIRORELDateTime defaultValue)
		{
			DateValue date = ToDateValue(value, defaultValue);
			if (date == null || date is MelmeTro.core.MIRORELDateTime)
			{
				return (MelmeTro.core.MIRORELDateTime)date;
			}
			return new MelmeTro.core.MIRORELDateTime(date.GetValue());
		}
	}
}

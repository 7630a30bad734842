/*
 * A DataValue that carries an integer format code, reported by GetFormatCode, which defaults to
 * -99 when none is given.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class RankedValue : DataValue, IValue
	{
		private int formatCode;

		public RankedValue(object value)
			: this(value, -99)
		{
		}

		public RankedValue(object value, int code)
			: base(value)
		{
			formatCode = code;
		}

		public override int GetFormatCode()
		{
			return formatCode;
		}
	}
}

using System;

namespace execmodel
{
	/// <summary>
	/// A value of the in-memory execution: the data and its data type (a type code of
	/// SchemaSupport.GetClrType, -99 for any type). FixConstant replaces the data with its converted
	/// form, as the operations do once they have parsed an operand.
	/// </summary>
	public class Value : BaseValue
	{
		/// <summary>
		/// The state of a page ring that PageBuffer keeps.
		/// </summary>
		internal struct PageState
		{
			internal int Mode;
			internal int MaxPages;
			internal DataAccess.PageCursor WriteCursor;
		}

		private object value;

		private int dataType;

		protected internal long Counter;

		/// <summary>
		/// An empty value of any type, as a window pointer starts.
		/// </summary>
		protected Value() : this(null, -99)
		{
		}

		public Value(object value) : this(value, -99)
		{
		}

		public Value(object value, int dataType)
		{
			this.value = value;
			this.dataType = dataType;
		}

		public override object GetValue()
		{
			return value;
		}

		public override void SetValue(object value)
		{
			this.value = value;
		}

		public override void FixConstant(object value)
		{
			this.value = value;
		}

		public override bool GetIsNull()
		{
			return value == null;
		}

		public override int SystemType()
		{
			return value == null ? InternalType.TUnknown.Rank() : (int)Type.GetTypeCode(value.GetType());
		}

		public override int EvdefenType()
		{
			return dataType;
		}
	}
}

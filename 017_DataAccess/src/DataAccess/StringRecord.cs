namespace DataAccess
{
	internal sealed class StringRecord
	{
		private string firstValue;
		private string secondValue;
		private string thirdValue;
		public StringRecord() : this(ResponseParser.DecodeStringAlternate(4, 333513046, 's'), ResponseParser.DecodeStringAlternate(0, 333513042, 'Í'), ResponseParser.DecodeStringAlternate(2, 333513040, 'y'))
		{
		}
		/// <summary>
		/// The third value falls back to a built-in default; first and second are stored as given,
		/// null included.
		/// </summary>
		public StringRecord(string first, string second) : this(first, second, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0085'))
		{
		}
		public StringRecord(string first, string second, string third)
		{
			this.firstValue = first;
			this.secondValue = second;
			this.thirdValue = third;
		}
		public string GetFirstValue()
		{
			return this.firstValue;
		}
		public string GetSecondValue()
		{
			return this.secondValue;
		}
		public string GetThirdValue()
		{
			return this.thirdValue;
		}
		public void SetFirstValue(string value)
		{
			this.firstValue = value;
		}
		public void SetSecondValue(string value)
		{
			this.secondValue = value;
		}
		public void SetThirdValue(string value)
		{
			this.thirdValue = value;
		}
		public static StringRecord CreateCopy(object source)
		{
			// A null source returns null rather than a default record.
			if (source == null)
			{
				return null;
			}
			StringRecord copy = new StringRecord();
			// A non-null source of another type still yields a record, but one holding the
			// parameterless-constructor defaults.
			StringRecord original = source as StringRecord;
			if (original != null)
			{
				copy.firstValue = original.firstValue;
				copy.secondValue = original.secondValue;
				copy.thirdValue = original.thirdValue;
			}
			return copy;
		}
		public static bool AreEqual(object left, object right)
		{
			// A null side is compared as a default-constructed record; a non-null argument of
			// another type throws InvalidCastException from the cast.
			StringRecord leftRecord = (left == null) ? new StringRecord() : (StringRecord)left;
			StringRecord rightRecord = (right == null) ? new StringRecord() : (StringRecord)right;
			// Fields are compared in order and the first mismatch returns false without checking
			// the rest.
			if (!SmpSessionTable.KeysEqual<string, string>(leftRecord.firstValue, rightRecord.firstValue, '˿', 'ʑ'))
			{
				return false;
			}
			if (!SmpSessionTable.KeysEqual<string, string>(leftRecord.secondValue, rightRecord.secondValue, 'Ğ', 'Ű'))
			{
				return false;
			}
			return SmpSessionTable.KeysEqual<string, string>(leftRecord.thirdValue, rightRecord.thirdValue, 'ć', 'ũ');
		}
		/// <summary>
		/// Runs once before first use of the type.
		/// </summary>
		static StringRecord()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

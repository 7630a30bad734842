using System;

namespace DataAccess
{
	/// <summary>
	/// Key holding a name and a second value; Equals accepts matching text, so lookups by plain
	/// string can find it.
	/// </summary>
	internal sealed class ConnectionKey : AbstractMessage
	{
		private string value;

		public ConnectionKey()
			: this(ResponseParser.DecodeStringAlternate(4, 333513046, 'n'), ResponseParser.DecodeStringAlternate(6, 333513044, 'N'))
		{
		}

		public ConnectionKey(string name, string value)
		{
			Name = name;
			this.value = value;
		}

		public string BuildToken()
		{
			object result = Name;
			return (string)result;
		}

		public string GetSecondaryValue()
		{
			object result = this.value;
			return result as string;
		}

		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				string text = (string)obj;
				// Text with no colon, or a colon only at position 0, is compared against Name
				// alone.
				if (Sha256Variant.IndexOfChar<string>(text, ':', 192, 182) <= 0)
				{
					return text.Equals(Name);
				}
				// Otherwise the text is compared with a combined form built from value and Name.
				return SmpSessionTable.KeysEqual<string, string>(ConditionNormalizer2.ConcatOrReplace<string, string, string>(this.value, ResponseParser.DecodeStringFromTable(5, 851956691, '\r'), text, 'Ƿ', 413), ConditionNormalizer2.ConcatOrReplace<string, string, string>(this.value, ResponseParser.DecodeStringFromTable(0, 851956694, 'v'), Name, '7', 93), '\u0003', 'm');
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Uses the base hash, so a string that Equals this key need not share its hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			object buffer = new MelmeTro.core.j2cs.ByteBuffer();
			((MelmeTro.core.j2cs.ByteBuffer)buffer).Append(ResponseParser.DecodeStringFromTable(6, 851946171, '\u0013'));
			// The value part is appended only when value differs from a fixed decoded string.
			if (!SmpSessionTable.KeysEqual<string, string>(this.value, ResponseParser.DecodeStringFromTable(0, 851946173, 'C'), 'Ɋ', 'Ȥ'))
			{
				(buffer as MelmeTro.core.j2cs.ByteBuffer).Append(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(3, 851956693, '¦'), this.value, 452, 466));
			}
			(buffer as MelmeTro.core.j2cs.ByteBuffer).Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851954672, '|'), Name, StringResolver.DecodeString(6L, null, 994163255, 1), 'Ȱ', 602));
			return buffer.ToString();
		}

		public override object Clone()
		{
			// Shallow copy; the clone shares the same Name and value strings.
			object memberwiseClone = MemberwiseClone();
			object result = memberwiseClone;
			return result;
		}

		static ConnectionKey()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

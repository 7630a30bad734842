/*
 * Environment-change token, type code 0xE3, holding a length, change type and untyped new and old
 * values, plus a static character test chosen by two keys.
 */
#region

using System;

#endregion

namespace TDS.Core
{
	public class TDS_ENVCHANGE : TDS_Token
	{
		public readonly int Length;
		public readonly int Type;
		public readonly object NewValue;
		public readonly object OldValue;

		public TDS_ENVCHANGE(int length, int type, object newValue, object oldValue) : base(0xE3)
		{
			Length = length;
			Type = type;
			NewValue = newValue;
			OldValue = oldValue;
		}

		internal static bool ClassifyCharacter(char c, int key1, int key2)
		{
			// When key1 XOR key2 is 18 (for example 16 and 2), the test is char.IsUpper; otherwise
			// (for example 16 and 3, giving 19) it is char.IsWhiteSpace.
			if ((key1 ^ key2) == 18)
			{
				return char.IsUpper(c);
			}
			return char.IsWhiteSpace(c);
		}
	}
}

/*
 * Orders two strings by the integer each maps to in the hashtable held in valueState, so sorting
 * follows those looked-up numbers rather than the text; GetPrimaryKeyValue yields null for every
 * key.
 */
using System.Collections;
using MelmeTro.core;

namespace DataAccess
{
	// Orders keys by the position looked up for each of them.
	internal sealed class KeyComparer : ItemCollectionBase<string>
	{
		internal static int[] OffsetTable;

		private StringValueCast.CultureState valueState;

		public override int Compare(string a, string b)
		{
			int first;
			int second;
			bool check;
			int result;

			first = (int)BigNumber3.LookupValue<Hashtable, object>(valueState.Values, a, 640, 690);
			second = (int)BigNumber3.LookupValue<Hashtable, object>(valueState.Values, b, 253, 207);
			// Values 5 and 3 give 1, equal values give 0, and 3 against 5 gives -1.
			check = first <= second;
			if (!check)
			{
				result = 1;
			}
			else
			{
				check = first >= second;
				if (check)
				{
					result = 0;
				}
				else
				{
					result = -1;
				}
			}

			return result;
		}

		protected internal override string GetPrimaryKeyValue(string a)
		{
			return null;
		}
	}
}

/*
 * Decides whether two column references are equivalent: their keys must first compare as matching,
 * then a cross check in either direction settles it.
 */
namespace App.Errors
{
	internal sealed class EquivalenceChecker : ItemBase
	{
		public bool AreEquivalent(ColumnRef left, ColumnRef right)
		{
			bool result;
			bool flag = keyComparer.Yg(left.XY(), right.XY());
			if (!flag)
			{
				result = false;
			}
			else
			{
				// Passing either cross pairing is enough.
				bool flag2 = RequestHelpers.vF(left.V(), right.o());
				bool flag3 = RequestHelpers.vF(right.V(), left.o());
				result = (flag2 || flag3);
			}
			return result;
		}

		private KeyComparer keyComparer = new KeyComparer();
	}
}

/*
 * The static constructor sets the inherited fields q, m and p to 0, 1 and 2.
 */
namespace App.Aggregates
{
	internal sealed class ColumnIndexes : IndexConstantsBase2
	{
		static ColumnIndexes()
		{
			ColumnIndexes.q = 0;
			ColumnIndexes.m = 1;
			ColumnIndexes.p = 2;
		}
	}
}

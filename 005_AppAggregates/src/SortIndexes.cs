/*
 * The static constructor sets the inherited fields j, X and h to 0, 1 and 2.
 */
namespace App.Aggregates
{
	internal sealed class SortIndexes : IndexConstantsBase
	{
		static SortIndexes()
		{
			SortIndexes.j = 0;
			SortIndexes.X = 1;
			SortIndexes.h = 2;
		}
	}
}

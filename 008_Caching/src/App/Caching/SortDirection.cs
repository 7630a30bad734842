/*
 * Gives the inherited fields q, o and r the codes 0, 1 and 2.
 */
namespace App.Caching
{
	internal sealed class SortDirection : SortDirectionBase
	{
		static SortDirection()
		{
			q = 0;
			o = 1;
			r = 2;
		}
	}
}

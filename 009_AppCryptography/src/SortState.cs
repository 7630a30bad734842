/*
 * The static constructor sets the three inherited fields to 0, 1 and 2.
 */
namespace App.Cryptography
{
	internal sealed class SortState : SortStateBase
	{
		static SortState()
		{
			SortState.D = 0;
			SortState.J = 1;
			SortState.S = 2;
		}
	}
}

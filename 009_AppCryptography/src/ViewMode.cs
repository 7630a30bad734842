/*
 * The static constructor sets the three inherited fields to 0, 1 and 2.
 */
namespace App.Cryptography
{
	internal sealed class ViewMode : ViewModeBase
	{
		static ViewMode()
		{
			ViewMode.i = 0;
			ViewMode.B = 1;
			ViewMode.s = 2;
		}
	}
}

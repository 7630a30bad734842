/*
 * Gives the inherited fields t, s and C the codes 0, 1 and 2.
 */
namespace App.Caching
{
	internal sealed class ViewMode : ViewModeBase
	{
		static ViewMode()
		{
			t = 0;
			s = 1;
			C = 2;
		}
	}
}

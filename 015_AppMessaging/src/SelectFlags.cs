/*
 * Two public boolean switches, IsVisible and IsEnabled, both starting true.
 */
namespace App.Messaging
{
	internal sealed class SelectFlags
	{
		public bool IsVisible = true;

		public bool IsEnabled = true;
	}
}

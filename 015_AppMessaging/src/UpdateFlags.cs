/*
 * Three public boolean switches, IsUpdatable, IsInsertable and IsReadable, all starting true.
 */
namespace App.Messaging
{
	internal sealed class UpdateFlags
	{
		public bool IsUpdatable = true;

		public bool IsInsertable = true;

		public bool IsReadable = true;
	}
}

/*
 * Three public boolean switches: IsHidden starts false, IsRequired and IsKey start true.
 */
namespace App.Messaging
{
	internal sealed class DeleteFlags
	{
		public bool IsHidden;

		public bool IsRequired = true;

		public bool IsKey = true;
	}
}

/*
 * Three public boolean switches: IsNullable starts false, IsSortable and IsFilterable start true.
 */
namespace App.Messaging
{
	internal sealed class InsertFlags
	{
		public bool IsNullable;

		public bool IsSortable = true;

		public bool IsFilterable = true;
	}
}

/*
 * Three public boolean switches: IsReadOnly starts false, AllowNull and AllowEmpty start true.
 */
using App.Messaging;

namespace App.Messaging
{
	internal sealed class ReadFlags
	{
		public bool IsReadOnly;

		public bool AllowNull = true;

		public bool AllowEmpty = true;
	}
}

/*
 * Carries one name, text value and kind code from ODataEntry.WriteJsonBytes to
 * JsonPayloadWriter.WriteEntry, which chooses quoting by the code.
 */
using System;

namespace App.Messaging
{
	internal sealed class PendingProperty : CloneableBase
	{
		public string Name;

		public string Value;

		public int TypeCode;

		public PendingProperty(string name, string value, int typeCode)
		{
			this.Name = name;
			this.Value = value;
			this.TypeCode = typeCode;
		}
	}
}

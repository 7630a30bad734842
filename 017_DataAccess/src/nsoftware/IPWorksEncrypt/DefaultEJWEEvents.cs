/*
 * Supplies empty virtual handlers for the interface so subclasses override only the events they
 * need, plus internal helpers that act only when two key arguments match.
 */
using System;
using System.Windows.Forms;

namespace nsoftware.IPWorksEncrypt {
	public abstract class DefaultEJWEEvents : IEJWEEvents {
		public virtual void FireError(int errorCode, string description) {}
		public virtual void FireHeaderParam(string name, string value, int dataType) {}
		public virtual void FireRecipientInfo(string keyId, string algorithm) {}

		protected DefaultEJWEEvents() {}

		internal static DateTime ConvertToLocalTime(ref DateTime value, short key1, int key2) {
			// Any key pair whose XOR isn't 41 yields default(DateTime) rather than a converted
			// value.
			if (((key2 ^ key1) - 41) == 0) {
				return value.ToLocalTime();
			}
			return default(DateTime);
		}

		internal static void SetItemName<T0, T1>(T1 item, T0 name, char key1, short key2)
			where T0 : class
			where T1 : ToolStripItem {
			// When the XOR isn't 14, the item keeps its current name.
			if (((key2 ^ key1) - 14) == 0) {
				item.Name = (string)(object)name;
			}
		}

		internal sealed class StateFlags {
			internal bool IsActive;
			internal bool ConstantTables;

			internal StateFlags() {}
		}
	}
}

// Holders and proxies of the push-down optimizer chain (PushOptimizers.cs, left out of the build),
// which other classes use; moved here as pieces of their classes.

namespace DataAccess
{
	partial class ExtendedPushOptimizer
	{
		internal sealed class BlobHolder {
			internal BlobHolder() {
			}

			internal byte[] Data;

			internal string Name;

			internal bool IsEnabled;
		}
	}

	partial class ColumnPushOptimizer
	{
		internal sealed class PendingLists {
			internal PendingLists() {
			}

			internal System.Collections.ArrayList Keys;

			internal System.Collections.ArrayList Values;
		}
	}

	partial class ItemsPushOptimizer
	{
		/// <summary>
		/// Returns the combo box's live Items collection, so changes made through it show in the
		/// control.
		/// </summary>
		internal static System.Windows.Forms.ComboBox.ObjectCollection CollectItems<T0>(T0 a, char b, int c) where T0 : System.Windows.Forms.ComboBox {
			System.Collections.IEnumerable e;
			e = a.Items;
			return (object)e as System.Windows.Forms.ComboBox.ObjectCollection;
		}
	}

	partial class FeedbackPushOptimizer
	{
		/// <summary>
		/// The algorithm validates the value. A feedback size it does not accept causes the setter
		/// to throw.
		/// </summary>
		internal static void SetFeedbackSize<T0>(T0 a, int b, char c, int d) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
			a.FeedbackSize = b;
		}
	}

	partial class CollectionPushOptimizer
	{
		internal static void AppendItems<T0, T1>(T1 a, T0 b, short c, char d) where T0 : System.Collections.ICollection where T1 : System.Collections.ArrayList {
			// Appends b's elements to the end of a in the collection's enumeration order.
			a.AddRange((System.Collections.ICollection)b);
		}
	}
}

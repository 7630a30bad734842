/*
 * Supplies an abstract base with empty error and progress callbacks, so subclasses override only
 * the ones they need, plus a search-state struct and a helper that indexes a regex group
 * collection passed as a generic argument.
 */
using System;

namespace nsoftware.IPWorksEncrypt {
	public abstract class DefaultEDSAEvents : IEDSAEvents {
		protected DefaultEDSAEvents() {
		}

		public virtual void FireError(int errorCode, string description) {
		}

		public virtual void FireProgress(long bytesProcessed, int percentProcessed) {
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct SearchState {
			internal DataAccess.ConnectionState3 Context;
			internal int Position;
			internal bool IsFound;
			internal bool IsDone;
			internal int Length;
			internal string Label;
			internal IntPtr Handle;
		}

		internal static System.Text.RegularExpressions.Group GetGroupAt<T0>(T0 groups, int index, int key1, int key2) where T0 : class
		{
			// Throws InvalidCastException unless groups is really a GroupCollection.
			return ((System.Text.RegularExpressions.GroupCollection)(object)groups)[index];
		}
	}
}

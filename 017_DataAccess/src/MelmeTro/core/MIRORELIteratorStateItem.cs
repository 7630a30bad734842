using System;
using System.Globalization;
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core {
	/// <summary>
	/// The purpose of this class is simply to keep track of an
	/// iterator, so that when the state is destroyed, the iterator
	/// can also be destroyed (and release resources - ie close db conn)
	/// </summary>
	public class MIRORELIteratorStateItem : IStateItem {
		
		public MIRORELIterator iterator=null;

		static MIRORELIteratorStateItem() {
			QueryNormalizer2.RegisterResourceResolver();
		}
		
		/// <summary>
		/// Ends the iterator at most once; clearing the field makes repeated calls do nothing.
		/// </summary>
		public void Close() {
			if (iterator!=null) {
				iterator.End();
				iterator = null;
			}	  
		}

		internal static bool TryParseUnsignedLong<T0, T1>(T0 text, NumberStyles styles, T1 provider, ref ulong result, char key, char check) where T0 : class where T1 : IFormatProvider {
			// When the characters fail this check, false is returned and result keeps its old
			// value.
			if ((check ^ key) != 46) {
				return false;
			}
			return ulong.TryParse(text as string, styles, provider, out result);
		}
	}
}

/*
 * Reads and writes a long at b + 8 through u, or in a private field when u is null, and moves b
 * forward by 12 per count.
 */
namespace App.Errors {
	internal sealed class HeaderPointer : MemoryAccessBase {
		private long detachedValue = 0L;
		public HeaderPointer(MemoryBlock block, int offset) : base(block, offset) {
		}
		public HeaderPointer() {
		}

		public long ReadSlot() {
			long result;
			bool flag = u == null;
			if (flag) {
				result = detachedValue;
			} else {
				result = u.G(b + 8);
			}
			return result;
		}
		public void WriteSlot(long value) {
			bool flag = u == null;
			if (flag) {
				detachedValue = value;
			} else {
				u.q(b + 8, value);
			}
		}
		public static MemoryPointer CreatePointer(HeaderPointer pointer) {
			MemoryPointer result = new MemoryPointer(pointer.u, pointer.b);
			return result;
		}
		public int Advance(int count) {
			// With count 3, b grows by 36, and the new b is returned.
			b += count * 12;
			int result = b;
			return result;
		}
	} 
} 

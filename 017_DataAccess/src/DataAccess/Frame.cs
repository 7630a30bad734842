/*
 * Adds a third 32-bit field at offset 8 to the list node, stored in the owner buffer when one is
 * set, otherwise in memory.
 */
namespace DataAccess
{
	internal sealed class Frame : Page
	{
		public Frame(PageBuffer2 owner, int offset) : base(owner, offset)
		{
		}
		public Frame()
		{
		}
		public long ReadExtra()
		{
			long result;
			if (base.Owner != null)
			{
				result = base.Owner.ReadUInt32(base.Offset + 8);
			}
			else
			{
				result = this.extra;
			}
			return result;
		}
		public void WriteExtra(long value)
		{
			if (base.Owner != null)
			{
				base.Owner.WriteUInt32(base.Offset + 8, value);
				return;
			}
			this.extra = value;
		}
		public static CursorKey MakeRef(Frame frame)
		{
			return new CursorKey(frame.Owner, frame.Offset) as CursorKey;
		}
		/// <summary>
		/// Steps over whole 12-unit records: Advance(2) from offset 100 moves to 124.
		/// </summary>
		public int Advance(int count)
		{
			base.Offset += count * 12;
			return base.Offset;
		}
	}
}

/*
 * One slot of PageBuffer's ring, with the round it expects next and a 0/1 full flag.
 */
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class PageSlot
	{
		public int Sequence;
		public PageCursor Cursor;
		public JavaArrayList<MIRORELItem> Items;

		public PageSlot(int a)
		{
			Sequence=0;
			Cursor=new PageCursor(a);
		}
	}
}

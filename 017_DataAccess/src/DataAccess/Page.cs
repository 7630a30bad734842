/*
 * Keeps a singly linked list whose nodes live in a PageBuffer2 at an offset, or in their own
 * fields when no buffer is set. A buffer node holds a 32-bit value at +0 and the next node's
 * offset at +4, where 0 ends the list. The head's value counts the nodes after it: InsertRef and
 * ToRef add or remove the first one and adjust that count.
 */
namespace DataAccess
{
	internal class Page
	{
		internal PageBuffer2 Owner;
		internal int Offset;
		private long value;
		private PageHolderOwner.PageLink link;
		internal long extra;

		public Page()
		{
			this.Owner = null;
		}
		public Page(PageBuffer2 owner, int offset)
		{
			this.Owner = owner;
			this.Offset = offset;
		}
		public long ReadLong()
		{
			long result = default(long);
			if (this.Owner != null)
			{
				result = this.Owner.ReadUInt32(this.Offset);
			}
			else
			{
				result = this.value;
			}
			return result;
		}
		public void WriteLong(long value)
		{
			if (this.Owner != null)
			{
				this.Owner.WriteUInt32(this.Offset, value);
				return;
			}
			this.value = value;
		}
		public Page NextPage()
		{
			if (this.Owner == null)
			{
				return this.link.Target;
			}
			// Stored offsets include BaseOffset, so no real node reads as 0; each call wraps the
			// target in a new Page.
			int num = (int)this.Owner.ReadUInt32(this.Offset + 4);
			object result;
			if (num != 0)
			{
				result = new Page(this.Owner, num);
			}
			else
			{
				result = null;
			}
			return (Page)result;
		}
		public void Link(Page page)
		{
			if (this.Owner != null)
			{
				this.Owner.WriteUInt32(this.Offset + 4, (long)((page != null) ? page.Offset : 0));
				return;
			}
			this.link.Target = page;
		}
		public bool HasData()
		{
			return this.NextPage() != null;
		}
		public void SwapLinks(Page page)
		{
			page.Link(this.NextPage());
			this.Link(page);
		}
		public void LinkNext()
		{
			this.Link(this.NextPage().NextPage());
		}
		public CursorKey ToRef()
		{
			// Requires a next node; the unlinked node is returned as a key.
			object obj = this.NextPage();
			this.LinkNext();
			this.WriteLong(this.ReadLong() - 1L);
			return Page.CreateRef(obj as Page);
		}
		public static CursorKey CreateRef(Page page)
		{
			return new CursorKey(page.Owner, page.Offset) as CursorKey;
		}
		public void InsertRef(CursorKey key, int extraValue)
		{
			object obj = CursorKey.ToRecord(key);
			this.SwapLinks(obj as Frame);
			(obj as Frame).WriteLong(uint.MaxValue);
			(obj as Frame).WriteExtra((long)extraValue);
			this.WriteLong(this.ReadLong() + 1L);
		}
	}
}

/*
 * Passes pages of items from writers to a reader through a fixed ring of MaxPages slots. Page
 * index n uses slot n % MaxPages in round n / MaxPages, and a writer waits until its slot is empty
 * and on that round before filling it. Reads take pages strictly in read-cursor order and return
 * null when the next page is not ready. A successful read empties the slot, moves it to the next
 * round and pulses waiting writers.
 */
using System.Threading;
using DataAccess;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal partial class PageBuffer : IStateItem, IPushable
	{
		public const int SEQUENCE_ORDER=1;
		public const int SEQUENCE_DISORDER=2;

		PageCursor m_readcur;
		PageSlot[] m_pageList;
		EvdeFenConnection m_conn;

		execmodel.Value.PageState value;

		public PageBuffer(int maxPages,int mode,EvdeFenConnection dataConnection)
		{
			value.Mode=mode;
			value.MaxPages=maxPages;
			m_conn=dataConnection;
			m_readcur=new PageCursor(0);
			value.WriteCursor=new PageCursor(0);

			m_pageList=new PageSlot[value.MaxPages];
			for(int i=0;i<value.MaxPages;i++)
				m_pageList[i]=new PageSlot(0);
		}

		public void PushPage(int pageIndex,JavaArrayList<MIRORELItem> page)
		{
			// In disorder mode the caller's index is ignored and pages are numbered in arrival
			// order from the write cursor.
			if(value.Mode==SEQUENCE_DISORDER)
				pageIndex=value.WriteCursor.Advance();

			PushPage2(pageIndex,page);
		}

		public JavaArrayList<MIRORELItem> ReadPage(long start)
		{
			return PopPage2(start);
		}

		public void Close()
		{
			this.m_pageList=null;
		}

		public int GetReadCursor()
		{
			return m_readcur.GetValue();
		}

		public int GetWriteCursor()
		{
			return value.WriteCursor.GetValue();
		}

		private JavaArrayList<MIRORELItem> PopPage2(long start)
		{
			JavaArrayList<MIRORELItem> ret=null;
			int pageIndex = m_readcur.GetValue();
			// Example: with MaxPages 4, page 9 maps to slot 1 in round 2.
			int index=pageIndex%value.MaxPages;
			int pageSeq=pageIndex/value.MaxPages;
			PageSlot pi=m_pageList[index];

			lock(pi)
			{
				// Cursor 1 marks a filled slot; a filled slot from another round is not this page,
				// so the read is not ready.
				if(pi.Cursor.GetValue() != 1 || pi.Sequence != pageSeq)
					return null;

				ret = pi.Items;
				// Moving the slot to the next round lets the writer of page pageIndex+MaxPages
				// fill it.
				pi.Sequence = pageSeq+1;

				m_readcur.Advance();
				pi.Cursor.SetValue(0);

				Notify(pi);
			}

			if(ret==null)
				return null;

			long elapsed = TimeHelper.GetUnixTimeMilliseconds();
			if(this.m_conn!=null)
			{
				string str=new ByteBuffer().Append("QUEUE POP PAGE:").Append(pageIndex)
						.Append(",INDEX:").Append(index).Append(",SEQ:").Append(pageSeq)
						.Append(",QUEUE:").Append(pi.Items.Size()).Append("Cost:").Append(elapsed-start).Append("ms").ToString();
				m_conn.Log(str,2);
			}

			return ret;
		}

		private void PushPage2(int pageIndex,JavaArrayList<MIRORELItem> page)
		{
			int index=pageIndex%value.MaxPages;
			int pageSeq = pageIndex/value.MaxPages;

			if(this.m_conn!=null)
			{
				string str=new ByteBuffer().Append("QUEUE PUSH PAGE:").Append(pageIndex).Append(",INDEX:").Append(index)
						.Append(",SEQ:").Append(pageSeq).Append(",QUEUE:").Append(page.Size()).ToString();
				m_conn.Log(str,2);
			}

			PageSlot pi=m_pageList[index];

			long start=TimeHelper.GetUnixTimeMilliseconds();
			lock(pi)
			{
				// The 20 ms timed wait re-checks the condition even if a pulse is missed.
				while(pageSeq != pi.Sequence || pi.Cursor.GetValue() != 0)
				{
					Wait(pi, 20);
				}

				pi.Items=page;
				pi.Cursor.SetValue(1);
			}

			long end=TimeHelper.GetUnixTimeMilliseconds();
			if(this.m_conn!=null)
			{
				string str=new ByteBuffer().Append("QUEUE PUSH PAGE:").Append(pageIndex).Append(",INDEX:").Append(index)
						.Append(",SEQ:").Append(pageSeq).Append(",QUEUE:").Append(page.Size()).Append("Cost:").Append(end-start).Append("ms").ToString();
				m_conn.Log(str,2);
			}
		}

		private void Wait(object o,int timeout)
		{
			try
			{
				// An interrupted wait is treated like a timeout, and the caller's loop re-checks
				// its condition.
				Monitor.Wait(o, timeout);
			}
			catch (ThreadInterruptedException)
			{
			}
		}

		private void Notify(object o)
		{
			Monitor.PulseAll(o);
		}
	}
}

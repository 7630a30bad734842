/*
 * Drains a shared queue of strings on a worker loop and feeds them to the subclass's OpenWriter,
 * Write and Close hooks. Run opens the writer, then repeatedly snapshots and clears the queue
 * under its lock and writes each batch with the last item flagged. When nothing arrived, it waits
 * on the queue monitor. The loop ends after two idle seconds, or after one more drain once
 * RequestStop is seen, and the writer is closed in a finally block.
 */
using System;
using System.Collections;
using System.Threading;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal abstract class LogWriterBase
	{
		protected internal static object SyncRoot;
		protected internal string FilePath;
		private JavaVector queue;
		private bool stopRequested;
		internal long rollInterval;

		protected internal abstract void OpenWriter();
		protected internal abstract void Write(string p0, bool p1);
		protected internal abstract void Close();

		public LogWriterBase(string a, JavaVector b)
		{
			this.FilePath = a;
			this.queue = b;
			this.stopRequested = false;
		}

		public void Run()
		{
			this.stopRequested = false;
			// With no path, nothing is opened and the worker is marked stopped at once.
			bool hasPath = !MelmeTro.core.Utilities.IsNullOrEmpty(FilePath);
			if (!hasPath)
			{
				this.stopRequested = true;
				return;
			}

			try
			{
				this.OpenWriter();
				bool finalPass = false;
				// Idle deadline: each non-empty batch pushes it two seconds ahead, and an empty
				// batch seen after it ends the loop.
				long deadline = CurrentMillis() + 2000L;
				while (true)
				{
					if (this.stopRequested)
					{
						finalPass = true;
					}

					JavaVector items;
					lock (queue)
					{
						items = (JavaVector)StringHelpers.CloneList<ArrayList>(queue, 411, 406);
						NextMonthRange2.ClearList<ArrayList>(queue, 'ǖ', 423);
					}

					int count = items.Size();
					if (CurrentMillis() > deadline && count == 0)
					{
						break;
					}

					for (int i = 0; i < count; i++)
					{
						this.Write((string)items.Get(i), i == count - 1);
					}

					lock (queue)
					{
						// finalPass is set only once a stop is seen at the top of the loop, so the
						// batch drained after the stop request is still written before returning.
						if (this.stopRequested && finalPass)
						{
							return;
						}
						if (count == 0)
						{
							Wait(queue, 100);
						}
						else
						{
							deadline = CurrentMillis() + 2000L;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				try
				{
					this.Close();
					this.stopRequested = true;
				}
				catch (Exception)
				{
				}
			}
		}

		public void RequestStop()
		{
			this.stopRequested = true;
		}

		public bool IsStopRequested()
		{
			return this.stopRequested;
		}

		private static void Wait(object target, int timeout)
		{
			Monitor.Wait(target, timeout);
		}

		private static long CurrentMillis()
		{
			DateTime now = DateParameterHelper.GetCurrentDate(519, 523);
			// Subtracts the Unix-epoch tick offset and divides by 10,000 ticks per millisecond.
			return (now.Ticks - 621355968000000000L) / 10000L;
		}

		static LogWriterBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
			SyncRoot = new object();
		}
	}
}

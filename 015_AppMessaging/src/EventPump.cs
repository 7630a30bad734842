/*
 * Runs on the broker's worker thread, removing events from the front of the shared queue and
 * invoking each one through a new host request. While the host has no engine config it sleeps in
 * 500 ms steps without counting idle polls. Otherwise an empty poll waits up to 100 ms, and after
 * 20 empty polls in a row the loop ends. An exception from a handler becomes an error event queued
 * under DefaultTitle.
 */
using System;

namespace App.Messaging
{
	internal sealed class EventPump
	{
		public EventPump(ServiceHost host, ObjectList3 queue)
		{
			this.host = host;
			this.queue = queue;
		}

		public void Run()
		{
			int idleCount = 0;
			while (!this.Stopped && idleCount < 20)
			{
				QueuedEvent queuedEvent = null;
				if (this.host.GetEngineConfig() == null)
				{
					try
					{
						System.Threading.Thread.Sleep(500);
					}
					catch (Exception)
					{
						break;
					}
				}
				else
				{
					lock (this.queue)
					{
						if (this.queue.Size() > 0)
						{
							// The event is removed under the lock but invoked after the lock is
							// released, so Enqueue is not blocked while a handler runs.
							queuedEvent = (QueuedEvent)this.queue.Get(0);
							this.queue.RemoveItemAt(0);
						}
						else
						{
							PlatformUtils.WaitWithTimeout(this.queue, 100);
							if (this.queue.Size() == 0)
							{
								idleCount++;
							}
						}
						PlatformUtils.PulseAllWaiters(this.queue);
					}
					if (queuedEvent != null)
					{
						// Processing an event resets the idle count, so only consecutive empty
						// polls end the loop.
						idleCount = 0;
						try
						{
							this.host.CreateRequest(null, null, null, null).CallWithTwoOutputs(queuedEvent.EventName, (queuedEvent.Data == null) ? null : new MirorelItemView(queuedEvent.Data), queuedEvent.Origin, (queuedEvent.Metadata == null) ? null : new MirorelItemView(queuedEvent.Metadata), (queuedEvent.Options == null) ? null : new MirorelItemView(queuedEvent.Options));
						}
						catch (Exception ex)
						{
							if (!StringUtil.IsNullOrEmpty(ServiceHost.DefaultTitle) && !queuedEvent.EventName.ToLower().Equals(ServiceHost.DefaultTitle.ToLower()))
							{
								DataRecord errorRecord = new DataRecord();
								errorRecord.SetAttr("message", "Exception caused when trying to execute the event " + queuedEvent.EventName + ".\n" + MailException.GetMessage(ex));
								errorRecord.SetAttr("script", queuedEvent.EventName);
								errorRecord.SetAttr("type", "error");
								errorRecord.SetAttr("timestamp", ErrorLogger.Timestamp());
								QueuedEvent item = new QueuedEvent(ServiceHost.DefaultTitle, errorRecord, null, null, null);
								lock (this.queue)
								{
									this.queue.Add(item);
									PlatformUtils.PulseAllWaiters(this.queue);
								}
							}
						}
					}
				}
			}
		}

		private ServiceHost host;

		private ObjectList3 queue;

		public bool Stopped;
	}
}

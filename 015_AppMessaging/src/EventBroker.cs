/*
 * Accepts events from any thread into a shared queue and keeps a worker thread running the
 * EventPump that drains it. Enqueue adds the event under the queue lock, starts a new worker when
 * none is alive, and pulses the waiters so that a pump waiting on the queue wakes up. A failure
 * while enqueuing is republished as an error record under ServiceHost.DefaultTitle, except when
 * the failing event is that error event itself.
 */
using System;
using System.Threading;

namespace App.Messaging
{
	internal sealed class EventBroker
	{
		public EventBroker(ServiceHost conn)
		{
			this.Host = conn;
			this.queue = new ObjectList3();
			this.pump = new EventPump(conn, this.queue);
		}

		public void Stop()
		{
			// The pump checks the flag only at the top of its loop, so an event already taken
			// still runs.
			lock (this.queue)
			{
				this.pump.Stopped = true;
			}
		}

		public void Publish(string s, DataRecord arg, EventSource wait)
		{
			this.Enqueue(s, arg, wait, null, null);
		}

		public void Enqueue(string eventName, DataRecord data, EventSource origin, DataRecord metadata, DataRecord options)
		{
			if (MirorelHelpers.IsDisabled())
			{
				return;
			}
			try
			{
				if (eventName == null || eventName.Length < 1 || this.Host == null)
				{
					return;
				}
				QueuedEvent item = new QueuedEvent(eventName, data, origin, metadata, options);
				lock (this.queue)
				{
					this.queue.Add(item);
					// The pump ends by itself after a run of empty polls, so a new thread is
					// started whenever the old one has finished.
					if (this.worker == null || !this.worker.IsAlive)
					{
						this.worker = new Thread(new ThreadStart(this.pump.Run));
						this.worker.Start();
					}
					PlatformUtils.PulseAllWaiters(this.queue);
				}
			}
			catch (Exception ex)
			{
				// Skipping the error event's own name stops an error about error handling from
				// queuing itself again.
				if (!StringUtil.IsNullOrEmpty(ServiceHost.DefaultTitle) && !eventName.ToLower().Equals(ServiceHost.DefaultTitle.ToLower()))
				{
					DataRecord errorRecord = new DataRecord();
					errorRecord.SetAttr("message", "Exception caused when trying to execute the event " + eventName + ".\n" + MailException.GetMessage(ex));
					errorRecord.SetAttr("script", eventName);
					errorRecord.SetAttr("type", "error");
					errorRecord.SetAttr("timestamp", ErrorLogger.Timestamp());
					this.Publish(ServiceHost.DefaultTitle, errorRecord, origin);
				}
			}
		}

		public ServiceHost Host;

		private EventPump pump;

		private ObjectList3 queue;

		private Thread worker;
	}
}

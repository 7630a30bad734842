using System;
using System.Threading;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// Runs scripts apart from the request that asked for them: queued calls are run one after the
	/// other on a worker thread, each in a new context of the session. The worker ends after about
	/// two idle seconds and is started again by the next call.
	/// </summary>
	internal sealed class RequestQueue
	{
		private ConnectionSession session;
		private JavaArrayList queue = new JavaArrayList();
		private Thread worker;
		public bool Stopped;

		public RequestQueue(ConnectionSession session)
		{
			this.session = session;
		}

		public void Stop()
		{
			lock (this.queue)
			{
				this.Stopped = true;
			}
		}

		public void Publish(string name, ConfigNode data, MIRORELCallback callback)
		{
			this.Enqueue(name, data, callback, null, null);
		}

		/// <summary>An empty name is ignored. A failure to queue is published as an error record.</summary>
		public void Enqueue(string name, ConfigNode data, MIRORELCallback callback, ConfigNode meta, ConfigNode extra)
		{
			try
			{
				if (name == null || name.Length < 1 || this.session == null)
				{
					return;
				}
				QueuedCall call = new QueuedCall(name, data, callback, meta, extra);
				lock (this.queue)
				{
					this.queue.Add(call);
					if (this.worker == null || !this.worker.IsAlive)
					{
						this.worker = new Thread(new ThreadStart(this.Run));
						this.worker.Start();
					}
					Monitor.PulseAll(this.queue);
				}
			}
			catch (Exception ex)
			{
				this.PublishError(name, ex, callback);
			}
		}

		/// <summary>
		/// Errors are published under the log name; an error of a call to the log itself is
		/// dropped, so a failing log call does not queue itself again.
		/// </summary>
		private void PublishError(string name, Exception error, MIRORELCallback callback)
		{
			if (!string.IsNullOrEmpty(ConnectionSession.SettingKeyPrimary) && !name.ToLower().Equals(ConnectionSession.SettingKeyPrimary.ToLower()))
			{
				ConfigNode record = new ConfigNode();
				record.SetValue("message", "Exception caused when trying to execute the event " + name + ".\n" + error.Message);
				record.SetValue("script", name);
				record.SetValue("type", "error");
				record.SetValue("timestamp", ErrorReporter.Timestamp());
				this.Publish(ConnectionSession.SettingKeyPrimary, record, callback);
			}
		}

		private void Run()
		{
			int idleCount = 0;
			while (!this.Stopped && idleCount < 20)
			{
				QueuedCall call = null;
				if (this.session.GetResultSet() == null)
				{
					try
					{
						Thread.Sleep(500);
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
						if (this.queue.Count > 0)
						{
							call = (QueuedCall)this.queue[0];
							this.queue.RemoveAt(0);
						}
						else
						{
							idleCount++;
							Monitor.Wait(this.queue, 100);
						}
						Monitor.PulseAll(this.queue);
					}
					if (call != null)
					{
						idleCount = 0;
						try
						{
							FeedContext2 context = (FeedContext2)this.session.CreateContext(null, null, null, null, 0);
							context.Call(call.Name, Wrap(call.Data), call.Callback, Wrap(call.Meta), Wrap(call.Extra));
						}
						catch (Exception ex)
						{
							this.PublishError(call.Name, ex, null);
						}
					}
				}
			}
		}

		/// <summary>Queued nodes go in as the call's own items (marked dirty), null stays null.</summary>
		private static VectorMirorelItem Wrap(ConfigNode node)
		{
			if (node == null)
			{
				return null;
			}
			VectorMirorelItem item = new VectorMirorelItem(node);
			item.SetDirty(true);
			return item;
		}

		private sealed class QueuedCall
		{
			internal string Name;
			internal ConfigNode Data;
			internal MIRORELCallback Callback;
			internal ConfigNode Meta;
			internal ConfigNode Extra;

			internal QueuedCall(string name, ConfigNode data, MIRORELCallback callback, ConfigNode meta, ConfigNode extra)
			{
				this.Name = name;
				this.Data = data;
				this.Callback = callback;
				this.Meta = meta;
				this.Extra = extra;
			}
		}
	}
}

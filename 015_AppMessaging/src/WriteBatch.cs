using App.Messaging;

namespace App.Messaging
{
	internal sealed class WriteBatch
	{
		private const int StateIdle = 0;

		private const int StatePending = 1;

		private OAuthAuthenticator authenticator;

		private object syncRoot;

		private int state;

		private ObjectList keys = new ObjectList();

		private ObjectList values = new ObjectList();

		internal WriteBatch(OAuthAuthenticator owner, object lockObject)
		{
			this.authenticator = owner;
			this.syncRoot = lockObject;
		}

		/// <summary>
		/// The state is read and reset under the lock. Pairs are forwarded in the order they were
		/// queued. Waiters are pulsed even when nothing was pending.
		/// </summary>
		internal void Flush()
		{
			lock (this.syncRoot)
			{
				int num = this.state;
				this.state = 0;
				if (num == 1)
				{
					for (int i = 0; i < this.values.Size(); i++)
					{
						this.authenticator.CombinePath(this.keys.Get(i).ToString(), this.values.Get(i).ToString());
					}
					this.values.Clear();
					this.keys.Clear();
				}
				Platform.PulseAll(this.syncRoot);
			}
		}

		internal bool IsIdle()
		{
			return this.state == 0;
		}

		internal void Enqueue(string key, string value)
		{
			// Keys and values share indexes, so they must always be added together.
			this.state = 1;
			this.keys.Add(key);
			this.values.Add(value);
		}
	}
}

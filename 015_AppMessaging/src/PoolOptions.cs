namespace App.Messaging
{
	/// <summary>
	/// Settings of one connection pool; times are in milliseconds, 0 meaning no limit for the
	/// idle timeout and the lifetime.
	/// </summary>
	internal sealed class PoolOptions
	{
		public readonly int MinSize;
		public readonly int MaxSize;
		public readonly int IdleTimeout;
		public readonly int Lifetime;
		public readonly int WaitTime;
		public readonly bool EnablePooling;

		public PoolOptions(int minSize, int maxSize, int idleTimeout, int lifetime, int waitTime, bool enablePooling)
		{
			MinSize = minSize;
			MaxSize = maxSize;
			IdleTimeout = idleTimeout;
			Lifetime = lifetime;
			WaitTime = waitTime;
			EnablePooling = enablePooling;
		}
	}
}

using System;

namespace MelmeTro.core
{
	/// <summary>
	/// Watches one cached entry: it has expired when its lifetime has passed since it was made.
	/// </summary>
	public class CacheWatcher
	{
		private readonly DateTime expires;

		public CacheWatcher(TimeSpan lifetime)
		{
			expires = DateTime.UtcNow + lifetime;
		}

		public bool HasExpired()
		{
			return DateTime.UtcNow >= expires;
		}
	}
}

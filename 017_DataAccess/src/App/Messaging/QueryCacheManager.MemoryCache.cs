namespace App.Messaging
{
	partial class QueryCacheManager
	{
		private MelmeTro.core.MemoryDbContext memoryCache;

		/// <summary>
		/// The temp tables of 017's statements (GetDataAccess's twin), created on first request.
		/// </summary>
		public MelmeTro.core.MemoryDbContext GetMemoryCache()
		{
			if (memoryCache == null)
			{
				memoryCache = new MelmeTro.core.MemoryDbContext();
			}
			return memoryCache;
		}
	}
}

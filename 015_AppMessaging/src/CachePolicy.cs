/*
 * Holds three read-only cache-state levels for catalog, schema and object metadata, fixed at
 * construction; the shared Default instance is built with the parameterless constructor.
 */
#region Using directives


#endregion

namespace App.Messaging
{
	//
	// スキーマのキャッシュフラグを保持します.
	//

	sealed class CachePolicy
	{
		public readonly CachingDataAccess.CacheState CatalogLevel;

		public readonly CachingDataAccess.CacheState SchemaLevel;

		public readonly CachingDataAccess.CacheState ObjectLevel;

		//
		// スキーマキャッシュフラグを初期化します.
		//

		public CachePolicy()
		{
			// With no arguments all three levels start as Complete; the three-argument constructor
			// takes them exactly as given.
			CatalogLevel = CachingDataAccess.CacheState.Complete;
			SchemaLevel = CachingDataAccess.CacheState.Complete;
			ObjectLevel = CachingDataAccess.CacheState.Complete;
		}

		//
		// スキーマキャッシュフラグを初期化します.
		//
		// catalogLevel : カタログキャッシュの保存状態.
		// schemaLevel : スキーマキャッシュの保存状態.
		// objectLevel : オブジェクトキャッシュの保存状態.
		//

		public CachePolicy(CachingDataAccess.CacheState catalogLevel, CachingDataAccess.CacheState schemaLevel, CachingDataAccess.CacheState objectLevel)
		{
			CatalogLevel = catalogLevel;
			SchemaLevel = schemaLevel;
			ObjectLevel = objectLevel;
		}

		//
		// 既定値.
		//

		public static CachePolicy Default = new CachePolicy();
	}
}

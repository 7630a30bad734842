// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace prirolor
{
	internal class AccessDataAccess { }
	internal class CommunitySqliteDataAccess { }
	internal class MariaDBDataAccess { }
	internal class OfficialPostgreSQLDataAccess { }
	internal class PostgreSQLDataAccess { }
	internal class RealDbMetadataUtils { }
	internal class RealDbMultipleResultSet { }
	internal class SQLiteDataAccess { }
	internal class SQLStandardDataAccess { }
}

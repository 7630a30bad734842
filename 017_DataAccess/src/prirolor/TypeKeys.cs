// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty. IRealDbDataAccessEvent and Version are
// also the types of a batch holder's fields that nothing sets (BatchTransferHelper); its access is left out (README).

namespace prirolor
{
	internal class AccessDataAccess { }
	internal class CommunitySqliteDataAccess { }
	internal interface IRealDbDataAccessEvent { }
	internal class MariaDBDataAccess { }
	internal class OfficialPostgreSQLDataAccess { }
	internal class PostgreSQLDataAccess { }
	internal class RealDbDataAccess
	{
		internal class BatchOperation2 { }
		internal class DelegateInfo { }
		internal class ReferenceColumn { }
	}
	internal class RealDbMetadataUtils { }
	internal class RealDbModifier { }
	internal class RealDbMultipleResultSet { }
	internal class SQLiteDataAccess { }
	internal class SQLStandardDataAccess { }
	internal partial class Version { }
}

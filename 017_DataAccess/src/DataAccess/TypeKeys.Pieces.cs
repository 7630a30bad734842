// Partial pieces of types that the normalizer chain names only as typeof() keys of the string
// decoders (the decoders ignore them); each type's own file stays pending until it compiles.

namespace DataAccess
{
	internal sealed partial class AesDecryptor { }
	internal sealed partial class DateTimeStringConverter { }
	internal abstract partial class FunctionBase { }
	internal sealed partial class KeyedPackageLoader { }
	internal sealed partial class SchemaColumnRenamer { }
	internal sealed partial class XteaBlockEncryptor { }
	internal static partial class ResponseFactory
	{
		internal class EncodedRequest { }
		internal class EncodedResponse { }
	}
}

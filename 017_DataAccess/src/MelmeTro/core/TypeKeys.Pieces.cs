// Partial pieces of types that the normalizer chain names only as typeof() keys of the string
// decoders (the decoders ignore them); each type's own files stay pending until they compile.

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection
	{
		protected internal partial class Properties { }
	}
	internal partial class ServiceForm
	{
		internal class ServiceFormPart { }
		internal class ႠႳႳ { }
	}
}

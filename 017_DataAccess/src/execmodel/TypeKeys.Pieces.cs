// Partial pieces of types that this part names only as typeof() keys of the string decoders
// (the decoders ignore them); each type's own files stay pending until they compile.

namespace execmodel
{
	public abstract partial class BaseValue
	{
		internal class ႳႨႼ { }
	}
	public partial class SelectStatement
	{
		internal class SourceList { }
		public class SourceMap
		{
			public class SourceNode { }
		}
	}
	public partial class VariableBoundary
	{
		internal class LessOrEqualLessThan { }
	}
}

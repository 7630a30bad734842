using System.Runtime.InteropServices;
namespace DataAccess
{
    internal sealed partial class CounterFilter
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct VariableState
        {
            internal bool IsSet;
            internal execmodel.VariableRange Range;
        }
    }

    internal sealed partial class TypeRouter
    {
        internal sealed class ConnectionHolder
        {
            internal MelmeTro.core.ICoreConnection Connection;
            internal ConnectionHolder()
            {
            }
        }
    }
}

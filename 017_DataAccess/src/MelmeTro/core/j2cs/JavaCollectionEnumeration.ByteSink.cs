namespace MelmeTro.core.j2cs
{
    public partial class JavaCollectionEnumeration
    {
        internal sealed class ByteSink
        {
            internal DataAccess.ByteBuffer7 Buffer;
        }
    }
}

/*
 * Token carrying an array of column indexes, plus a helper that returns a type's short name.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_OrderToken : TDS_Token
    {
        public readonly int[] ColIndex;
        public TDS_OrderToken(int[] colIndex) : base(169)
        {
            ColIndex = colIndex;
        }

        internal static string GetTypeName(System.Type type, char key1, char key2)
        {
            // Type.Name leaves out the namespace, and key1 and key2 are not read.
            return type.Name;
        }
    }
}

namespace MelmeTro.core
{
    public partial class DaemonDataSource
    {
        internal static long ParseLong<T0>(T0 text, System.Globalization.NumberStyles style, int key1, char key2) where T0 : class
        {
            return long.Parse((string)(object)text, style);
        }
    }
}

namespace MelmeTro.core.j2cs
{
    public class CoreStream
    {
        internal static bool TextEquals<T0, T1>(T0 a, T1 b, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Equals((string)(object)a, (string)(object)b);
        }

        internal static bool Ⴄ<T0, T1>(T0 a, T1 b, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Equals((string)(object)a, (string)(object)b);
        }

        internal static bool AreEqual<T0, T1>(T0 a, T1 b, int key1, int key2) where T0 : class where T1 : class
        {
            return string.Equals((string)(object)a, (string)(object)b);
        }
    }
}

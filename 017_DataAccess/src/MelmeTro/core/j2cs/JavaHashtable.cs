namespace MelmeTro.core.j2cs
{
    public class JavaHashtable
    {
    }

    public class JavaHashtable<K, V>
    {
    }
}

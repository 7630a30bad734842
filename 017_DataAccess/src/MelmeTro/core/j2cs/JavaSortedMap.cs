namespace MelmeTro.core.j2cs
{
    public class JavaSortedMap<K, V>
    {
    }
}

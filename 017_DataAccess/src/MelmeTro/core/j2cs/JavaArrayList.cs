namespace MelmeTro.core.j2cs
{
    public class JavaArrayList
    {
    }

    public class JavaArrayList<T>
    {
    }
}

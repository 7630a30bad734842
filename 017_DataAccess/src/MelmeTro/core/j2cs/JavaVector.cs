namespace MelmeTro.core.j2cs
{
    public class JavaVector
    {
    }

    public class JavaVector<T>
    {
    }
}

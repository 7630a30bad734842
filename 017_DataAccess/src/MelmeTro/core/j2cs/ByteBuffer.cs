namespace MelmeTro.core.j2cs
{
    public class ByteBuffer
    {
    }
}

namespace DataAccess
{
    public class ByteBuffer6
    {
    }
}

namespace DataAccess
{
    public class ByteStream
    {
    }
}

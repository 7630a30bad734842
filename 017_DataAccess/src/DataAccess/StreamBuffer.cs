namespace DataAccess
{
    public class StreamBuffer
    {
    }
}

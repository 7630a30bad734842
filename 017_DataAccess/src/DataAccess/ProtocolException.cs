namespace DataAccess
{
    public class ProtocolException
    {
    }
}

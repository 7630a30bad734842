namespace DataAccess
{
    public class ConnectionDescriptor
    {
    }
}

namespace MelmeTro.core
{
    public interface IDaemonLogger
    {
    }
}

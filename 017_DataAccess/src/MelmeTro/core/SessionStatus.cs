/*
 * A session is either Idle or Busy, with implicit values 0 and 1.
 */
namespace MelmeTro.core
{
    public enum SessionStatus
    {
        Idle,
        Busy
    }
}

/*
 * Keeps one connection; Release calls Tl on it, then clears the reference.
 */
namespace App.Aggregates
{
    internal class ConnectionHolder : ResourceBase
    {
        public void Release()
        {
            this.ActiveConnection.Tl();
            this.ActiveConnection = null;
        }
        // Fields
        public Connection ActiveConnection = null;
    }
}

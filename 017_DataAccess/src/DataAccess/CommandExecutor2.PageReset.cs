/*
 * Opens the given page, then sets State3 to zero whether opening succeeds or throws.
 */
namespace DataAccess
{
    internal sealed partial class CommandExecutor2 : TransferChannel
    {
        public void ExecuteWithReset(int page)
        {
            try
            {
                this.OpenPage(page);
            }
            finally
            {
                // Any exception from OpenPage still propagates after this reset.
                this.State3 = 0;
            }
        }
    }
}

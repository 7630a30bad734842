/*
 * Reads Message as a string, null if it is not one, and forwards input to ApplySettings.
 */
namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		public string GetClientCertificate() {
			return Message as string;
		}
		public void SetKey(string _sql) {
			ApplySettings(_sql, false);
		}
	}
}

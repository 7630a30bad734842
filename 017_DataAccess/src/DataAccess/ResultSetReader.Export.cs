using System;

namespace DataAccess
{
	internal sealed partial class ResultSetReader
	{
		/// <summary>
		/// Exports a key with the current Label. With status 2, Payload6 holds a UTF-8 file name
		/// and the bytes are written to that file. Otherwise the bytes replace Payload6 in memory.
		/// Every failure becomes error 291, carrying the original exception's message.
		/// </summary>
		public override void OpenSession(string name, int first, int second, int third, ConnectionDescriptor descriptor, ProfileSettings2 settings, ItemList items, string text, int count, string option, string extra)
		{
			try
			{
				object exported = KeyExporter.ExportKey(name, first, Label, second, third, descriptor, settings, items, count, option, extra);
				if (Status == 2)
				{
					FileInputStream output = new FileInputStream(StringDecoder.BytesToUtf8(Payload6));
					output.Write(exported as byte[]);
					output.Close();
				}
				else
				{
					Payload6 = StringDecoder.CloneBytes(exported as byte[]);
				}
			}
			catch (Exception ex)
			{
				throw new AppException(291, AppException.GetMessage(ex));
			}
		}
	}
}

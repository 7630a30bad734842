namespace DataAccess
{
	internal sealed partial class CaldavEventRelay
	{
		/// <summary>
		/// One iCalendar property line, name:value (015's CalDavClient.WriteValueProperty); a
		/// property without a value is left out.
		/// </summary>
		internal static void WriteProperty(ByteBuffer6 builder, string name, string value)
		{
			if (value != null && value.Length > 0)
			{
				builder.AppendText(name + ":" + value + "\r\n");
			}
		}
	}
}

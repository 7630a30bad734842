namespace MelmeTro.core
{
	/// <summary>
	/// Builds a connection string from options (App.Messaging.ConnectionStringWriter): values that
	/// need it are quoted.
	/// </summary>
	public class ConnectionStringBuilder
	{
		private readonly App.Messaging.ConnectionStringWriter writer = new App.Messaging.ConnectionStringWriter();

		public void SetOption(string name, string value)
		{
			writer.AppendKeyValue(name, value);
		}

		public string GetConnectionString()
		{
			return writer.ToConnectionString();
		}
	}
}

namespace MelmeTro.core
{
	/// <summary>
	/// A database a gateway service offers: its name (or alias), the driver that reaches it and the
	/// driver's connection string.
	/// </summary>
	public class SQLBrokerDatabaseInfo
	{
		public string Name;
		public string Alias;
		public string Driver;
		public string ConnectionString;

		/// <summary>
		/// The name clients use: the alias when one is set, otherwise the name.
		/// </summary>
		public string GetValidName()
		{
			return Utilities.IsNullOrEmpty(Alias) ? Name : Alias;
		}
	}
}

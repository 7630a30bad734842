namespace App.Messaging
{
	/// <summary>
	/// Receives the errors an XML writer reports.
	/// </summary>
	internal interface ILogWriter2
	{
		void WriteEntry(int code, string message);
	}
}

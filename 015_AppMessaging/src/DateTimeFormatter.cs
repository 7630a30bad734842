namespace App.Messaging
{
	/// <summary>
	/// A date and time pattern (.NET custom format, e.g. "yyyy/MM/dd HH:mm:ss").
	/// </summary>
	internal sealed class DateTimeFormatter
	{
		private readonly string pattern;

		public DateTimeFormatter(string pattern)
		{
			this.pattern = pattern;
		}
	}
}

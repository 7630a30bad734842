namespace App.Messaging
{
	/// <summary>
	/// Receives the whois client's events: connected (XV), a status line from a source (mf),
	/// disconnected (Xa) and status (Xl).
	/// </summary>
	internal interface IWhoisEvents
	{
		void XV(int code, string text);

		void mf(string source, int code, string text);

		void Xa(int code, string text);

		void Xl(int code, string text);
	}
}

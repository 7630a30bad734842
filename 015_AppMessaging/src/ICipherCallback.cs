namespace App.Messaging
{
	/// <summary>
	/// What SymmetricCipher reports to its owner: status messages and progress.
	/// </summary>
	internal interface ICipherCallback
	{
		void OnMessage(int code, string message);

		void OnProgress(long processed, int percent);
	}
}

namespace App.Messaging
{
	/// <summary>
	/// The events ClientFacade raises to its listener; EventSink takes them under readable names
	/// with empty defaults.
	/// </summary>
	internal interface EventSourceBase
	{
		void qo(int code, string message);

		void qK(int code, string warning);

		void ml(int status);

		void mX(string name);

		void RG(string first, string second, string third, string fourth);

		void qh(int code, string detail);

		void qY(string key, string value);

		void nb(int code, string first, string second);

		void nS(string name, string value, bool flag);

		void b(string first, string second, string third, string fourth, string fifth, bool flag);

		void W(byte[] data, string first, string second, string third, bool[] flags);

		void mJ(string text);

		void mG(int count);

		void nW(string first, int number, string second);

		void Re(int index, long offset, int length, byte[] data);
	}
}

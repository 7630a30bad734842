namespace App.Messaging
{
	/// <summary>
	/// The notifications a publishing component sends; ExtendedEventSink takes them with empty defaults.
	/// </summary>
	internal interface IPublisher
	{
		void PublishTagged(int code, string text);

		void PublishTriple(string source, int code, string text);

		void PublishLabeled(int code, string text);

		void PublishCount(int count);

		void PublishPair(int code, string text);

		void PublishKeys(string first, string second);

		void PublishIndexed(int index, string first, string second);

		void PublishFlags(string name, bool[] flags);

		void PublishSix(string first, string second, string third, string fourth, string fifth, bool flag);

		void PublishBlock(byte[] data, string first, string second, string third, bool[] flags);

		void PublishName(string name);

		void PublishLevel(int level);

		void PublishTriad(string source, int code, string text);

		void PublishTimed(int code, long ticks, int count);
	}
}

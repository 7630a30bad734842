using System;

namespace DataAccess
{
	[Serializable]
	internal sealed class SequenceLabelProvider : BufferedWriter
	{
		public SequenceLabelProvider()
		{
		}

		static SequenceLabelProvider()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override string Describe()
		{
			// The label is decoded on every call rather than cached.
			string msgId = ReturnValueCommand.DecodeTableEntry(1079493980, 12, 7, 8L);

			return msgId as string;
		}
	}
}

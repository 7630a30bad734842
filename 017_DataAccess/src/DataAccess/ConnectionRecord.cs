namespace DataAccess
{
	internal sealed class ConnectionRecord : IIndexedReader, ComparableValue, IBlockPayloadSource, IIndexProvider
	{
		private KeyPair Keys;

		private FormulaAliasRewriter.SubstringContext Context = new FormulaAliasRewriter.SubstringContext();

		public ConnectionRecord(BigNumber a, BigNumber b, ReaderState c, string d)
		{
			Keys = new KeyPair(a, b);
			Context.State = c;
			Context.CutText = d;
		}

		public KeyPair GetIndexedReader()
		{
			return Keys;
		}

		public byte[] GetPayload()
		{
			int curveId = NCryptKeyStore.AlgorithmNameToId(Context.CutText);
			byte[] point = DbSessionWrapper.ModularExponentiate(Keys.GetFirst().ToByteArray(), Keys.GetSecond().ToByteArray(), curveId);
			HeaderWriter writer = new HeaderWriter();
			writer.Label = Context.CutText;
			writer.Payload = point;
			return (byte[])writer.GetBytes();
		}

		public ReaderState GetIndex()
		{
			return Context.State;
		}

		public override bool Equals(object a)
		{
			if (!(a is ConnectionRecord))
			{
				return false;
			}
			ConnectionRecord other = (ConnectionRecord)a;
			if (!CbcCipher.ObjectsEqual<object, object>(Keys.GetFirst(), other.Keys.GetFirst(), 1014, 988))
			{
				return false;
			}
			if (!CbcCipher.ObjectsEqual<object, object>(Keys.GetSecond(), other.Keys.GetSecond(), 866, 840))
			{
				return false;
			}
			return SmpSessionTable.KeysEqual<string, string>(Context.CutText, other.Context.CutText, 'û', '\u0095');
		}
	}
}

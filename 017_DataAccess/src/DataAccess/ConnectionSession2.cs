using System;
namespace DataAccess
{
	/// <summary>
	/// Key parts as big numbers; Connect needs Key plus Salt or Nonce, and fills the Header or
	/// Footer from them.
	/// </summary>
	internal class ConnectionSession2 : SessionBase2
	{
		public BigNumber Key = null;
		public BigNumber Salt = null;
		public BigNumber Nonce = null;
		public BigNumber Tag = null;
		public BigNumber Token = null;
		public BigNumber Digest = null;
		public BigNumber Signature = null;
		public BigNumber Checksum = null;
		public ConnectionSession2()
		{
			base.Version = 1;
		}
		public void Connect(string name)
		{
			if (Key == null)
			{
				throw new AppException(280, ResponseParser.DecodeStringAlternate(6, 333547570, 'h'));
			}
			// Without Salt or Nonce, neither a public nor a private part can be built.
			if (Salt == null && Nonce == null)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517419, '\u000E', 4));
			}
			try
			{
				ExpressionNode node = CreateNode(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675227299), name);
				if (Salt != null)
				{
					Footer = node.ConvertToPair(new PairNode(Key, Salt));
				}
				if (Nonce != null)
				{
					// The full record is built only when Salt, Tag and Token are present;
					// otherwise the private part holds just Key and Nonce.
					if (Salt != null && Tag != null && Token != null)
					{
						// Derived parts are computed only when absent, so values read from the
						// input are kept as they are.
						if (Digest == null)
						{
							Digest = Nonce.Mod(Tag.Subtract(BigNumber.One));
						}
						if (Signature == null)
						{
							Signature = Nonce.Mod(Token.Subtract(BigNumber.One));
						}
						if (Checksum == null)
						{
							Checksum = Token.ModInverse(Tag);
						}
						base.Header = node.ConvertToTuple(new RecordNode(Key, Salt, Nonce, Tag, Token, Digest, Signature, Checksum));
					}
					else
					{
						base.Header = node.ConvertToTuple(new TupleNode(Key, Nonce));
					}
				}
			}
			catch (Exception)
			{
				throw new AppException(280, ReturnValueCommand.DecodeTableEntry(1079439451, 2, 4, 11L));
			}
		}
		public override int GetLevel()
		{
			// Zero when no Key is set.
			return (Key != null) ? Key.BitLength() : 0;
		}
		static ConnectionSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

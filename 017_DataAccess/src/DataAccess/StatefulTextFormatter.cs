/*
 * Renders bytes as mnemonic text into Output, and offers a helper that leaves a read lock only for
 * a matching pair of characters.
 */
namespace DataAccess
{
	using System.Threading;
	
	internal sealed class StatefulTextFormatter : StreamFormatter
	{
		public StatefulTextFormatter()
		{
			this.ConfigureWithFlag(11, 4, false);
			this.Depth = 3;
		}
		
		public override string ToString()
		{
			base.ToString();
			object b = this.Reset();
			for (int i = 0; i < this.GetQuoteString(); i++)
			{
				this.Output.AppendText(ResponseParser.DecodeStringAlternate(2, 333517660, 'K'));
				this.Output.AppendText(CryptoHelpers2.LookupMnemonic((b as byte[])[i]));
			}
			return this.Output.GetText() as string;
		}

		static StatefulTextFormatter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void ReleaseReadLock<T0>(T0 t, char c, char d) where T0 : ReaderWriterLockSlim
		{
			int i = 0;
			// Because i is zero, this releases only when d XOR c equals 96; for example, c=1 and
			// d=97 give 96-96=0, while any other pair does nothing.
			switch (((d ^ c) - 96 ^ i))
			{
			case 0:
				t.ExitReadLock();
				break;
			}
		}
	}
}

/*
 * Produces compressed output through Read using a state field chz. The first call writes a
 * two-byte header built from windowBits and memLevel into the bit writer chy and creates a
 * BTreeCore with the same settings. Later calls run one engine step and copy the output into the
 * caller's buffer.
 */
namespace DataAccess
{
	using System;

	internal sealed class CompressingStream : ByteStreamBase
	{
		private int windowBits;

		private int memLevel;

		private BTreeCore deflater;

		static CompressingStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// chz starts at 0, so the first Read writes the header before any engine step runs.
		/// </summary>
		public CompressingStream(int windowBits, int memLevel)
		{
			cia = false;
			this.windowBits = windowBits;
			this.memLevel = memLevel;
			chy = new BitWriter();
			chz = 0;
			Ⴄ = 0L;
			Ⴐ = new byte[65535];
			Ⴀ = 0;
			this.Ⴃ = 0;
			this.ႰႤႣ();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result;
			try
			{
				if (chz == 0)
				{
					// windowBits - 1 is ORed with memLevel - 1 shifted left by 4, then masked to
					// 16 bits. For windowBits 15 and memLevel 8 this gives 14 | 112 = 126, written
					// as byte 126 and then byte 0, low byte first.
					int header = 65535 & ((windowBits - 1) | ((memLevel - 1) << 4));
					chy.ႨႭ(header & 255, 8);
					chy.ႨႭ((header >> 8) & 255, 8);
					deflater = new BTreeCore(windowBits, memLevel);
					// A false result throws before chz leaves 0, so a later Read repeats the whole
					// setup.
					if (!deflater.ShouldFlush(0L))
					{
						throw new ProtocolException(153, ResponseParser.DecodeStringFromTable(4, 851931907, '\u00E7'));
					}
					chz = 3;
				}
				switch (chz)
				{
				case 3:
				{
					cia = true;
					int status = deflater.DecodeSymbol(new BTreeCore.ValueReader(this), chy);
					result = ႣႨ(buffer, offset, count);
					// Status 1 moves to state 2, where reads only copy out what chy already holds.
					if (status == 1)
					{
						chz = 2;
					}
					break;
				}
				case 1:
				{
					// cia is set only by a state-3 step, and that step always follows the header
					// write. The header is added here only when no such step has run.
					if (!cia)
					{
						int header = 65535 & ((windowBits - 1) | ((memLevel - 1) << 4));
						chy.ႨႭ(header & 255, 8);
						chy.ႨႭ((header >> 8) & 255, 8);
					}
					if (deflater == null)
					{
						deflater = new BTreeCore(windowBits, memLevel);
						if (!deflater.ShouldFlush(0L))
						{
							throw new ProtocolException(153, ResponseParser.DecodeStringFromTable(1, 851931910, '\u00C1'));
						}
					}
					deflater.DecodeSymbol(new BTreeCore.ValueReader(), chy);
					result = ႣႨ(buffer, offset, count);
					chz = 2;
					cia = false;
					break;
				}
				case 2:
					result = ႣႨ(buffer, offset, count);
					break;
				default:
					result = 0;
					break;
				}
			}
			catch (Exception)
			{
				// Every failure is replaced by code 101, including the code-153 exceptions thrown
				// inside the try, so callers never see the original exception.
				throw new ProtocolException(101, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEDSAEvents), 1, 1094133280));
			}
			return result;
		}
	}
}

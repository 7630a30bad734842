/*
 * Decodes input as a state machine over the inherited blockState. State 0 reads a 16-bit header
 * and builds the decoder, state 1 decodes matches into the window, and state 7 is finished.
 * OnUnexpectedEnd switches to state 14, which rewinds the decoder for one last pass. DecodeStep
 * returns true only on the step that moves into state 7.
 */
using System;

namespace DataAccess
{
	internal sealed class RangeReader : App.Messaging.Inflater
	{
		private BTreeCore decoder;

		private ConversionException.LongState lengthState;

		public RangeReader(long length)
		{
			lengthState = new ConversionException.LongState();
			long initial = 0L;
			// The zero written here is replaced at once, so Value ends equal to length.
			lengthState.Value = initial;
			long total = length;
			lengthState.Value = total;
		}

		static RangeReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal override bool DecodeStep()
		{
			try
			{
				while (true)
				{
					switch (blockState)
					{
					case 0:
					{
						int header = bitReader.ReadBits(16);
						if (header == -1)
						{
							return false;
						}
						// For example, header 0x0123 gives windowBits 3 + 1 = 4 and tableSize 0x12
						// + 1 = 19.
						int windowBits = (header & 15) + 1;
						int tableSize = ((header >> 4) & 255) + 1;
						if (windowBits < 2 || windowBits > 16)
						{
							throw new ProtocolException(101, ResponseParser.DecodeStringFromTable(6, 851931898, '\u009E'));
						}
						if (tableSize < 1 || tableSize > 256)
						{
							throw new ProtocolException(101, MelmeTro.core.ConnectionOption.DecodeString(15, 1116060955, 7));
						}
						decoder = new BTreeCore(windowBits, tableSize);
						// ShouldFlush gets the stored length less 2, and a false result fails with
						// code 153.
						if (!decoder.ShouldFlush(lengthState.Value - 2L))
						{
							throw new ProtocolException(153, ResponseParser.DecodeStringFromTable(7, 851931904, '"'));
						}
						blockState = 1;
						break;
					}
					case 1:
						switch (decoder.DecodeMatch(bitReader, window))
						{
						case 0:
							return false;
						case 1:
							blockState = 7;
							return true;
						case 2:
							throw new ProtocolException(130, MelmeTro.core.ConnectionOption.DecodeString(5, 1116060909, 1));
						default:
							return false;
						}
					case 7:
						return false;
					case 14:
						decoder.SetPosition(0);
						decoder.DecodeMatch(bitReader, window);
						blockState = 7;
						return true;
					default:
						throw new ProtocolException(199, ResponseParser.DecodeStringFromTable(5, 851931943, '\u009E'));
					}
				}
			}
			catch (ProtocolException ex)
			{
				// Code 130, raised when DecodeMatch returns 2, ends the step with false here,
				// while any other protocol code propagates.
				if (ex.GetCode() != 130)
				{
					throw;
				}
				return false;
			}
			catch (Exception)
			{
				// Any other failure is rethrown as a ProtocolException with code 101.
				throw new ProtocolException(101, MelmeTro.Formatters.toitalic.DecodeString(991515712, '\u0091', 7));
			}
		}

		public override void OnUnexpectedEnd()
		{
			blockState = 14;
		}

		internal static double Evaluate(double value, char key, int salt)
		{
			// For example, salt 20 and key 2 give 20 ^ 2 = 22, which selects case 0 and
			// Math.Floor. A result of 23 selects Math.Sin, and any other value is returned
			// unchanged.
			switch ((salt ^ key) - 22)
			{
			case 0:
				return Math.Floor(value);
			case 1:
				return Math.Sin(value);
			default:
				return value;
			}
		}
	}
}

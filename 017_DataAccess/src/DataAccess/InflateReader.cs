/*
 * Copies bytes from a stream reader, built over the inherited bit reader and the context from
 * SetInput, into the base class's output window. DecodeStep keeps its progress in blockState and
 * creates the readers on the first call that finds input bytes. SetInput must run before that
 * call, because the context is captured only then.
 */
namespace DataAccess
{
	using System;
	using DataAccess;
	internal sealed class InflateReader : App.Messaging.Inflater
	{
		private ClientContext input;

		private ObjectStack.Frame frame;

		public InflateReader()
			:
			base()
		{
			frame = new ObjectStack.Frame();
			frame.waitHelper = null;
			input = null;
			frame.streamReader = null;
		}

		protected internal override bool DecodeStep()
		{
			try
			{
				// The state value runs 0 (not started), then 1 (decoding), then 7 (finished).
				// OnUnexpectedEnd (the end of the input) sets 14, which reports finished once and then moves to 7.
				switch (blockState)
				{
					case 0:
						// Until at least one byte is available nothing is built, and false asks
						// the caller to retry later.
						if (bitReader.RemainingBytes() < 1)
						{
							return false;
						}

						frame.streamReader = new ItemStreamReader(bitReader, input);
						frame.waitHelper = new WaitHelper((MelmeTro.core.j2cs.CoreStream)frame.streamReader);
						frame.waitHelper.ႠႷ();
						blockState = 1;
						break;
					case 1:
						break;
					case 7:
						return false;
					case 14:
						blockState = 7;
						return true;
					default:
						throw new ProtocolException(199, ResponseParser.DecodeStringFromTable(1, 851931939, '\u0013'));
				}

				// False means the window filled and more calls are needed; true is returned only
				// at end of stream.
				while (window.Available() > 0)
				{
					int value = frame.waitHelper.Read();
					if (value == -1)
					{
						blockState = 7;
						return true;
					}

					window.PutByte(value);
				}

				return false;
			}
			catch (ProtocolException ex)
			{
				// Code 130 counts as no progress; other protocol errors propagate, and any other
				// exception is rewrapped with code 104.
				if (ex.GetCode() != 130)
				{
					throw;
				}

				return false;
			}
			catch (Exception)
			{
				throw new ProtocolException(104, MelmeTro.Formatters.toitalic.Ⴃ(991515713, '>', 6));
			}
		}

		public override void OnUnexpectedEnd()
		{
			blockState = 14;
		}

		public void SetInput(ClientContext context)
		{
			input = context;
		}

		static InflateReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

/*
 * Runs a state machine held in base.Ⴗ. In state 0 it needs fiq.ႠႣ() to be at least 1, wraps fiq in
 * a ChecksumReader and PageConnection, and moves to state 1. State 1 pumps bytes from that
 * connection into this.Ⴃ while Ⴃ.ႠႰ() is positive, then moves to 7. State 7 returns false, and
 * Reset sets 14, which the next call turns into 7 and returns true.
 */
using System;

namespace DataAccess
{
	internal sealed class ResultReader : SessionState3
	{
		private ChecksumReader checksumReader;
		private ProviderOptions2.ProviderSettings settings;

		static ResultReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ResultReader()
		{
			settings = new ProviderOptions2.ProviderSettings();
			this.settings.Primary = null;
			this.settings.Secondary = null;
			checksumReader = null;
		}

		protected internal override bool TryReadRecords()
		{
			try
			{
				int state = base.Ⴗ;
				if (state == 0)
				{
					if (fiq.ႠႣ() < 1)
					{
						return false;
					}

					// settings.Secondary is read here, so SetCallback only takes effect if called
					// before the first state-0 call.
					checksumReader = new ChecksumReader(fiq, settings.Secondary);
					settings.Primary = new PageConnection(checksumReader);
					settings.Primary.GetResult();
					base.Ⴗ = 1;
				}
				else if (state != 1)
				{
					if (state == 7)
					{
						return false;
					}

					if (state == 14)
					{
						base.Ⴗ = 7;
						return true;
					}

					// Any other state value fails with code 199.
					throw new AppException(199, ResponseParser.DecodeStringFromTable(6, 851931940, '¦'));
				}

				while (this.Ⴃ.ႠႰ() > 0)
				{
					int nMessageType = settings.Primary.ReadByte();

					if (nMessageType == -1)
					{
						base.Ⴗ = 7;
						return true;
					}

					this.Ⴃ.ႠႣ(nMessageType);
				}

				base.Ⴗ = 7;
				return true;
			}
			catch (AppException exception)
			{
				// Code 130 turns into a false return; other AppExceptions are rethrown, and other
				// exceptions are wrapped with code 104.
				if (exception.GetCode() != 130)
				{
					throw;
				}

				return false;
			}
			catch (Exception)
			{
				throw new AppException(104, MelmeTro.Formatters.toitalic.Ⴃ(991515713, 'u', 6));
			}
		}

		public override void Reset()
		{
			base.Ⴗ = 14;
		}

		public void SetCallback(OutputStream stream)
		{
			this.settings.Secondary = stream;
		}

#region local class

		internal sealed class ProcessingContext
		{
			internal DataSourceConnection Connection;
			internal MelmeTro.core.DataModelBase Model;
		}
 #endregion   local class
	}
}

/*
 * Wraps a byte stream so that bytes read through it are also appended to a log under one name,
 * after an optional header written once during construction. Availability and closing pass
 * straight to the inner stream. Logging happens only after a read returns data, and only while the
 * logger is set and reports logging enabled.
 */
using execmodel;
using static execmodel.BaseValue;

namespace DataAccess
{
	#region Slimrec
	internal sealed class LoggingStream : ByteStream
	{
		private ByteStream inner;
		private SqliteBuilder.LoggerState state;

		public LoggingStream(ByteStream _stream, nsoftware.core.ICMSLogger _logger, string _logname, string _headercomment)
		{
			// This default name is replaced below by the given log name, or by a fallback when
			// that is null.
			state.Name = ResponseParser.Encode(7, 333513045, 'w'); //Default
			state.Logger = null;
			inner = _stream;
			state.Logger = _logger;
			if (_logname == null)
			{
				_logname = ResponseParser.Encode(2, 333513040, 'È');
			}
			state.Name = _logname;
			// Runs last because WriteHeader needs both the logger and the name set.
			this.WriteHeader(_headercomment);
		}

		public override int Available()
		{
			int result = inner.Available();
			return result;
		}

		public override int ReadByte()
		{
			int value = inner.ReadByte();
			// A result of -1 means end of stream, so nothing is logged.
			if (value != -1)
			{
				byte[] array = new byte[1];
				array[0] = (byte)(value & 255);
				this.LogData(array, 0, 1);
			}
			return value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Only the bytes actually read are logged, which may be fewer than requested; a zero
			// count logs nothing.
			count = inner.Read(buffer, offset, count);
			if (count > 0)
			{
				this.LogData(buffer, offset, count);
			}
			return count;
		}

		public override void CloseStream()
		{
			inner.CloseStream();
		}

		private void WriteHeader(string header)
		{
			if (this.state.Logger == null || !this.state.Logger.GetCMSLogEnabled())
			{
				return;
			}
			if (header == null || execmodel.ExistsExecutor.ParseOrLength<string>(header, 'π', 'ϴ') == 0)
			{
				return;
			}
			// Unless the header matches the first pattern, one of two suffixes is appended, chosen
			// by the second match.
			if (!StringMatcher3.Matches<string, string>(header, ReturnValueCommand.CreateSized(1079440682, 16, 7, 12L), 'Ŝ', 'Ľ'))
			{
				if (!StringMatcher3.Matches<string, string>(header, DaemonDataSourceFactory.ResolveName(')', 5, 1485138187, typeof(DoubleOperandBase)), 'ɤ', 'ȅ'))
				{
					header = QueryPreparationStatement.ConcatenateValues<string, string>(header, ReturnValueCommand.CreateSized(1079440687, 3, 2, 1L), 221, 203);
				}
				else
				{
					header = QueryPreparationStatement.ConcatenateValues<string, string>(header, DaemonDataSourceFactory.ResolveName('\u008C', 3, 1485138189, typeof(ႷႥႠႣ)), 589, 603);
				}
			}
			object obj = StringDecoder.GetBytes(header);
			this.state.Logger.AppendCMSLog(this.state.Name, (byte[])obj, 0, ((byte[])obj).Length);
		}

		private void LogData(byte[] buffer, int offset, int count)
		{
			if (this.state.Logger == null || !this.state.Logger.GetCMSLogEnabled())
			{
				return;
			}
			this.state.Logger.AppendCMSLog(this.state.Name, buffer, offset, count);
		}

		static LoggingStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
	#endregion
}

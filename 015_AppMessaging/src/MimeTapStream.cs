using System;

namespace App.Messaging
{
	/// <summary>
	/// This class passes on all data that is read from the
	/// underlying <see cref="ByteStream" /> and
	/// sends it to the <see cref="DigestSink" /> instance.
	/// </summary>
	sealed class MimeTapStream : ByteStream
	{
		/// <summary>
		/// Object that logs the data.
		/// </summary>
		private DigestSink sink;
		/// <summary>
		/// Where the data is being read from.
		/// </summary>
		private ByteStream inner;
		/// <summary>
		/// Label used when logging the data.
		/// </summary>
		private string label = "";

		/// <summary>
		/// Create a <see cref="MimeTapStream" /> instance.
		/// </summary>
		/// <param name="streamProcesser">
		/// Stream to read data from.
		/// </param>
		/// <param name="exchanges">
		/// Object that logs the data.
		/// </param>
		/// <param name="logFileProp">
		/// Label that should be used when data is logged.
		/// </param>
		/// <param name="data">
		/// Header text to log before any data from the stream.
		/// </param>
		public MimeTapStream(ByteStream streamProcesser, DigestSink exchanges,
			string logFileProp, string data) {
			this.inner = streamProcesser;
			this.sink = exchanges;

			if ( null == logFileProp )
				logFileProp = "";
			this.label = logFileProp;
			LogHeader( data );
		}

		/// <summary>
		/// Get the amount of data available from the underlying stream.
		/// </summary>
		/// <returns>The amount of data available.</returns>
		public override int Available() {
			return inner.Available();
		}

		/// <summary>
		/// Read a single byte and log it.
		/// </summary>
		/// <returns>The byte read, or -1 at the end of the stream.</returns>
		public override int ReadByte() {
			int retVal = inner.ReadByte();
			if ( retVal != -1 ) {
				byte[] positionBytes = new byte[]
					{(byte)(retVal & 0xFF)};
				LogBytes(positionBytes, 0, 1);
			}
			return retVal;
		}

		/// <summary>
		/// Read data from the underlying stream and log it.
		/// </summary>
		/// <param name="buffer">
		/// Buffer to read data into.
		/// </param>
		/// <param name="offset">
		/// Offset in <paramref name="buffer" /> to start writing the
		/// read data.
		/// </param>
		/// <param name="count">
		/// Maximum amount of data to read.
		/// </param>
		/// <returns>Amount of data read.</returns>
		public override int Read(byte[] buffer, int offset, int count) {
			count = inner.Read(buffer, offset, count);
			if (count > 0 ) {
				LogBytes(buffer, offset, count);
			}
			return count;
		}

		/// <summary>
		/// Close the underlying stream.
		/// </summary>
		public override void Close() {
			inner.Close();
		}

		/// <summary>
		/// Write header text to the log.
		/// </summary>
		/// <param name="data">Header text.</param>
		private void LogHeader(string data) {
			if ( sink != null && sink.I() ) {
				// Nothing to log.
				if ( data == null || data.Length == 0 )
					return;

				// Make sure that there are two \r\n's at the end of the
				// buffer.
				if ( !data.EndsWith("\r\n\r\n") ) {
					if ( data.EndsWith("\r\n") )
						data = data + "\r\n";
					else
						data = data + "\r\n\r\n";
				}
				byte[] buf = StringUtil2.GetLatin1Bytes(data);
				sink.v( label, buf, 0, buf.Length );
			}
		}

		/// <summary>
		/// Log data.
		/// </summary>
		/// <param name="buffer">Data to log.</param>
		/// <param name="offset">
		/// Offset in <paramref name="buffer" /> to start reading in
		/// data.
		/// </param>
		/// <param name="count">
		/// Amount of data at <paramref name="buffer" /> to read in.
		/// </param>
		private void LogBytes(byte[] buffer, int offset, int count) {
			if ( sink != null && sink.I() ) {
				sink.v(label, buffer, offset, count);
			}
		}
	}
}

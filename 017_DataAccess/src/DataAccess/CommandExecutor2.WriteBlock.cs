/*
 * Handles each block of bytes that arrives on the channel as a state machine driven by Phase and
 * transferState.Ⴐ. In Phase 1, each nonempty block is a header line, and an empty block ends the
 * headers. At that point the status read from AccountId decides whether a body follows and whether
 * it is buffered into cbe (BufferSize5 1) or written out (BufferSize5 2). In Phase 2, blocks are
 * size lines when Ⴐ is 2, name/value lines when Ⴐ is 4, and otherwise body data that is
 * decompressed and counted in Ⴄ; other phases ignore input.
 */
using System;

namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		public override void WriteBlock(byte[] data, bool isLine)
		{
			// When both the remote directory and the file name match fixed values, the whole block
			// goes to transferState.ႷႳ and none of the phase logic runs.
			if (SmpSessionTable.KeysEqual<string, string>(this.RemoteDirectory, ResponseParser.DecodeStringFromTable(2, 851953135, 'Á'), 'Ⱦ', 'ɐ')
				&& SmpSessionTable.KeysEqual<string, string>(this.RemoteFileName, ResponseParser.DecodeStringFromTable(2, 851953135, 'û'), '\u009D', 'ó'))
			{
				this.transferState.ႷႳ.ႥႥ(data, isLine);
				return;
			}
			if (this.Phase == 1)
			{
				if (data.Length > 0)
				{
					// The raw bytes are appended with CrLf to transferState.ႷႨ before decoding, so
					// that copy keeps the original line bytes.
					this.transferState.ႷႨ.ႠႳ(data).ႠႤ(DeferredResult.CrLf);
					string headerLine = ByteConverter.DecodeFullText(data);
					string headerName = HeaderParser2.ExtractHeaderName(headerLine);
					string headerValue = HeaderParser2.ExtractHeaderValue(headerLine);
					this.LogInfo(headerLine, DaemonDataSourceFactory.ResolveName('\u0089', 8, 1485143221, typeof(TDS.Core.TDS_ReturnStatus)));
					this.ႠႭ(headerName, headerValue);
					return;
				}
				try
				{
					// proceed turns false only when AccountId is nonempty and its next value
					// matches the first string but not the second; the state is then reset and no
					// body is read.
					bool proceed = true;
					if (execmodel.ExistsExecutor.ParseOrLength<string>(this.AccountId, 'Ȃ', 'ȶ') != 0
						&& StringMatcher3.Matches<string, string>(this.ReadNextValue(this.AccountId), ResponseParser.DecodeStringFromTable(8, 851953113, '}'), 'ʴ', '˔'))
					{
						proceed = StringMatcher3.Matches<string, string>(this.ReadNextValue(this.AccountId), StringResolver.DecodeString(11L, null, 994095048, 0), 'P', '0');
					}
					if (!proceed)
					{
						this.transferState.Ⴐ = 0;
						this.Phase = 0;
						this.ႥႰႭ(false);
						return;
					}
				}
				catch (ProtocolException ex)
				{
					// A ProtocolException here is only reported, and processing falls through to
					// the status check.
					this.ReportError(ex);
				}
				int statusCode = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(this.ReadNextValue(this.AccountId), 859, 795), 'y', 'L');
				// A true IsReady4 (status 401 or 407) suppresses every later OnDataBlock call for
				// this body.
				this.IsReady4 = statusCode == 401 || statusCode == 407;
				bool hasBody;
				// When Ⴐ is 1 and the remaining count Ⴗ is zero, the body is treated as empty
				// whatever the status.
				if (this.transferState.Ⴐ == 1 && this.transferState.Ⴗ == 0L)
				{
					hasBody = false;
				}
				else
				{
					hasBody = statusCode != 204 && statusCode != 304 && statusCode != 101;
				}
				if (!hasBody)
				{
					this.Phase = 3;
					this.SeekTo(true, 0L);
					return;
				}
				this.Phase = 2;
				// The output mode is chosen only when transferState.Ⴃ is empty. Mode 2 needs
				// UpdateTimeout to return true and either status 200, 201 or 206 or a nonempty ႷႣ;
				// every other case uses mode 1.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(this.transferState.Ⴃ, 'ʉ', 'ʽ') == 0)
				{
					bool streamed = base.UpdateTimeout();
					bool accepted = statusCode == 200 || statusCode == 201 || statusCode == 206
						|| execmodel.ExistsExecutor.ParseOrLength<string>(this.ႷႣ, 'ķ', 'ă') != 0;
					if (!accepted)
					{
						streamed = false;
					}
					if (!streamed)
					{
						this.BufferSize5 = 1;
					}
					else
					{
						this.BufferSize5 = 2;
						if (execmodel.ExistsExecutor.ParseOrLength<string>(base.SourceName, 'ǣ', 'Ǘ') != 0)
						{
							try
							{
								// If reading the file length fails, the failure is captured and
								// reported, but mode 2 stays selected.
								this.SetPosition5(this.GetFileLength());
							}
							catch (ProtocolException ex)
							{
								this.CaptureException(ex);
								this.ReportError(ex);
							}
						}
					}
					this.OnProgress(1);
				}
				// When Ⴐ is 2, no read is requested here; the first size line must be handled
				// before that.
				if (this.transferState.Ⴐ == 2)
				{
					return;
				}
				// When Ⴐ is 1, the request is capped by Ⴗ. For example, Ⴗ 100 with ႰႣႭ() 4096
				// requests 100 bytes; otherwise ႰႣႭ() is requested.
				if (this.transferState.Ⴐ == 1 && this.transferState.Ⴗ < this.ႰႣႭ())
				{
					this.SeekTo(false, this.transferState.Ⴗ);
				}
				else
				{
					this.SeekTo(false, (long)this.ႰႣႭ());
				}
				return;
			}
			if (this.Phase != 2)
			{
				return;
			}
			if (this.transferState.Ⴐ == 2 && isLine)
			{
				if (data.Length <= 0)
				{
					return;
				}
				try
				{
					string sizeLine = EvdeFen.Functions.UPPER.TrimText<string>(ByteConverter.DecodeFullText(data), 398, 462);
					if (this.cbi >= 3)
					{
						this.LogInfo(sizeLine, ResponseParser.DecodeStringAlternate(7, 333550995, 'í'));
					}
					// Text from the separator onward is dropped, but only when the separator lies
					// past the start of the line.
					int separator = IndexEncoder.IndexOfSequence<string, string>(sizeLine, ReturnValueCommand.DecodeTableEntry(1079453877, 4, 4, 10L), 424, 439);
					if (separator > 0)
					{
						sizeLine = MelmeTro.core.j2cs.Converter.GetSubstring(sizeLine, 0, separator);
					}
					this.transferState.Ⴗ = this.RunStatement(sizeLine, 16);
					// A nonzero count moves Ⴐ to 3 and requests that many bytes; zero moves Ⴐ to
					// 4, where later lines are parsed as name/value pairs.
					if (this.transferState.Ⴗ != 0L)
					{
						this.transferState.Ⴐ = 3;
						this.SeekTo(false, this.transferState.Ⴗ);
					}
					else
					{
						this.transferState.Ⴐ = 4;
					}
				}
				catch (ProtocolException ex)
				{
					try
					{
						// A failure of ႨႰ is ignored so that the original exception is the one
						// captured.
						this.ႨႰ(false, false);
					}
					catch (ProtocolException)
					{
					}
					this.CaptureException(ex);
				}
				return;
			}
			if (this.transferState.Ⴐ == 4)
			{
				if (data.Length <= 0)
				{
					this.Phase = 3;
					return;
				}
				this.transferState.ႷႨ.ႠႳ(data).ႠႤ(DeferredResult.CrLf);
				string trailerLine = ByteConverter.DecodeFullText(data);
				string trailerName = HeaderParser2.ExtractHeaderName(trailerLine);
				string trailerValue = HeaderParser2.ExtractHeaderValue(trailerLine);
				this.LogInfo(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991515859, 'Í', 7), trailerLine, 496, 486), DaemonDataSourceFactory.ResolveName('I', 5, 1485143224, typeof(ErrorResponseTask)));
				if (execmodel.ExistsExecutor.ParseOrLength<string>(this.transferState.Ⴃ, '\u001F', '+') == 0)
				{
					this.ႨႷ(trailerName, trailerValue);
				}
				return;
			}
			// With a nonempty Ⴃ, body bytes are only counted in Ⴄ and then discarded.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(this.transferState.Ⴃ, '͘', 'ͬ') != 0)
			{
				this.transferState.Ⴄ += data.Length;
				this.ReleaseBuffers();
				return;
			}
			int length = data.Length;
			if (this.transferState.Ⴐ == 3 || this.transferState.Ⴐ == 1)
			{
				length = (int)ArchiveHeader.MinimumLength(length, this.transferState.Ⴗ, 665, 703);
				this.transferState.Ⴗ -= length;
			}
			bool[] decoded = new bool[] { true };
			// received keeps the count from before decompression, which is what Ⴄ advances by;
			// length is recomputed from the decompressed data.
			int received = length;
			data = this.Decompress(data, decoded);
			// When decoded[0] is left false, buffers are released and nothing is written or
			// counted.
			if (!decoded[0])
			{
				this.ReleaseBuffers();
				return;
			}
			length = data.Length;
			if (this.BufferSize5 == 1 && this.TotalLength > 0L)
			{
				length = TableBuilder.ComputeSlot(length, (int)(this.TotalLength - this.transferState.Ⴄ), 256, 'š');
			}
			this.transferState.Ⴄ += received;
			if (this.cbi >= 3)
			{
				this.LogInfo(ByteConverter.ႠႼ(data), ResponseParser.DecodeStringAlternate(6, 333550994, 'Á'));
			}
			if (this.BufferSize5 == 1)
			{
				if (length > 0)
				{
					// Mode 1 appends to cbe, while mode 2 writes through WriteWithTrailer and
					// notifies with EmptyBytes in place of the data.
					this.cbe.AddBytes(data, 0, length);
				}
				if (!this.IsReady4)
				{
					this.OnDataBlock(1, this.transferState.Ⴄ, data);
				}
			}
			else if (this.BufferSize5 == 2)
			{
				try
				{
					this.WriteWithTrailer(data, 0, length, DeferredResult.EmptyBytes);
					if (!this.IsReady4)
					{
						this.OnDataBlock(1, this.transferState.Ⴄ, DeferredResult.EmptyBytes);
					}
				}
				catch (ProtocolException ex)
				{
					// Setting BufferSize5 to 0 after a write failure makes later blocks skip both
					// output branches.
					this.BufferSize5 = 0;
					this.CaptureException(ex);
					this.ReportError(ex);
				}
			}
			this.ReleaseBuffers();
		}
	}
}

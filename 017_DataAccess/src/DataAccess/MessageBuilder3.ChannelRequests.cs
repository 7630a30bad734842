using System;
using System.Linq;
using System.Windows.Forms;

namespace DataAccess
{
	internal partial class MessageBuilder3 : ChannelStream
	{
		#region Protected Methods

		protected internal void SendMessage(StreamBuffer channel, string terminalType, int width, int height, bool inPixels, string terminalModes)
		{
			// The log lines call this value the channel id; it comes from GetLength, while the
			// packet addresses the channel by GetMode.
			int channelId = channel.GetLength();

			Log(ArrayJoiner.JoinValues(new object[] { ReturnValueCommand.DecodeTableEntry(1079320150, 10, 0, 8L), terminalType, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'G', 279020488), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(MetadataProvider), 8, 1094165776) }, 'ʕ', '˿'));

			ByteBuffer3 packet = ChannelStream.CreatePacket(98);
			packet.WriteInt32(channel.GetMode());
			packet.WriteString(StringResolver.DecodeString(10L, null, 994101403, 7));
			packet.WriteBool(true);
			packet.WriteString(terminalType);
			// When inPixels is set, the character fields go as 0 and the size goes in the pixel
			// fields. Without it, the reverse holds. For example, 80x24 in characters is sent as
			// 80, 24, 0, 0.
			packet.WriteInt32(inPixels ? 0 : width);
			packet.WriteInt32(inPixels ? 0 : height);
			packet.WriteInt32(inPixels ? width : 0);
			packet.WriteInt32(inPixels ? height : 0);
			// Terminal modes go as one length-prefixed blob after the four size fields, so the
			// field order here must not change.
			packet.WriteBlob(StringDecoder.EncodeDefault(terminalModes));

			// This waits for a reply whose type is 99 or 100; 100 is treated as refusal and
			// becomes AppException 1033.
			ByteBuffer3 reply = TransformBytes(packet, new byte[2] { 99, 100 });
			if (ChannelStream.ReadStatusCode(reply) == 100)
			{
				string message = ArrayJoiner.JoinValues(new object[] { TDS.Core.TDS_Token.DecodeCachedString(typeof(TokenTypeB), 5, 1094155665), terminalType, MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u001E', 279020481), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxFreeMem), 4, 1094165788) }, 'Ȇ', 'ɬ');
				throw new AppException(1033, message);
			}
			else
			{
				Log(string.Concat(new object[] { StringResolver.DecodeString(4L, null, 994101392, 6), terminalType, MelmeTro.core.MIMEPart.DecodeString(null, 2, '/', 279020491), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(ChunkReader), 2, 1094165786) }));
			}
		}

		/// <summary>
		/// The size is sent like the pty request, but with the want-reply flag false and no reply
		/// awaited, so a refused resize is never reported.
		/// </summary>
		protected internal void ConfigTable(StreamBuffer channel, int width, int height, bool inPixels)
		{
			int channelId = channel.GetLength();

			Log(SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringAlternate(5, 333566945, 'ã'), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.ETripleDES), 8, 1094165776), 438, 417));

			ByteBuffer3 packet = ChannelStream.CreatePacket(98);
			packet.WriteInt32(channel.GetMode());
			packet.WriteString(MelmeTro.core.ConnectionOption.DecodeString(height, 1116074947, 0));
			// This is false because the packet is sent with SendPacket below rather than
			// TransformBytes, so there is no reply to read.
			packet.WriteBool(false);
			packet.WriteInt32(inPixels ? 0 : width);
			packet.WriteInt32(inPixels ? 0 : height);
			packet.WriteInt32(inPixels ? width : 0);
			packet.WriteInt32(inPixels ? height : 0);

			SendPacket(packet);
			Log(SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(9L, null, 994101433, 4), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyMaterial4), 6, 1094165790), 680, 703));
		}

		protected internal void SendAttachment(StreamBuffer channel, string requestType, string command)
		{
			string description = ResponseParser.DecodeStringAlternate(2, 333513040, '\u001E');

			// The command is folded into the logged description only for the one request type
			// compared here, and only when the command is non-empty.
			if (StringDecoder.EqualsIgnoreCase(requestType, MelmeTro.core.ConnectionOption.DecodeString(15, 1116074995, 0))
				&& command != null
				&& execmodel.ExistsExecutor.GetLength<string>(command, '·', 'γ') > 0)
			{
				description = ConditionNormalizer2.ConcatOrReplace<string, string, string>(description, command, ReturnValueCommand.DecodeTableEntry(1079453761, 31, 6, 8L), 'α', 987);
			}

			description = QueryPreparationStatement.ConcatenateValues<string, string>(description, requestType, 146, 132);
			int channelId = channel.GetLength();

			Log(ArrayJoiner.JoinValues(new object[] { nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675196053), description, MelmeTro.core.ConnectionOption.DecodeString(14, 1116074983, 0), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.FileOps.ListDir), 2, 1094165786) }, '˩', 'ʃ'));

			ByteBuffer3 packet = ChannelStream.CreatePacket(98);
			packet.WriteInt32(channel.GetMode());
			packet.WriteString(requestType);
			packet.WriteBool(true);

			// A null or empty command adds no fields to the packet, so a request without an
			// argument carries only the channel, type and flag.
			if (command != null && execmodel.ExistsExecutor.GetLength<string>(command, 'ō', 'Ź') > 0)
			{
				packet.WriteStrings(command, GetServerName());
			}

			ByteBuffer3 reply = TransformBytes(packet, new byte[2] { 99, 100 });
			if (ChannelStream.ReadStatusCode(reply) == 100)
			{
				string message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.DecodeString(991480214, '\u0096', 0), description, TDS.Core.TDS_Token.DecodeCachedString(typeof(ShellChannel2), 4, 1094186473), '˞', 692);
				throw new AppException(1033, message);
			}
			else
			{
				Log(string.Concat(new object[] { MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Ó', 279020497), description, MelmeTro.core.ConnectionOption.DecodeString(5, 1116074980, 3), channelId, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEMXEvents), 8, 1094165776) }));
			}
		}

		protected internal override bool ProcessRequest(ByteBuffer3 packet)
		{
			// Until state is 4, every packet is handled by TryReadPacket; the message types below
			// are recognised only after that.
			if (state != 4)
			{
				return TryReadPacket(packet);
			}

			int messageType = ChannelStream.ReadStatusCode(packet);

			switch (messageType)
			{
				// Type 53 is logged and consumed; the true return stops the base class from
				// handling it again.
				case 53:
					Log(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(7, 1116074005, 1), packet.ReadEncodedString(DaemonDataSourceFactory.ResolveName('\u0097', 4, 1485140387, typeof(EvdeFen.Functions.MOD))), 520, 542));
					return true;
				case 64:
					// Type 64 carries two integers and a string, read in that order and reported
					// through FireError 1032 rather than thrown.
					object[] parts = new object[6];
					parts[0] = ReturnValueCommand.DecodeTableEntry(1079457839, 16, 2, 11L);
					parts[1] = packet.ReadInt32();
					parts[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(StringConverter2), 2, 1094158636);
					parts[3] = packet.ReadInt32();
					parts[4] = MelmeTro.core.ConnectionOption.DecodeString(5, 1116027230, 1);
					parts[5] = packet.ReadEncodedString(DaemonDataSourceFactory.ResolveName('\u0008', 7, 1485140384, typeof(IntFieldSerializer)));
					FireError(1032, ArrayJoiner.JoinValues(parts, 'Ζ', 'ϼ'));
					return true;
				default:
					return base.ProcessRequest(packet);
			}
		}

		protected internal byte[] ExtractPayload(string keyText, string[] keyType)
		{
			byte[] result;

			try
			{
				if (StringDecoder.IsNullOrEmpty(keyText))
				{
					return DataChannelBase.EmptyBytes;
				}

				// The text must split into exactly three parts. The first becomes the key type and
				// the second is converted to bytes; any other count gives empty bytes.
				string[] parts = StringDecoder.SplitString(keyText, ReturnValueCommand.DecodeTableEntry(1079453762, 25, 5, 12L), true, false);
				if (parts.Length != 3)
				{
					return DataChannelBase.EmptyBytes;
				}

				// keyType is an out slot, and it is filled only when the caller passes a non-empty
				// array.
				if (keyType != null && keyType.Length > 0)
				{
					keyType[0] = parts[0];
				}

				result = StringDecoder.ToBytesFromText(parts[1]);
			}
			catch (Exception)
			{
				result = DataChannelBase.EmptyBytes;
			}

			return result;
		}

		private string ToText(long days)
		{
			// days counts from a fixed base date. The cast to int drops the high bits of values
			// outside the int range.
			DateValue date = new DateValue(MelmeTro.core.ConnectionOption.DecodeString(11, 1116073990, 6)).AddDays((int)days);
			return date.FormatAs(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.EPOP), 1, 1094168348));
		}
	}
	#endregion
}

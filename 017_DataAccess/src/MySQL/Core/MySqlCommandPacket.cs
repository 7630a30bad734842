using System;
using System.Text;

namespace MySQL.Core
{
	/// <summary>
	/// A command a MySQL client sends: the command byte, then its argument, which is text (the
	/// statement, database or table), a number (a statement or connection id) followed by raw
	/// bytes (a statement's execute parameters or long data), or nothing.
	/// </summary>
	internal sealed class MySqlCommandPacket
	{
		private static readonly string[] Names = new string[]
		{
			"COM_SLEEP", "COM_QUIT", "COM_INIT_DB", "COM_QUERY", "COM_FIELD_LIST", "COM_CREATE_DB", "COM_DROP_DB", "COM_REFRESH",
			"COM_SHUTDOWN", "COM_STATISTICS", "COM_PROCESS_INFO", "COM_CONNECT", "COM_PROCESS_KILL", "COM_DEBUG", "COM_PING", "COM_TIME",
			"COM_DELAYED_INSERT", "COM_CHANGE_USER", "COM_BINLOG_DUMP", "COM_TABLE_DUMP", "COM_CONNECT_OUT", "COM_REGISTER_SLAVE",
			"COM_STMT_PREPARE", "COM_STMT_EXECUTE", "COM_STMT_SEND_LONG_DATA", "COM_STMT_CLOSE", "COM_STMT_RESET", "COM_SET_OPTION",
			"COM_STMT_FETCH"
		};

		private int command;
		private string strArg1;
		private long nArg1;
		private byte[] raw;

		public static MySqlCommandPacket Create(byte[] payload, Encoding encoding)
		{
			if (payload == null || payload.Length == 0)
			{
				throw new MySqlProtocolException(ErrorCode(), MySqlExceptions.LocalizedMessage("Empty command packet"));
			}
			MySqlCommandPacket packet = new MySqlCommandPacket();
			packet.command = payload[0];
			switch (packet.command)
			{
				case 2:
				case 3:
				case 5:
				case 6:
				case 22:
					packet.strArg1 = encoding.GetString(payload, 1, payload.Length - 1);
					break;
				case 4:
					// The table name ends at a zero byte; a column wildcard may follow.
					int end = Array.IndexOf(payload, (byte)0, 1);
					packet.strArg1 = encoding.GetString(payload, 1, (end < 0 ? payload.Length : end) - 1);
					break;
				case 7:
				case 8:
					packet.nArg1 = ReadNumber(payload, 1);
					break;
				case 27:
					packet.nArg1 = ReadNumber(payload, 2);
					break;
				case 12:
				case 23:
				case 24:
				case 25:
				case 26:
				case 28:
					packet.nArg1 = ReadNumber(payload, 4);
					packet.raw = new byte[payload.Length - 5];
					Array.Copy(payload, 5, packet.raw, 0, packet.raw.Length);
					break;
			}
			return packet;

			long ReadNumber(byte[] bytes, int length)
			{
				if (bytes.Length < 1 + length)
				{
					throw new MySqlProtocolException(ErrorCode(), MySqlExceptions.LocalizedMessage("Command packet {0} too short", GetCommandName(bytes[0])));
				}
				long value = 0;
				for (int index = length; index > 0; index--)
				{
					value = (value << 8) | bytes[index];
				}
				return value;
			}
		}

		private static int ErrorCode()
		{
			return MySqlError.ER_UNKNOWN_COM_ERROR.GetCode();
		}

		public static string GetCommandName(int command)
		{
			return command >= 0 && command < Names.Length ? Names[command] : "COM_" + command;
		}

		public int GetCommand()
		{
			return command;
		}

		/// <summary>
		/// A client starts each command with sequence 0.
		/// </summary>
		public byte GetSequenceId()
		{
			return 0;
		}

		public string GetStrArg1()
		{
			return strArg1;
		}

		public long GetNArg1()
		{
			return nArg1;
		}

		public byte[] GetRaw()
		{
			return raw;
		}
	}
}

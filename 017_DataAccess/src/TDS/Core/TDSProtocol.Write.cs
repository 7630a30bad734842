using System;
using System.Text;

namespace TDS.Core
{
	/// <summary>
	/// Writing the server's answers: the pre-login reply and the tokens of a response.
	/// </summary>
	public partial class TDSProtocol
	{
		/// <summary>
		/// The pre-login reply: the server's version and sub-build, the chosen encryption, instance
		/// accepted and MARS.
		/// </summary>
		public static void WritePLOption(TDSWriter writer, int version, int subBuild, bool mars, int encryption)
		{
			byte[] tokens = { PL_OPTION_TOKEN_VERSION, PL_OPTION_TOKEN_ENCRYPTION, PL_OPTION_TOKEN_INSTOPT, PL_OPTION_TOKEN_MARS };
			int[] lengths = { 6, 1, 1, 1 };
			int offset = 5 * tokens.Length + 1;
			for (int index = 0; index < tokens.Length; index++)
			{
				writer.Write1Byte(tokens[index]);
				writer.Write2Bytes_BE(offset);
				writer.Write2Bytes_BE(lengths[index]);
				offset += lengths[index];
			}
			writer.Write1Byte(PL_OPTION_TOKEN_TERMINATOR);
			writer.Write4Bytes_BE(version);
			writer.Write2Bytes_BE(subBuild);
			writer.Write1Byte(encryption);
			writer.Write1Byte(0);
			writer.Write1Byte(mars ? 1 : 0);
		}

		/// <summary>
		/// An environment change of a text value (database, language, packet size ...); the new
		/// value is written before the old.
		/// </summary>
		public static void WriteENVCHANGE(TDSWriter writer, int type, string oldValue, string newValue)
		{
			TDSWriter body = new TDSWriter();
			body.Write1Byte(type);
			body.WriteB_VARCHAR(newValue);
			body.WriteB_VARCHAR(oldValue);
			WriteToken(writer, PACKET_DATA_TOKEN_ENVCHANGE, body);
		}

		/// <summary>
		/// An environment change of a binary value (collation, transaction, reset acknowledgement).
		/// </summary>
		public static void WriteENVCHANGE(TDSWriter writer, int type, byte[] oldValue, byte[] newValue)
		{
			TDSWriter body = new TDSWriter();
			body.Write1Byte(type);
			body.WriteB_VARBYTE(newValue);
			body.WriteB_VARBYTE(oldValue);
			WriteToken(writer, PACKET_DATA_TOKEN_ENVCHANGE, body);
		}

		public static void WriteINFO(TDSWriter writer, long tdsVersion, int number, byte state, byte severity, string message, string serverName, string procName, int lineNumber)
		{
			WriteMessage(writer, PACKET_DATA_TOKEN_INFO, tdsVersion, number, state, severity, message, serverName, procName, lineNumber);
		}

		public static void WriteERROR(TDSWriter writer, long tdsVersion, int number, byte state, byte severity, string message, string serverName, string procName, int lineNumber)
		{
			WriteMessage(writer, PACKET_DATA_TOKEN_ERROR, tdsVersion, number, state, severity, message, serverName, procName, lineNumber);
		}

		private static void WriteMessage(TDSWriter writer, byte token, long tdsVersion, int number, byte state, byte severity, string message, string serverName, string procName, int lineNumber)
		{
			TDSWriter body = new TDSWriter();
			body.Write4Bytes_LE(number);
			body.Write1Byte(state);
			body.Write1Byte(severity);
			body.WriteUS_VARCHAR(message);
			body.WriteB_VARCHAR(serverName);
			body.WriteB_VARCHAR(procName);
			if (tdsVersion >= TDS_VERSION_SQLSVR_2005)
			{
				body.Write4Bytes_LE(lineNumber);
			}
			else
			{
				body.Write2Bytes_LE(lineNumber);
			}
			WriteToken(writer, token, body);
		}

		/// <summary>
		/// The login's acceptance: the interface, the TDS version the server speaks (in network
		/// order, unlike the login's) and the server program's name and version.
		/// </summary>
		public static void WriteLOGINACK(TDSWriter writer, long tdsVersion, byte sqlInterface, string programName, int programVersion)
		{
			TDSWriter body = new TDSWriter();
			body.Write1Byte(sqlInterface);
			body.Write4Bytes_BE((int)tdsVersion);
			body.WriteB_VARCHAR(programName);
			body.Write4Bytes_BE(programVersion);
			WriteToken(writer, PACKET_DATA_TOKEN_LOGINACK, body);
		}

		public static void WriteDONE(TDSWriter writer, long tdsVersion, short status, short curCmd, long rowCount)
		{
			WriteDone(writer, PACKET_DATA_TOKEN_DONE, tdsVersion, status, curCmd, rowCount);
		}

		public static void WriteDONEPROC(TDSWriter writer, long tdsVersion, short status, short curCmd, long rowCount)
		{
			WriteDone(writer, PACKET_DATA_TOKEN_DONEPROC, tdsVersion, status, curCmd, rowCount);
		}

		public static void WriteDONEINPROC(TDSWriter writer, long tdsVersion, short status, short curCmd, long rowCount)
		{
			WriteDone(writer, PACKET_DATA_TOKEN_DONEINPROC, tdsVersion, status, curCmd, rowCount);
		}

		/// <summary>
		/// Status, current command and row count; the count takes 8 bytes from TDS 7.2 on, 4 before.
		/// </summary>
		private static void WriteDone(TDSWriter writer, byte token, long tdsVersion, short status, short curCmd, long rowCount)
		{
			writer.Write1Byte(token);
			writer.Write2Bytes_LE(status);
			writer.Write2Bytes_LE(curCmd);
			if (tdsVersion >= TDS_VERSION_SQLSVR_2005)
			{
				writer.Write8Bytes_LE(rowCount);
			}
			else
			{
				writer.Write4Bytes_LE((int)rowCount);
			}
		}

		public static void WriteRETURNSTATUS(TDSWriter writer, int status)
		{
			writer.Write1Byte(PACKET_DATA_TOKEN_RETURNSTATUS);
			writer.Write4Bytes_LE(status);
		}

		/// <summary>
		/// An output parameter's value: ordinal, name, status, user type, flags, type and value.
		/// </summary>
		public static void WriteRETURNVALUE(TDSWriter writer, long tdsVersion, short ordinal, string name, byte status, int userType, short flags, TDS_TYPE_INFO typeInfo, object value)
		{
			writer.Write1Byte(PACKET_DATA_TOKEN_RETURNVALUE);
			writer.Write2Bytes_LE(ordinal);
			writer.WriteB_VARCHAR(name);
			writer.Write1Byte(status);
			WriteUserType(writer, tdsVersion, userType);
			writer.Write2Bytes_LE(flags);
			WriteTYPE_INFO(writer, typeInfo);
			WriteTYPE_VARBYTE(writer, typeInfo, value);
		}

		/// <summary>
		/// One column of a COLMETADATA token: user type, flags, type, the table of a text or image
		/// column, and the column name.
		/// </summary>
		public static void WriteColumnData(TDSWriter writer, long tdsVersion, string[] tableName, string columnName, int userType, byte type, short size, byte precision, byte scale, byte flags, TDS_COLLATION collation)
		{
			WriteUserType(writer, tdsVersion, userType);
			writer.Write2Bytes_LE(flags);
			TDS_TYPE_INFO info = new TDS_TYPE_INFO(type, size & 0xFFFF);
			info.Precision = precision;
			info.Scale = scale;
			info.Collation = collation;
			WriteTYPE_INFO(writer, info);
			if (type == TYPE_TEXTTYPE || type == TYPE_NTEXTTYPE || type == TYPE_IMAGETYPE)
			{
				WriteTableName(writer, tdsVersion, tableName ?? new string[0]);
			}
			writer.WriteB_VARCHAR(columnName);
		}

		public static void WriteTABNAME(TDSWriter writer, long tdsVersion, string[] tableName)
		{
			TDSWriter body = new TDSWriter();
			WriteTableName(body, tdsVersion, tableName);
			WriteToken(writer, PACKET_DATA_TOKEN_TABNAME, body);
		}

		/// <summary>
		/// From TDS 7.1 on a count of parts and each part, before it the whole dotted name.
		/// </summary>
		private static void WriteTableName(TDSWriter writer, long tdsVersion, string[] tableName)
		{
			if (tdsVersion < TDS_VERSION_SQLSVR_2000_SP1)
			{
				writer.WriteUS_VARCHAR(string.Join(".", tableName));
				return;
			}
			writer.Write1Byte(tableName.Length);
			foreach (string part in tableName)
			{
				writer.WriteUS_VARCHAR(part);
			}
		}

		private static void WriteUserType(TDSWriter writer, long tdsVersion, int userType)
		{
			if (tdsVersion >= TDS_VERSION_SQLSVR_2005)
			{
				writer.Write4Bytes_LE(userType);
			}
			else
			{
				writer.Write2Bytes_LE(userType);
			}
		}

		public static void WriteTYPE_INFO(TDSWriter writer, TDS_TYPE_INFO info)
		{
			writer.Write1Byte(info._Type);
			switch (info._Type)
			{
				case TYPE_GUIDTYPE:
				case TYPE_INTNTYPE:
				case TYPE_BITNTYPE:
				case TYPE_FLTNTYPE:
				case TYPE_MONEYNTYPE:
				case TYPE_DATETIMNTYPE:
					writer.Write1Byte((int)info.Length);
					break;
				case TYPE_DECIMALNTYPE:
				case TYPE_NUMERICNTYPE:
					writer.Write1Byte((int)info.Length);
					writer.Write1Byte(info.Precision);
					writer.Write1Byte(info.Scale);
					break;
				case TYPE_TIMENTYPE:
				case TYPE_DATETIME2NTYPE:
				case TYPE_DATETIMEOFFSETNTYPE:
					writer.Write1Byte(info.Scale);
					break;
				case TYPE_BIGVARCHRTYPE:
				case TYPE_BIGCHARTYPE:
				case TYPE_NVARCHARTYPE:
				case TYPE_NCHARTYPE:
					writer.Write2Bytes_LE((int)info.Length);
					writer.WriteBytes(info.Collation.GetRaw());
					break;
				case TYPE_BIGVARBINTYPE:
				case TYPE_BIGBINARYTYPE:
					writer.Write2Bytes_LE((int)info.Length);
					break;
				case TYPE_TEXTTYPE:
				case TYPE_NTEXTTYPE:
					writer.Write4Bytes_LE((int)info.Length);
					writer.WriteBytes(info.Collation.GetRaw());
					break;
				case TYPE_IMAGETYPE:
				case TYPE_SSVARIANTTYPE:
					writer.Write4Bytes_LE((int)info.Length);
					break;
				case TYPE_XMLTYPE:
					writer.Write1Byte(0);
					break;
			}
		}

		/// <summary>
		/// A value of the type, as ReadTYPE_VARBYTE reads it back; null is written as the type's
		/// null.
		/// </summary>
		public static void WriteTYPE_VARBYTE(TDSWriter writer, TDS_TYPE_INFO info, object value)
		{
			byte type = info._Type;
			bool ushortLength = type == TYPE_BIGVARCHRTYPE || type == TYPE_BIGCHARTYPE || type == TYPE_NVARCHARTYPE || type == TYPE_NCHARTYPE || type == TYPE_BIGVARBINTYPE || type == TYPE_BIGBINARYTYPE;
			bool plp = type == TYPE_XMLTYPE || (ushortLength && info.Length == 0xFFFF);
			bool longLength = type == TYPE_TEXTTYPE || type == TYPE_NTEXTTYPE || type == TYPE_IMAGETYPE;
			if (value == null || value is DBNull)
			{
				if (plp)
				{
					writer.WriteBytes(PLP_NULL);
				}
				else if (ushortLength)
				{
					writer.WriteBytes(CHARBIN_NULL_16);
				}
				else if (longLength)
				{
					writer.WriteBytes(CHARBIN_NULL_32);
				}
				else if (GetFixedLength(type) == 0)
				{
					writer.Write1Byte(GEN_NULL);
				}
				else
				{
					throw new TDSProtocolException(16, TDSErrors.GetErrNotSupportDataTypeName("NULL Type=" + type));
				}
				return;
			}
			if (ushortLength || plp || longLength)
			{
				byte[] bytes = value as byte[] ?? GetTextEncoding(info).GetBytes(Convert.ToString(value));
				if (plp)
				{
					writer.Write8Bytes_LE(bytes.Length);
					if (bytes.Length > 0)
					{
						writer.Write4Bytes_LE(bytes.Length);
						writer.WriteBytes(bytes);
					}
					writer.Write4Bytes_LE(PLP_TERMINATOR);
				}
				else
				{
					if (longLength)
					{
						writer.Write4Bytes_LE(bytes.Length);
					}
					else
					{
						writer.Write2Bytes_LE(bytes.Length);
					}
					writer.WriteBytes(bytes);
				}
				return;
			}
			int length = GetFixedLength(type);
			if (length == 0)
			{
				length = (int)info.Length;
				writer.Write1Byte(length);
			}
			switch (type)
			{
				case TYPE_INT1TYPE:
				case TYPE_INT2TYPE:
				case TYPE_INT4TYPE:
				case TYPE_INT8TYPE:
				case TYPE_INTNTYPE:
					WriteInteger(writer, Convert.ToInt64(value), length);
					return;
				case TYPE_BITTYPE:
				case TYPE_BITNTYPE:
					writer.Write1Byte(Convert.ToBoolean(value) ? 1 : 0);
					return;
				case TYPE_FLT4TYPE:
				case TYPE_FLT8TYPE:
				case TYPE_FLTNTYPE:
					if (length == 4)
					{
						writer.WriteFloat_LE(Convert.ToSingle(value));
					}
					else
					{
						writer.WriteDouble_LE(Convert.ToDouble(value));
					}
					return;
				case TYPE_MONEYTYPE:
				case TYPE_MONEY4TYPE:
				case TYPE_MONEYNTYPE:
				{
					long money = (long)decimal.Round(Convert.ToDecimal(value) * 10000m);
					if (length == 8)
					{
						// The high half first.
						writer.Write4Bytes_LE((int)(money >> 32));
					}
					writer.Write4Bytes_LE((int)money);
					return;
				}
				case TYPE_DATETIMETYPE:
				case TYPE_DATETIM4TYPE:
				case TYPE_DATETIMNTYPE:
				{
					DateTime date = Convert.ToDateTime(value);
					TimeSpan since = date - new DateTime(1900, 1, 1);
					if (length == 4)
					{
						writer.Write2Bytes_LE(since.Days);
						writer.Write2Bytes_LE((int)date.TimeOfDay.TotalMinutes);
					}
					else
					{
						writer.Write4Bytes_LE((int)Math.Floor(since.TotalDays));
						writer.Write4Bytes_LE((int)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
					}
					return;
				}
				case TYPE_DECIMALNTYPE:
				case TYPE_NUMERICNTYPE:
				{
					decimal number = Convert.ToDecimal(value);
					decimal magnitude = decimal.Round(Math.Abs(number), info.Scale);
					for (int index = 0; index < info.Scale; index++)
					{
						magnitude *= 10;
					}
					int[] bits = decimal.GetBits(decimal.Truncate(magnitude));
					writer.Write1Byte(number < 0 ? 0 : 1);
					for (int index = 0; index < (length - 1) / 4; index++)
					{
						writer.Write4Bytes_LE(index < 3 ? bits[index] : 0);
					}
					return;
				}
				case TYPE_GUIDTYPE:
					writer.WriteBytes((value is Guid ? (Guid)value : new Guid(Convert.ToString(value))).ToByteArray());
					return;
				case TYPE_DATENTYPE:
					writer.Write3Bytes_LE((int)(Convert.ToDateTime(value).Ticks / TimeSpan.TicksPerDay));
					return;
			}
			throw new TDSProtocolException(16, TDSErrors.GetErrNotSupportDataTypeName("Type=" + type));
		}

		private static Encoding GetTextEncoding(TDS_TYPE_INFO info)
		{
			switch (info._Type)
			{
				case TYPE_BIGVARCHRTYPE:
				case TYPE_BIGCHARTYPE:
				case TYPE_TEXTTYPE:
					return info.Collation.GetCharset();
			}
			return TDSCharsets.Unicode;
		}

		private static void WriteInteger(TDSWriter writer, long value, int length)
		{
			for (int index = 0; index < length; index++)
			{
				writer.Write1Byte((int)(value >> (8 * index)) & 0xFF);
			}
		}

		/// <summary>
		/// A token with a two-byte length: the token byte, the body's length and the body.
		/// </summary>
		private static void WriteToken(TDSWriter writer, byte token, TDSWriter body)
		{
			writer.Write1Byte(token);
			writer.Write2Bytes_LE(body.GetLength());
			writer.WriteBytes(body.GetBytes());
		}
	}
}

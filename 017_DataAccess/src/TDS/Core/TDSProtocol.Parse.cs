using System;
using System.Collections.Generic;
using Remote.Common;

namespace TDS.Core
{
	/// <summary>
	/// Reading the client's messages: pre-login, login, SQL batch, RPC and transaction manager
	/// requests, and the types and values of their parameters.
	/// </summary>
	public partial class TDSProtocol
	{
		public static TDS_PL_OPTION ParsePLOption(TDSReader reader)
		{
			List<int[]> options = new List<int[]>();
			int token;
			while ((token = reader.Read1Byte()) != PL_OPTION_TOKEN_TERMINATOR)
			{
				options.Add(new int[] { token, reader.Read2Bytes_BE(), reader.Read2Bytes_BE() });
			}
			// Offsets count from the start of the message, the data from the end of the option list.
			int consumed = 5 * options.Count + 1;
			byte[] data = ReadRest(reader);
			TDS_PL_OPTION option = new TDS_PL_OPTION();
			foreach (int[] entry in options)
			{
				if (entry[2] == 0)
				{
					continue;
				}
				if (entry[0] == PL_OPTION_TOKEN_ENCRYPTION)
				{
					option.encryption = data[entry[1] - consumed];
				}
				else if (entry[0] == PL_OPTION_TOKEN_MARS)
				{
					option.mars = data[entry[1] - consumed];
				}
			}
			return option;
		}

		public static TDS_LOGIN7 ParseLOGIN7(TDSReader reader)
		{
			// The offsets of the variable part count from the start of the message, length included.
			int length = reader.Read4Bytes_LE();
			byte[] data = new byte[length];
			CoreWriter.Write4Bytes_LE(data, 0, length);
			Array.Copy(reader.ReadBytes(length - 4), 0, data, 4, length - 4);
			TDS_LOGIN7 login = new TDS_LOGIN7();
			login.tdsVersion = (uint)CoreReader._4Bytes2Int_LE(data, 4);
			login.packetSize = CoreReader._4Bytes2Int_LE(data, 8);
			login.userName = LoginText(data, 40);
			byte[] password = (byte[])data.Clone();
			for (int index = 0; index < password.Length; index++)
			{
				int b = password[index] ^ 0xA5;
				password[index] = (byte)((b >> 4) | (b << 4));
			}
			login.password = LoginText(password, 44, data);
			login.database = LoginText(data, 68);
			if (login.database.Length == 0)
			{
				login.database = null;
			}
			return login;
		}

		private static string LoginText(byte[] data, int at)
		{
			return LoginText(data, at, data);
		}

		private static string LoginText(byte[] text, int at, byte[] data)
		{
			int offset = CoreReader._2Bytes2Int_LE(data, at);
			int count = CoreReader._2Bytes2Int_LE(data, at + 2);
			return TDSCharsets.Unicode.GetString(text, offset, 2 * count);
		}

		public static TDS_SQLBatch ParseSQLBatch(TDSReader reader, long tdsVersion)
		{
			TDS_SQLBatch batch = new TDS_SQLBatch();
			batch.headers = ParseALL_HEADERS(reader, tdsVersion);
			batch.sqlText = TDSCharsets.Unicode.GetString(ReadRest(reader));
			return batch;
		}

		public static TDS_RPCBatch ParseRPC(TDSReader reader, long tdsVersion)
		{
			TDS_RPCBatch rpc = new TDS_RPCBatch();
			rpc.Headers = ParseALL_HEADERS(reader, tdsVersion);
			int nameLength = reader.ReadUSHORT();
			if (nameLength == 0xFFFF)
			{
				rpc.ProcID = (short)reader.ReadUSHORT();
			}
			else
			{
				rpc.ProcName = reader.ReadString(2 * nameLength, TDSCharsets.Unicode);
			}
			rpc.OptionFlags = (short)reader.ReadUSHORT();
			List<TDS_ParameterData> parameters = new List<TDS_ParameterData>();
			while (reader.HasMore())
			{
				// A batch flag ends this call; the calls batched after it are not read.
				nameLength = reader.ReadBYTELEN();
				if (nameLength == BATCH_FLAG_72 || nameLength == NO_EXEC_FLAG || (nameLength == BATCH_FLAG && tdsVersion < TDS_VERSION_SQLSVR_2005))
				{
					break;
				}
				TDS_ParameterData parameter = new TDS_ParameterData();
				parameter.ParamName = reader.ReadString(2 * nameLength, TDSCharsets.Unicode);
				parameter.Status = reader.ReadBYTE();
				parameter.TypeInfo = ParseTYPE_INFO(reader, tdsVersion);
				parameter.Value = ReadTYPE_VARBYTE(reader, parameter.TypeInfo, tdsVersion);
				parameters.Add(parameter);
			}
			rpc.Parameters = parameters.ToArray();
			return rpc;
		}

		public static TDS_TransMgrReq Parse_TransMgrReq(TDSReader reader, long tdsVersion)
		{
			TDS_TransMgrReq request = new TDS_TransMgrReq();
			request.Headers = ParseALL_HEADERS(reader, tdsVersion);
			request.RequestType = (short)reader.ReadUSHORT();
			if (request.RequestType == TM_BEGIN_XACT)
			{
				request.IsolationLevel = reader.ReadBYTE();
				request.XACT_NAME = reader.ReadB_VARBYTE();
			}
			else if (request.RequestType == TM_COMMIT_XACT || request.RequestType == TM_ROLLBACK_XACT)
			{
				request.XACT_NAME = reader.ReadB_VARBYTE();
				request.XACT_FLAGS = reader.ReadBYTE();
			}
			request.Payload = ReadRest(reader);
			return request;
		}

		/// <summary>
		/// The header block that opens a request from TDS 7.2 on; the transaction descriptor
		/// header fills TransactionDescriptor and OutstandingRequestCount.
		/// </summary>
		private static TDS_ALL_HEADERS ParseALL_HEADERS(TDSReader reader, long tdsVersion)
		{
			if (tdsVersion < TDS_VERSION_SQLSVR_2005)
			{
				return null;
			}
			TDS_ALL_HEADERS headers = new TDS_ALL_HEADERS();
			headers.totalLength = reader.ReadULONGLEN();
			for (long left = headers.totalLength - 4; left > 0; left -= headers.headerLength)
			{
				headers.headerLength = reader.ReadULONGLEN();
				headers.headerType = reader.ReadUSHORT();
				headers.headerData = reader.ReadBytes((int)headers.headerLength - 6);
				if (headers.headerType == HEADER_TYPE_TRANSACTION_DESCRIPTOR)
				{
					headers.TransactionDescriptor = (uint)CoreReader._4Bytes2Int_LE(headers.headerData, 0) | ((long)CoreReader._4Bytes2Int_LE(headers.headerData, 4) << 32);
					headers.OutstandingRequestCount = CoreReader._4Bytes2Int_LE(headers.headerData, 8);
				}
			}
			return headers;
		}

		public static TDS_COLLATION ParseCOLLATION(TDSDataReader reader, long tdsVersion)
		{
			return TDSCollations.GetCollaction(reader.ReadBytes(5));
		}

		public static TDS_TYPE_INFO ParseTYPE_INFO(TDSDataReader reader, long tdsVersion)
		{
			byte type = reader.ReadBYTE();
			TDS_TYPE_INFO info = new TDS_TYPE_INFO(type, GetFixedLength(type));
			switch (type)
			{
				case TYPE_NULLTYPE:
				case TYPE_INT1TYPE:
				case TYPE_BITTYPE:
				case TYPE_INT2TYPE:
				case TYPE_INT4TYPE:
				case TYPE_INT8TYPE:
				case TYPE_DATETIM4TYPE:
				case TYPE_DATETIMETYPE:
				case TYPE_FLT4TYPE:
				case TYPE_FLT8TYPE:
				case TYPE_MONEYTYPE:
				case TYPE_MONEY4TYPE:
					break;
				case TYPE_DATENTYPE:
					info.Length = 3;
					break;
				case TYPE_GUIDTYPE:
				case TYPE_INTNTYPE:
				case TYPE_BITNTYPE:
				case TYPE_FLTNTYPE:
				case TYPE_MONEYNTYPE:
				case TYPE_DATETIMNTYPE:
					info.Length = reader.ReadBYTELEN();
					break;
				case TYPE_DECIMALNTYPE:
				case TYPE_NUMERICNTYPE:
					info.Length = reader.ReadBYTELEN();
					info.Precision = reader.ReadBYTE();
					info.Scale = reader.ReadBYTE();
					break;
				case TYPE_TIMENTYPE:
				case TYPE_DATETIME2NTYPE:
				case TYPE_DATETIMEOFFSETNTYPE:
					info.Scale = reader.ReadBYTE();
					break;
				case TYPE_BIGVARCHRTYPE:
				case TYPE_BIGCHARTYPE:
				case TYPE_NVARCHARTYPE:
				case TYPE_NCHARTYPE:
					info.Length = reader.ReadUSHORT();
					info.Collation = ParseCOLLATION(reader, tdsVersion);
					break;
				case TYPE_BIGVARBINTYPE:
				case TYPE_BIGBINARYTYPE:
					info.Length = reader.ReadUSHORT();
					break;
				case TYPE_TEXTTYPE:
				case TYPE_NTEXTTYPE:
					info.Length = reader.ReadULONGLEN();
					info.Collation = ParseCOLLATION(reader, tdsVersion);
					break;
				case TYPE_IMAGETYPE:
				case TYPE_SSVARIANTTYPE:
					info.Length = reader.ReadULONGLEN();
					break;
				case TYPE_XMLTYPE:
					// A schema collection: database, owning schema and collection names.
					if (reader.ReadBYTE() != 0)
					{
						reader.ReadB_VARCHAR();
						reader.ReadB_VARCHAR();
						reader.ReadUS_VARCHAR();
					}
					info.Length = 0xFFFF;
					break;
				default:
					throw new TDSProtocolException(1, TDSErrors.GetErrNotSupportDataTypeName("Type=" + type));
			}
			return info;
		}

		/// <summary>
		/// The size of a fixed-length type, 0 for the others.
		/// </summary>
		public static int GetFixedLength(byte type)
		{
			switch (type)
			{
				case TYPE_INT1TYPE:
				case TYPE_BITTYPE:
					return 1;
				case TYPE_INT2TYPE:
					return 2;
				case TYPE_INT4TYPE:
				case TYPE_DATETIM4TYPE:
				case TYPE_FLT4TYPE:
				case TYPE_MONEY4TYPE:
					return 4;
				case TYPE_INT8TYPE:
				case TYPE_DATETIMETYPE:
				case TYPE_FLT8TYPE:
				case TYPE_MONEYTYPE:
					return 8;
			}
			return 0;
		}

		/// <summary>
		/// A value of the type: numbers, texts, bytes, dates and times, a Guid, or null.
		/// </summary>
		public static object ReadTYPE_VARBYTE(TDSDataReader reader, TDS_TYPE_INFO info, long tdsVersion)
		{
			ColumnData column = new ColumnData();
			column.TypeInfo = info;
			bool plp = info.Length == 0xFFFF && tdsVersion >= TDS_VERSION_SQLSVR_2005;
			byte[] bytes;
			switch (info._Type)
			{
				case TYPE_NULLTYPE: return reader.ReadNULLTYPE(tdsVersion);
				case TYPE_INT1TYPE: return reader.ReadINT1TYPE(tdsVersion);
				case TYPE_BITTYPE: return reader.ReadBITTYPE(tdsVersion);
				case TYPE_INT2TYPE: return reader.ReadINT2TYPE(tdsVersion);
				case TYPE_INT4TYPE: return reader.ReadINT4TYPE(tdsVersion);
				case TYPE_INT8TYPE: return reader.ReadINT8TYPE(tdsVersion);
				case TYPE_FLT4TYPE: return reader.ReadFLT4TYPE(tdsVersion);
				case TYPE_FLT8TYPE: return reader.ReadFLT8TYPE(tdsVersion);
				case TYPE_MONEYTYPE: return reader.ReadMONEYTYPE(tdsVersion);
				case TYPE_MONEY4TYPE: return reader.ReadMONEY4TYPE(tdsVersion);
				case TYPE_INTNTYPE: return reader.ReadINTNTYPE(tdsVersion);
				case TYPE_BITNTYPE: return reader.ReadBITNTYPE();
				case TYPE_FLTNTYPE: return reader.ReadFLTNTYPE(tdsVersion);
				case TYPE_MONEYNTYPE: return reader.ReadMONEYNTYPE(tdsVersion);
				case TYPE_DECIMALNTYPE:
				case TYPE_NUMERICNTYPE:
					return reader.ReadDECIMALNTYPE(tdsVersion, info.Precision, info.Scale);
				case TYPE_DATETIM4TYPE:
					return reader.BinaryToDateTime4((byte[])reader.ReadDATETIM4TYPE(column), column.start, tdsVersion);
				case TYPE_DATETIMETYPE:
					return reader.BinaryToDateTime8((byte[])reader.ReadDATETIMETYPE(column), column.start, tdsVersion);
				case TYPE_DATETIMNTYPE:
					bytes = (byte[])reader.ReadDATETIMNTYPE(column);
					if (bytes == null)
					{
						return null;
					}
					return column.end - column.start == 4 ? reader.BinaryToDateTime4(bytes, column.start, tdsVersion) : reader.BinaryToDateTime8(bytes, column.start, tdsVersion);
				case TYPE_GUIDTYPE:
					bytes = reader.ReadGUIDTYPE(column);
					return bytes == null ? (object)null : reader.BinaryToUUID(bytes, column.start);
				case TYPE_DATENTYPE:
					bytes = (byte[])reader.ReadDATENTYPE(column);
					return bytes == null ? (object)null : reader.BinaryToDate(bytes, column.start);
				case TYPE_TIMENTYPE:
					bytes = (byte[])reader.ReadTIMENTYPE(column, info.Scale);
					return bytes == null ? (object)null : reader.BinaryToTime(bytes, column.start, info.Scale);
				case TYPE_DATETIME2NTYPE:
					bytes = (byte[])reader.ReadDATETIME2NTYPE(column, info.Scale);
					return bytes == null ? (object)null : reader.BinaryToDatetime2(bytes, column.start, info.Scale, -1);
				case TYPE_DATETIMEOFFSETNTYPE:
					bytes = (byte[])reader.ReadDATETIMEOFFSETNTYPE(column, info.Scale);
					return bytes == null ? (object)null : reader.BinaryToDatetime2(bytes, column.start, info.Scale, CoreReader._2Bytes2Int_LE(bytes, column.end - 2));
				case TYPE_NVARCHARTYPE:
				case TYPE_NCHARTYPE:
				case TYPE_XMLTYPE:
					bytes = plp || info._Type == TYPE_XMLTYPE ? reader.ReadPLPTYPE() : (byte[])reader.ReadNVARCHARTYPE(column);
					return bytes == null ? null : TDSCharsets.Unicode.GetString(bytes);
				case TYPE_BIGVARCHRTYPE:
				case TYPE_BIGCHARTYPE:
					bytes = plp ? reader.ReadPLPTYPE() : (byte[])reader.ReadBIGVARCHRTYPE(column);
					return bytes == null ? null : info.Collation.GetCharset().GetString(bytes);
				case TYPE_BIGVARBINTYPE:
				case TYPE_BIGBINARYTYPE:
					return plp ? reader.ReadPLPTYPE() : reader.ReadBIGBINARYTYPE(tdsVersion);
				case TYPE_TEXTTYPE:
					bytes = (byte[])reader.ReadTEXTTYPE(tdsVersion, column);
					return bytes == null ? null : info.Collation.GetCharset().GetString(bytes);
				case TYPE_NTEXTTYPE:
					bytes = (byte[])reader.ReadNTEXTTYPE(column);
					return bytes == null ? null : TDSCharsets.Unicode.GetString(bytes);
				case TYPE_IMAGETYPE:
					return reader.ReadIMAGETYPE(tdsVersion);
				case TYPE_SSVARIANTTYPE:
					return reader.ReadSSVARIANTTYPE(column, tdsVersion);
			}
			throw new TDSProtocolException(1, TDSErrors.GetErrNotSupportDataTypeName("Type=" + info._Type));
		}

		private static byte[] ReadRest(TDSDataReader reader)
		{
			BytesWriter rest = new BytesWriter();
			while (reader.HasMore())
			{
				rest.Write1Byte(reader.Read1Byte());
			}
			return rest.GetBytes();
		}
	}
}

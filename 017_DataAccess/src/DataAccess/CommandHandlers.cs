/*
 * Handles a set of MySQL-protocol command packets, with each HandlePacket returning an IAckReader
 * that describes the reply. The four statement handlers share a PreparedStatementStore keyed by
 * the packet's numeric argument, and throw MIRORELException when that id does not map to a
 * PreparedStatement. StatementPrepareHandler resets the statement's Values, LongDataHandler
 * appends byte chunks into them, and StatementExecuteHandler merges those chunks into the decoded
 * parameters before running the SQL. StatementCloseHandler drops the entry, and neither it nor
 * LongDataHandler sends a reply.
 */
using System;
using System.Text;
using System.Collections.Concurrent;

using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using Remote.Common;

using MySQL.Core;
using System.IO;

namespace DataAccess
{
	#region "Classes"

	/// <summary>
	/// Response handler.
	/// </summary>
	sealed class CommandDispatchHandler : CommandHandlerBase
	{
		public CommandDispatchHandler(SessionConnectorBase provider, IDaemonLogger logger) : 
			base (provider, logger)
		{
		}

		/// <summary>
		/// Answers one command code with LongParseTask, a fixed group of six codes with the default
		/// label via StreamWriteTask, and every other code with an ER_BAD_SQL error packet built
		/// from the command number.
		/// </summary>
		override public IAckReader HandlePacket(MySqlCommandPacket cmdPkt)
		{
			MySqlError er;

			logger.Log(LogLevel.DEBUG, session.ReadStateText(), MySqlCommandPacket.GetCommandName(cmdPkt.GetCommand()));

			if (cmdPkt.GetCommand() == 27)
				return new LongParseTask(new RangeInfo(0, 0), session);

			if (cmdPkt.GetCommand() == 14 || cmdPkt.GetCommand() == 0 || cmdPkt.GetCommand() == 11 ||
				cmdPkt.GetCommand() == 15 || cmdPkt.GetCommand() == 16 || cmdPkt.GetCommand() == 20)
				return new StreamWriteTask(session, defaultLabel, false);

			er = MySqlError.ER_BAD_SQL.Create(MySqlExceptions.LocalizedMessage(MySql.Constants.MsgQueryBad, cmdPkt.GetCommand()));
			return new ErrorResponseTask(session, er);
		}

		internal sealed class ReaderState
		{
			internal ObjectFormatter Payload;
			internal bool IsPending;

			internal ReaderState()
			{
			}
		}

		internal static int ReadFully<T0>(T0 stream, byte[] buffer, int offset, int count, char key1, int key2) where T0 : System.IO.Stream
		{
			return stream.Read(buffer, offset, count);
		}
	}


	/// <summary>
	/// Response handler.
	/// </summary>
	sealed class StatementPrepareHandler : CommandHandlerBase
	{
		private readonly PreparedStatementStore _Sessions;
			public StatementPrepareHandler(SessionConnectorBase provider, IDaemonLogger logger, PreparedStatementStore aSessions) : 
			base (provider, logger)
		{
			_Sessions = aSessions;
		}

		override public IAckReader HandlePacket(MySqlCommandPacket cmdPkt)
		{
			object preparedStmt;
			long sessionId;

			logger.Log(LogLevel.DEBUG, session.ReadStateText(), MySqlCommandPacket.GetCommandName(cmdPkt.GetCommand()) + MySql.Constants.MsgQueryStr + cmdPkt.GetNArg1());
			sessionId = cmdPkt.GetNArg1();
			preparedStmt = _Sessions.Find(sessionId);

			if (!(preparedStmt is PreparedStatement))
				throw new MIRORELException(Resources.Daemon.ConnectionOption.GetString(15), MySqlExceptions.LocalizedMessage(MySql.Constants.MsgNeedStorageDataSource));

			((PreparedStatement)preparedStmt).Values = new Object[((PreparedStatement)preparedStmt).Parameters.Length];

			return new StreamWriteTask(session, defaultLabel, false);
		}
	}


	/// <summary>
	/// Response handler.
	/// </summary>
	sealed class LongDataHandler : CommandHandlerBase
	{
		private readonly PreparedStatementStore _Sessions;
			public LongDataHandler(SessionConnectorBase provider, IDaemonLogger logger, PreparedStatementStore aSessions) : 
			base (provider, logger)
		{
			_Sessions = aSessions;
		}

		/// <summary>
		/// Accumulates one chunk of long data for a parameter and sends no reply, so every
		/// malformed case also returns IdleTask rather than an error.
		/// </summary>
		override public IAckReader HandlePacket(MySqlCommandPacket cmdPkt)
		{
			object preparedStmt;
			int paramIndex;
			byte[] paramValue;
			object raw;

			logger.Log(LogLevel.INFO, session.ReadStateText(), MySqlCommandPacket.GetCommandName(cmdPkt.GetCommand()) + MySql.Constants.MsgQueryStr + cmdPkt.GetNArg1());
			preparedStmt = _Sessions.Find(cmdPkt.GetNArg1());

			if (!(preparedStmt is PreparedStatement))
				throw new MIRORELException(Resources.Daemon.ConnectionOption.GetString(15), MySqlExceptions.LocalizedMessage(MySql.Constants.MsgNeedStorageDataSource));

			raw = cmdPkt.GetRaw();

			// The payload needs at least the two index bytes; a shorter or non-byte payload is
			// ignored.
			if (!(raw is byte[]) || ((byte[])raw).Length < 2)
				return new IdleTask();

			BytesReader rawReader = new BytesReader((byte[])raw);
			// The first two bytes hold the parameter index in little-endian order, and the rest is
			// the chunk. For a 10-byte payload, 8 bytes are appended.
			paramIndex = rawReader.Read2Bytes_LE();
			raw = rawReader.ReadBytes(((byte[])raw).Length - 2);

			if ((paramIndex < 0) || (paramIndex >= ((PreparedStatement)preparedStmt).Parameters.Length))
				return new IdleTask();

			TruncatingStream result = new TruncatingStream();
			try
			{
				// A non-byte[] value is treated as empty here, so the chunk replaces it instead of
				// being appended to it.
				paramValue = ((PreparedStatement)preparedStmt).Values[paramIndex] as byte[];

				if (paramValue != null)
					result.Write(paramValue);

				result.Write((byte[])raw);
				((PreparedStatement)preparedStmt).Values[paramIndex] = result.ToByteArray();
			}
			finally
			{
				try
				{
					result.Close();
				}
				catch (IOException)
				{
				}
			}

			return new IdleTask();
		}
	}


	/// <summary>
	/// Response handler.
	/// </summary>
	sealed class StatementExecuteHandler : CommandHandlerBase
	{
		private readonly PreparedStatementStore _Sessions;
		public StatementExecuteHandler(SessionConnectorBase provider, IDaemonLogger logger, PreparedStatementStore aSessions) : 
			base (provider, logger)
		{
			_Sessions = aSessions;
		}

		/// <summary>
		/// Decodes the execute payload, merges long data, binds the parameters by position and runs
		/// the statement against the data source resolved from its table name.
		/// </summary>
		override public IAckReader HandlePacket(MySqlCommandPacket cmdPkt)
		{
			object preparedStmt;
			int paramLength;
			int paramType;
			QueryParameterCollection parameters;
			long sessionId;
			Object raw;
			IAckReader response;

			logger.Log(LogLevel.INFO, session.ReadStateText(), MySqlCommandPacket.GetCommandName(cmdPkt.GetCommand()) + MySql.Constants.MsgQueryStr + cmdPkt.GetNArg1());
			sessionId = cmdPkt.GetNArg1();
			raw = cmdPkt.GetRaw();
			preparedStmt = _Sessions.Find(sessionId);

			if (!(preparedStmt is PreparedStatement))
				throw new MIRORELException(Resources.Daemon.ConnectionOption.GetString(15), MySqlExceptions.LocalizedMessage(MySql.Constants.MsgNeedStorageDataSource));

			BytesReader rawReader = new BytesReader(raw as byte[]);
			paramLength = ((PreparedStatement)preparedStmt).Parameters.Length;

			Encoding encoding = session.ResolveServerEncoding();
			int charsetId = session.GetCharsetId();

			int[] paramDesc = new int[paramLength];
			object[] paramValues = new object[paramLength];

			// Skips one byte and then four little-endian bytes, which are not used.
			rawReader.Read1Byte();
			rawReader.Read4Bytes_LE();

			if (paramLength > 0)
			{
				// The null bitmap has one bit per parameter. With 10 parameters it is (10+7)/8 = 2
				// bytes, and parameter 9 is tested at bit 1 of nullMap[1].
				byte[] nullMap = rawReader.ReadBytes((paramLength + 7) / 8);

				// Types are read only when this byte is 1. Otherwise every paramDesc entry stays
				// 0, and that value is passed to ReadFieldValue and to the long-data type check
				// below.
				if (rawReader.Read1Byte() == 1)
				{
					for (int i = 0; i < paramLength; ++i)
					{
						paramDesc[i] = rawReader.Read2Bytes_LE() & 0x7fff;
					}
				}

				for (int i = 0; i < paramLength; ++i)
				{
					bool isNull = ((nullMap[i / 8] & (1 << (i % 8))) > 0);
					paramValues[i] = isNull ? null : MySqlValueConverter.ReadFieldValue(paramDesc[i], rawReader, encoding);
				}
			}

			for (int i = 0; i < paramLength; ++i)
			{
				// if parameter's value is not null then check for long data
				if (((PreparedStatement)preparedStmt).Values[i] != null)
				{
					if (((PreparedStatement)preparedStmt).Values[i] is byte[])
					{
						paramType = paramDesc[i];

						// Long data is merged only for these three type codes. The inline value is
						// cast to string and placed first, then the accumulated bytes are decoded
						// with the session charset and appended.
						if (paramType == 15 || paramType == 253 || paramType == 254)
						{
							byte[] byteValue = ((PreparedStatement)preparedStmt).Values[i] as byte[];
							object currentValue = paramValues[i];
							ByteBuffer buffer = new ByteBuffer();

							if (currentValue != null)
								buffer.Append((string)currentValue);

							buffer.Append(MySqlCharset.BytesToString(byteValue, charsetId));

							paramValues[i] = buffer.ToString();
						}
					}
				}
			}

			// setup execution parameters
			parameters = new QueryParameterCollection();

			for (int i = 0; i < paramLength; ++i)
			{
				// Parameters are named "1", "2" and so on in order, matching their position in the
				// statement.
				parameters.Add(new QueryParameter((i + 1).ToString(), paramValues[i]));
			}

			// The data source is chosen by the table name resolved from the statement text.
			string connectionName = resultWriter.WithSource(((PreparedStatement)preparedStmt).Statement).ResolveTableName();
			DaemonDataSource currConn = GetDataSource3(connectionName);

			SqlParser oQuery = new SqlParser(((PreparedStatement)preparedStmt).Statement.GetKey(), ((PreparedStatement)preparedStmt).Statement.GetStatement(), StatementType.UNKNOWN);

			// Strips qualifiers from the parsed statement in place before it is converted to
			// native SQL.
			new RemoveQualifier(null, true).Normalize(oQuery.GetStatement(), null);

			SqlParser nSQL = currConn.NativeSQL(oQuery, parameters);

			// Select statements produce a ResultSetCursor streamed by ExecuteTask, while all other
			// kinds return an affected-row count.
			if (((PreparedStatement)preparedStmt).Statement.GetKind() == StatementKind.Select)
			{
				IResultSet rSet = currConn.ExecuteQuery(nSQL, parameters, 0);

				try
				{
					ColumnDefinition[] columns = ColumnCatalog2.ReadResultSetColumns(rSet, session.GetServerCharsetId());

					ResultSetCursor result = new ResultSetCursor(connectionName, columns, rSet);
					result.SetFlag(true);

					response = new ExecuteTask(logger, session, result, false);
				}
				catch (Exception e)
				{
					// The result set is closed here only when building the cursor fails. On
					// success it is handed to the cursor, and close errors are swallowed so the
					// original exception is the one rethrown.
					if (rSet != null)
					{
						try
						{
							rSet.Close();
						}
						catch (Exception e2)
						{
						}
					}
					throw e;
				}
			}
			else
			{
				int rAffected = currConn.ExecuteNonQuery(nSQL, parameters);
				// Only the affected-row count is filled in; the other fields are zero.
				LabelValue res = new LabelValue(rAffected, 0, 0, MySql.Constants.ShortConvert(0));
				response = new StreamWriteTask(session, res, false);
			}

			return response;
		}
	}


	/// <summary>
	/// Response handler.
	/// </summary>
	sealed class StatementCloseHandler : CommandHandlerBase
	{
		private readonly PreparedStatementStore _Sessions;
		public StatementCloseHandler(SessionConnectorBase provider, IDaemonLogger logger, PreparedStatementStore aSessions) : 
			base (provider, logger)
		{
			_Sessions = aSessions;
		}

		/// <summary>
		/// Removes the statement by id and returns IdleTask, so the client gets no reply even when
		/// the id was not present.
		/// </summary>
		override public IAckReader HandlePacket(MySqlCommandPacket cmdPkt)
		{
			logger.Log(LogLevel.DEBUG, session.ReadStateText(), MySqlCommandPacket.GetCommandName(cmdPkt.GetCommand()) + MySql.Constants.MsgQueryStr + cmdPkt.GetNArg1());
			_Sessions.Remove(cmdPkt.GetNArg1());
			return new IdleTask();
		}
	}

}
#endregion

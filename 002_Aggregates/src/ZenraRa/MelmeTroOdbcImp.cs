/*
 * Exposes the ODBC call surface as instance methods that each log their own name through
 * OdbcTrace.Enter, resolve the caller's IntPtr handle through HandleTable, and forward the other
 * arguments to an OdbcEnvironment, OdbcConnection, OdbcStatement, OdbcDescriptor or OdbcHandle
 * object, returning that object's int result unchanged. Handles are created through
 * SQLAllocHandle. It registers a new environment itself and hands connection, statement and
 * descriptor allocation to the parent object, so an environment must exist before a connection,
 * and a connection before a statement or descriptor. Two instance fields carry the text encoding:
 * non-W methods that pass an encoding pass codepage, and W-suffixed methods pass unicode. Both
 * fields are set whenever an environment is registered. When a handle does not cast to the
 * expected type, most methods return -1, while allocation, freeing and unsupported transaction
 * types return -2 and diagnostic lookups return 100.
 */
using System;

using Aggregates;


namespace ZenraRa
{
	public class MelmeTroOdbcImp
	{
		/// <summary>
		/// Handle-type codes with the standard ODBC values. SQLAllocHandle, SQLFreeHandle and
		/// SQLEndTran switch on them, and the single-type wrappers such as SQLAllocEnv or
		/// SQLFreeConnect pass them in.
		/// </summary>
		private const short SQL_HANDLE_ENV = 1;
		private const short SQL_HANDLE_DBC = 2;
		private const short SQL_HANDLE_STMT = 3;
		private const short SQL_HANDLE_DESC = 4;

		/// <summary>
		/// Parameter direction codes given to OdbcStatement.BindParameter. SQLBindParam sends
		/// SQL_PARAM_INPUT and SQLSetParam sends SQL_PARAM_INPUT_OUTPUT, while SQLBindParameter
		/// forwards the caller's own direction instead of either.
		/// </summary>
		private const short SQL_PARAM_INPUT = 1;
		private const short SQL_PARAM_INPUT_OUTPUT = 2;

		/// <summary>
		/// Return codes produced by this class itself when a handle lookup fails; every other
		/// result comes from the object the call was forwarded to. SQLParamOptions also compares
		/// against SQL_RC_SUCCESS to decide whether to set its second attribute.
		/// </summary>
		private const int SQL_RC_SUCCESS = 0;
		private const int SQL_RC_ERROR = -1;
		private const int SQL_RC_INVALID_HANDLE = -2;
		/// <summary>
		/// Returned by the four diagnostic methods when the handle does not cast to OdbcHandle, so
		/// that case reports no records rather than an error code.
		/// </summary>
		private const int SQL_NO_DATA_FOUND = 100;

		/// <summary>
		/// Encoding value passed by every non-W method that takes one. Init sets it to 0, and each
		/// successful environment registration overwrites it with OdbcEnvironment.DefaultCodePage.
		/// Because it is one instance field, every handle served by this instance sees the value
		/// written last.
		/// </summary>
		private int codepage;

		/// <summary>
		/// Encoding value passed by every W method. It keeps the int default of 0 until the first
		/// successful environment registration assigns OdbcEnvironment.UnicodeCodePage, so W calls
		/// made before that receive 0.
		/// </summary>
		private int unicode;
				
		/// <summary>
		/// Only resets codepage through Init. No handle is usable until SQLAllocHandle or
		/// SQLAllocEnv registers an environment.
		/// </summary>
		public MelmeTroOdbcImp()
		{
			Init();
		}

		/// <summary>
		/// Routes through SQLAllocHandle with the connection type, so the trace records
		/// SQLAllocConnect and then SQLAllocHandle. A missing or non-environment parent yields -2
		/// here, not the -1 that most wrappers return.
		/// </summary>
		public int SQLAllocConnect(IntPtr environmentHandle, IntPtr connectionHandle)
		{
			OdbcTrace.Enter("SQLAllocConnect");

			int a = SQLAllocHandle(MelmeTroOdbcImp.SQL_HANDLE_DBC, environmentHandle, connectionHandle);
			return a;
		}

		/// <summary>
		/// Passes IntPtr.Zero as the input handle, which the environment branch of SQLAllocHandle
		/// never reads. On success this call also sets codepage and unicode for the whole instance.
		/// </summary>
		public int SQLAllocEnv(IntPtr environmentHandle)
		{
			OdbcTrace.Enter("SQLAllocEnv");

			int a = SQLAllocHandle(MelmeTroOdbcImp.SQL_HANDLE_ENV, IntPtr.Zero, environmentHandle);
			return a;
		}

		/// <summary>
		/// Dispatches on handleType. An environment is created and registered here; a connection is
		/// delegated to the parent environment at inputHandle; statements and descriptors both go
		/// to the parent connection together with the type. For example, handleType 3 with
		/// inputHandle naming a registered OdbcConnection returns whatever
		/// connection.AllocHandle(3, outputHandle) returns. The same call with an environment
		/// handle fails the cast and ends at -2, as does any type outside 1 to 4.
		/// </summary>
		public int SQLAllocHandle(short handleType, IntPtr inputHandle, IntPtr outputHandle)
		{
			OdbcTrace.Enter("SQLAllocHandle");

			// Holds the result of Register: null means the new environment was stored under
			// outputHandle, and anything else carries the failure.
			OdbcError error = null;
			OdbcEnvironment newEnvironment;
			OdbcEnvironment environment;
			OdbcConnection connection;

			switch (handleType)
			{
				case MelmeTroOdbcImp.SQL_HANDLE_ENV:
					newEnvironment = new OdbcEnvironment();
					if ((error = HandleTable.Register(newEnvironment, outputHandle)) == null)
					{
						// The encodings are assigned only after Register succeeds, so a failed
						// registration leaves the values from any earlier environment in place.
						unicode = OdbcEnvironment.UnicodeCodePage;
						codepage = OdbcEnvironment.DefaultCodePage;

						return (int)MelmeTroOdbcImp.SQL_RC_SUCCESS;
					}

					// Registration failed, so the OdbcError's own return code is passed back
					// instead of a fixed constant.
					return error.GetReturnCode();

				case MelmeTroOdbcImp.SQL_HANDLE_DBC:
					// The as-cast gives null both when the lookup returns null and when it returns
					// an object of another type, and both cases fall through to -2.
					environment = HandleTable.Get(inputHandle) as OdbcEnvironment;
					if (environment != null)
					{
						return environment.AllocConnection(outputHandle);
					}

					break;

				case MelmeTroOdbcImp.SQL_HANDLE_STMT:
				// Statement and descriptor requests share one branch because both are allocated
				// from a connection; the connection receives handleType to know which was asked
				// for.
				case MelmeTroOdbcImp.SQL_HANDLE_DESC:

					connection = HandleTable.Get(inputHandle) as OdbcConnection;
					if (connection != null)
					{
						return connection.AllocHandle(handleType, outputHandle);
					}

					break;

				default:
					break;
			}

			// Reached by types outside the four cases and by any parent lookup that did not cast
			// to the required class.
			return MelmeTroOdbcImp.SQL_RC_INVALID_HANDLE;
		}
		
		/// <summary>
		/// Same routing as SQLAllocConnect but with the statement type, so connectionHandle must
		/// cast to OdbcConnection or the result is -2.
		/// </summary>
		public int SQLAllocStmt(IntPtr connectionHandle, IntPtr statementHandle)
		{
			OdbcTrace.Enter("SQLAllocStmt");

			int a = SQLAllocHandle(MelmeTroOdbcImp.SQL_HANDLE_STMT, connectionHandle, statementHandle);
			return a;
		}

		/// <summary>
		/// From here most methods follow one pattern: trace the name, cast the looked-up handle,
		/// return -1 on null, and otherwise return the object's result. This one forwards the
		/// column binding unchanged and passes no encoding value.
		/// </summary>
		public int SQLBindCol(IntPtr statementHandle, ushort columnNumber, short targetType, IntPtr targetValue, long bufferLength, IntPtr strLen_or_Ind)
		{
			OdbcTrace.Enter("SQLBindCol");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.BindColumn(columnNumber, targetType, targetValue, bufferLength, strLen_or_Ind);
		}

		/// <summary>
		/// Fixes the direction to SQL_PARAM_INPUT and the buffer length argument to 0, and passes
		/// the other arguments as given. SQLSetParam differs only in those two values.
		/// </summary>
		public int SQLBindParam(IntPtr statementHandle, ushort parameterNumber, short valueType, short parameterType, ulong lengthPrecision, short parameterScale, IntPtr parameterValue, IntPtr strLen_or_Ind)
		{
			OdbcTrace.Enter("SQLBindParam");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.BindParameter(parameterNumber, MelmeTroOdbcImp.SQL_PARAM_INPUT, valueType, parameterType, lengthPrecision, parameterScale, parameterValue, 0L, strLen_or_Ind);
		}

		/// <summary>
		/// Takes only the statement handle and returns the result of OdbcStatement.Cancel.
		/// </summary>
		public int SQLCancel(IntPtr statementHandle)
		{
			OdbcTrace.Enter("SQLCancel");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.Cancel();
		}

		/// <summary>
		/// A handle that names a connection or descriptor fails the statement cast too and returns
		/// -1, like an unknown handle.
		/// </summary>
		public int SQLCloseCursor(IntPtr statementHandle)
		{
			OdbcTrace.Enter("SQLCloseCursor");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.CloseCursor();
		}

		/// <summary>
		/// Passes codepage as the last argument. SQLColAttributeW makes the same call with unicode,
		/// and that is the only difference between the two.
		/// </summary>
		public int SQLColAttribute(IntPtr statementHandle, ushort columnNumber, ushort fieldIdentifier, IntPtr characterAttribute, short bufferLength, IntPtr stringLength, IntPtr numericAttribute)
		{
			OdbcTrace.Enter("SQLColAttribute");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnAttribute(columnNumber, fieldIdentifier, characterAttribute, bufferLength, stringLength, numericAttribute, codepage);
		}

		/// <summary>
		/// Each name pointer travels with its own length, paired in the order catalog, schema,
		/// table, column, and codepage is appended last.
		/// </summary>
		public int SQLColumns(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, IntPtr columnName, short nameLength4)
		{
			OdbcTrace.Enter("SQLColumns");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumns(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, columnName, nameLength4, codepage);
		}

		/// <summary>
		/// Connects with three name and length pairs plus codepage. SQLConnectW is identical except
		/// that it passes unicode.
		/// </summary>
		public int SQLConnect(IntPtr connectionHandle, IntPtr serverName, short nameLength1, IntPtr userName, short nameLength2, IntPtr authentication, short nameLength3)
		{
			OdbcTrace.Enter("SQLConnect");

			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.Connect(serverName, nameLength1, userName, nameLength2, authentication, nameLength3, codepage);
		}

		/// <summary>
		/// Both handles must cast to OdbcDescriptor. If either does not, -1 is returned and neither
		/// descriptor is touched. Otherwise the source's CopyTo receives the target, so data moves
		/// from source to target.
		/// </summary>
		public int SQLCopyDesc(IntPtr sourceDescHandle, IntPtr targetDescHandle)
		{
			OdbcTrace.Enter("SQLCopyDesc");

			OdbcDescriptor sourceDescriptor = HandleTable.Get(sourceDescHandle) as OdbcDescriptor;
			OdbcDescriptor targetDescriptor = HandleTable.Get(targetDescHandle) as OdbcDescriptor;

			if ((sourceDescriptor == null) || (targetDescriptor == null))
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return sourceDescriptor.CopyTo(targetDescriptor);
		}

		/// <summary>
		/// Resolves an environment rather than a statement, then forwards direction, both output
		/// buffers with their lengths and length pointers, and codepage.
		/// </summary>
		public int SQLDataSources(IntPtr environmentHandle, ushort direction, IntPtr serverName, short bufferLength1, IntPtr nameLength1, IntPtr description, short bufferLength2, IntPtr nameLength2)
		{
			OdbcTrace.Enter("SQLDataSources");

			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.GetDataSources(direction, serverName, bufferLength1, nameLength1, description, bufferLength2, nameLength2, codepage);
		}

		/// <summary>
		/// Forwards the column number, the name buffer with its length, the name-length pointer,
		/// the four description output pointers, and codepage.
		/// </summary>
		public int SQLDescribeCol(IntPtr statementHandle, ushort columnNumber, IntPtr columnName, short bufferLength, IntPtr nameLength, IntPtr dataType, IntPtr columnSize, IntPtr decimalDigits, IntPtr nullable)
		{
			OdbcTrace.Enter("SQLDescribeCol");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.DescribeColumn(columnNumber, columnName, bufferLength, nameLength, dataType, columnSize, decimalDigits, nullable, codepage);
		}

		/// <summary>
		/// Takes only the connection handle and returns the result of OdbcConnection.Disconnect.
		/// </summary>
		public int SQLDisconnect(IntPtr connectionHandle)
		{
			OdbcTrace.Enter("SQLDisconnect");

			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.Disconnect();
		}

		/// <summary>
		/// Only environment and connection types are handled. A handled type whose handle fails the
		/// cast returns -1, while statement, descriptor or unknown types return -2, so the two
		/// codes separate a bad handle from an unhandled type. completionType reaches
		/// EndTransaction unchanged.
		/// </summary>
		public int SQLEndTran(short handleType, IntPtr handle, short completionType)
		{
			OdbcTrace.Enter("SQLEndTran");

			switch (handleType)
			{
				case MelmeTroOdbcImp.SQL_HANDLE_ENV:
					OdbcEnvironment environment = HandleTable.Get(handle) as OdbcEnvironment;
					if (environment == null)
					{
						return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
					}
					return environment.EndTransaction(completionType);

				case MelmeTroOdbcImp.SQL_HANDLE_DBC:
					OdbcConnection connection = HandleTable.Get(handle) as OdbcConnection;
					if (connection == null)
					{
						return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
					}
					return connection.EndTransaction(completionType);

				default:
					break;
			}

			return (int)MelmeTroOdbcImp.SQL_RC_INVALID_HANDLE;
		}

		/// <summary>
		/// Tries the three handles in a fixed order, environment, connection, statement, and
		/// answers from the first that casts, so a valid environment handle hides any errors held
		/// by the other two. For example, an unresolved environment, a registered connection and a
		/// registered statement give the connection's GetError result. Only when none casts is -1
		/// returned.
		/// </summary>
		public int SQLError(IntPtr environmentHandle, IntPtr connectionHandle, IntPtr statementHandle, IntPtr sqlstate, IntPtr nativeError, IntPtr messageText, short bufferLength, IntPtr textLength)
		{
			OdbcTrace.Enter("SQLError");

			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment != null)
			{
				return environment.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, codepage);
			}
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection != null)
			{
				return connection.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, codepage);
			}
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement != null)
			{
				return statement.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, codepage);
			}

			return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
		}

		/// <summary>
		/// Runs the text at statementText with its length and codepage. SQLExecDirectW passes
		/// unicode instead.
		/// </summary>
		public int SQLExecDirect(IntPtr statementHandle, IntPtr statementText, int textLength)
		{
			OdbcTrace.Enter("SQLExecDirect");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.ExecuteDirect(statementText, textLength, codepage);
		}

		/// <summary>
		/// Takes no text or encoding, so whatever is executed must already be held by the statement
		/// object.
		/// </summary>
		public int SQLExecute(IntPtr statementHandle)
		{
			OdbcTrace.Enter("SQLExecute");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.Execute();
		}

		/// <summary>
		/// Takes only the statement handle and returns the result of OdbcStatement.Fetch.
		/// </summary>
		public int SQLFetch(IntPtr statementHandle)
		{
			OdbcTrace.Enter("SQLFetch");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.Fetch();
		}

		/// <summary>
		/// Forwards orientation and the long offset unchanged, so negative offsets reach
		/// FetchScroll as given.
		/// </summary>
		public int SQLFetchScroll(IntPtr statementHandle, short fetchOrientation, long fetchOffset)
		{
			OdbcTrace.Enter("SQLFetchScroll");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.FetchScroll(fetchOrientation, fetchOffset);
		}

		/// <summary>
		/// Routes through SQLFreeHandle with the connection type, so the trace records both names
		/// and a handle that is not a connection yields -2.
		/// </summary>
		public int SQLFreeConnect(IntPtr connectionHandle)
		{
			OdbcTrace.Enter("SQLFreeConnect");

			int a = SQLFreeHandle(MelmeTroOdbcImp.SQL_HANDLE_DBC, connectionHandle);
			return a;
		}

		/// <summary>
		/// Routes through SQLFreeHandle with the environment type. A handle that is not an
		/// environment yields -2, and the trace records both names.
		/// </summary>
		public int SQLFreeEnv(IntPtr environmentHandle)
		{
			OdbcTrace.Enter("SQLFreeEnv");

			int a = SQLFreeHandle(MelmeTroOdbcImp.SQL_HANDLE_ENV, environmentHandle);
			return a;
		}

		/// <summary>
		/// Each branch casts to the class that matches handleType and calls its Free. A mismatch,
		/// such as handleType 3 with a handle that names a connection, fails the cast and, like a
		/// type outside 1 to 4, ends at -2 instead of the -1 used by most other methods.
		/// </summary>
		public int SQLFreeHandle(short handleType, IntPtr handle)
		{
			OdbcTrace.Enter("SQLFreeHandle");
			
			OdbcEnvironment environment;
			OdbcConnection connection;
			OdbcStatement statement;
			OdbcDescriptor descriptor;

			switch (handleType)
			{
				case MelmeTroOdbcImp.SQL_HANDLE_ENV:
					environment = HandleTable.Get(handle) as OdbcEnvironment;
					if (environment != null)
					{
						return environment.Free();
					}
					break;

				case MelmeTroOdbcImp.SQL_HANDLE_DBC:
					connection = HandleTable.Get(handle) as OdbcConnection;
					if (connection != null)
					{
						return connection.Free();
					}

					break;

				case MelmeTroOdbcImp.SQL_HANDLE_STMT:
					statement = HandleTable.Get(handle) as OdbcStatement;
					if (statement != null)
					{
						return statement.Free();
					}

					break;

				case MelmeTroOdbcImp.SQL_HANDLE_DESC:

					descriptor = HandleTable.Get(handle) as OdbcDescriptor;
					if (descriptor != null)
					{
						return descriptor.Free();
					}

					break;

				default:
					break;
			}

			return MelmeTroOdbcImp.SQL_RC_INVALID_HANDLE;
		}

		/// <summary>
		/// Calls OdbcStatement.FreeStatement with option. This is a separate path from
		/// SQLFreeHandle with the statement type, which calls OdbcStatement.Free.
		/// </summary>
		public int SQLFreeStmt(IntPtr statementHandle, ushort option)
		{
			OdbcTrace.Enter("SQLFreeStmt");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.FreeStatement(option);
		}

		/// <summary>
		/// Forwards attribute, output buffer, its length and the length pointer with codepage.
		/// </summary>
		public int SQLGetConnectAttr(IntPtr connectionHandle, int attribute, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetConnectAttr");

			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetAttribute(attribute, value, bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Reuses GetAttribute with -1 as the buffer length and IntPtr.Zero as the length pointer,
		/// because this call has neither parameter. SQLGetStmtOption makes the matching statement
		/// call but passes 0 as the buffer length.
		/// </summary>
		public int SQLGetConnectOption(IntPtr connectionHandle, ushort option, IntPtr value)
		{
			OdbcTrace.Enter("SQLGetConnectOption");

			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetAttribute(option, value, -1, IntPtr.Zero, codepage);
		}

		/// <summary>
		/// Forwards the cursor-name buffer, its length and the length pointer with codepage.
		/// </summary>
		public int SQLGetCursorName(IntPtr statementHandle, IntPtr cursorName, short bufferLength, IntPtr nameLength)
		{
			OdbcTrace.Enter("SQLGetCursorName");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetCursorName(cursorName, bufferLength, nameLength, codepage);
		}

		/// <summary>
		/// Forwards column, target type, buffer, its length and the indicator pointer. Unlike
		/// SQLBindCol, it also passes codepage.
		/// </summary>
		public int SQLGetData(IntPtr statementHandle, ushort columnNumber, short targetType, IntPtr targetValue, long bufferLength, IntPtr strLen_or_Ind)
		{
			OdbcTrace.Enter("SQLGetData");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetData(columnNumber, targetType, targetValue, bufferLength, strLen_or_Ind, codepage);
		}

		/// <summary>
		/// Widens the int bufferLength to long before forwarding. The cast keeps every int value.
		/// </summary>
		public int SQLGetDescField(IntPtr descriptorHandle, short recNumber, short fieldIdentifier, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetDescField");

			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.GetField(recNumber, fieldIdentifier, value, (long)bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Forwards the record number, the name buffer and its length, and the eight output
		/// pointers, then codepage.
		/// </summary>
		public int SQLGetDescRec(IntPtr descriptorHandle, short recNumber, IntPtr name, short bufferLength, IntPtr stringLength, IntPtr type, IntPtr subType, IntPtr length, IntPtr precision, IntPtr scale, IntPtr nullable)
		{
			OdbcTrace.Enter("SQLGetDescRec");

			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.GetRecord(recNumber, name, bufferLength, stringLength, type, subType, length, precision, scale, nullable, codepage);
		}

		/// <summary>
		/// The lookup casts to OdbcHandle, so it accepts whatever the handle names as long as it is
		/// an OdbcHandle. A handle that does not cast returns 100 rather than -1.
		/// </summary>
		public int SQLGetDiagField(short handleType, IntPtr handle, short recNumber, short diagIdentifier, IntPtr diagInfo, short bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetDiagField");
			
			OdbcHandle odbcHandle = HandleTable.Get(handle) as OdbcHandle;
			if (odbcHandle == null)
			{
				return (int)MelmeTroOdbcImp.SQL_NO_DATA_FOUND;
			}
			return odbcHandle.GetDiagField(recNumber, diagIdentifier, diagInfo, bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Same lookup and same 100 result as SQLGetDiagField. On success the record number, the
		/// state, native-error and message buffers, the buffer length, the length pointer and
		/// codepage go to GetDiagRec.
		/// </summary>
		public int SQLGetDiagRec(short handleType, IntPtr handle, short recNumber, IntPtr sqlstate, IntPtr nativeError, IntPtr messageText, short bufferLength, IntPtr textLength)
		{
			OdbcTrace.Enter("SQLGetDiagRec");
			
			OdbcHandle odbcHandle = HandleTable.Get(handle) as OdbcHandle;
			if (odbcHandle == null)
			{
				return (int)MelmeTroOdbcImp.SQL_NO_DATA_FOUND;
			}
			return odbcHandle.GetDiagRec(recNumber, sqlstate, nativeError, messageText, bufferLength, textLength, codepage);
		}

		/// <summary>
		/// Widens attribute and bufferLength from int to long to match the environment's
		/// GetAttribute; both casts keep every int value.
		/// </summary>
		public int SQLGetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetEnvAttr");
			
			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.GetAttribute((long)attribute, value, (long)bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Writes the trace entry and then always throws NotImplementedException with the formatted
		/// message, so no return code ever comes from this method.
		/// </summary>
		public int SQLGetFunctions(IntPtr connectionHandle, ushort functionId, IntPtr supported)
		{
			OdbcTrace.Enter("SQLGetFunctions");
			
			throw new NotImplementedException(Messages.Format("All functions should be returned in native code."));
		}

		/// <summary>
		/// Forwards info type, output buffer, buffer length, length pointer and codepage to the
		/// connection.
		/// </summary>
		public int SQLGetInfo(IntPtr connectionHandle, ushort infoType, IntPtr infoValue, short bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetInfo");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetInfo(infoType, infoValue, bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Forwards attribute, buffer, buffer length and length pointer with codepage to the
		/// statement.
		/// </summary>
		public int SQLGetStmtAttr(IntPtr statementHandle, int attribute, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetStmtAttr");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetAttribute(attribute, value, bufferLength, stringLength, codepage);
		}

		/// <summary>
		/// Passes 0 as the buffer length and IntPtr.Zero as the length pointer, because this call
		/// has neither parameter. The connection counterpart passes -1 instead of 0.
		/// </summary>
		public int SQLGetStmtOption(IntPtr statementHandle, ushort option, IntPtr value)
		{
			OdbcTrace.Enter("SQLGetStmtOption");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			int bufferLength = 0;
			return statement.GetAttribute(option, value, bufferLength, IntPtr.Zero, codepage);
		}

		/// <summary>
		/// Forwards the requested data type with codepage.
		/// </summary>
		public int SQLGetTypeInfo(IntPtr statementHandle, short dataType)
		{
			OdbcTrace.Enter("SQLGetTypeInfo");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTypeInfo(dataType, codepage);
		}

		/// <summary>
		/// Forwards only the output pointer that receives the column count; no encoding is passed.
		/// </summary>
		public int SQLNumResultCols(IntPtr statementHandle, IntPtr columnCount)
		{
			OdbcTrace.Enter("SQLNumResultCols");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetResultColumnCount(columnCount);
		}

		/// <summary>
		/// Forwards the value pointer, and OdbcStatement.ParamData produces the return code.
		/// </summary>
		public int SQLParamData(IntPtr statementHandle, IntPtr value)
		{
			OdbcTrace.Enter("SQLParamData");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.ParamData(value);
		}

		/// <summary>
		/// Forwards statement text, its length and codepage. SQLPrepareW passes unicode instead.
		/// </summary>
		public int SQLPrepare(IntPtr statementHandle, IntPtr statementText, int textLength)
		{
			OdbcTrace.Enter("SQLPrepare");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.Prepare(statementText, textLength, codepage);
		}

		/// <summary>
		/// Forwards the data pointer and its length or indicator value unchanged, with no encoding.
		/// </summary>
		public int SQLPutData(IntPtr statementHandle, IntPtr data, long strLen_or_Ind)
		{
			OdbcTrace.Enter("SQLPutData");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.PutData(data, strLen_or_Ind);
		}

		/// <summary>
		/// Forwards only the output pointer that receives the row count.
		/// </summary>
		public int SQLRowCount(IntPtr statementHandle, IntPtr rowCount)
		{
			OdbcTrace.Enter("SQLRowCount");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetRowCount(rowCount);
		}

		/// <summary>
		/// Forwards attribute, value pointer, its string length and codepage.
		/// </summary>
		public int SQLSetConnectAttr(IntPtr connectionHandle, int attribute, IntPtr value, int stringLength)
		{
			OdbcTrace.Enter("SQLSetConnectAttr");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.SetAttribute(attribute, value, stringLength, codepage);
		}

		/// <summary>
		/// Turns the ulong into an IntPtr by casting to long first. In C#'s default unchecked
		/// context, values above long.MaxValue wrap to negatives, so 18446744073709551615 becomes
		/// -1. In a 32-bit process the IntPtr(long) constructor throws OverflowException for values
		/// outside the int range. The length argument is fixed at 0.
		/// </summary>
		public int SQLSetConnectOption(IntPtr connectionHandle, ushort option, ulong value)
		{
			OdbcTrace.Enter("SQLSetConnectOption");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.SetAttribute(option, new IntPtr((long)value), 0, codepage);
		}

		/// <summary>
		/// Forwards cursor name, its length and codepage.
		/// </summary>
		public int SQLSetCursorName(IntPtr statementHandle, IntPtr cursorName, short nameLength)
		{
			OdbcTrace.Enter("SQLSetCursorName");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetCursorName(cursorName, nameLength, codepage);
		}

		/// <summary>
		/// Forwards the long bufferLength unchanged with codepage, whereas SQLGetDescField widens
		/// an int.
		/// </summary>
		public int SQLSetDescField(IntPtr descriptorHandle, short recNumber, short fieldIdentifier, IntPtr value, long bufferLength)
		{
			OdbcTrace.Enter("SQLSetDescField");
			
			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.SetField(recNumber, fieldIdentifier, value, bufferLength, codepage);
		}

		/// <summary>
		/// Forwards record number, type, subtype, length, precision, scale, the data pointer, the
		/// length and indicator pointers, then codepage.
		/// </summary>
		public int SQLSetDescRec(IntPtr descriptorHandle, short recNumber, short type, short subType, long length, short precision, short scale, IntPtr data, IntPtr stringLength, IntPtr indicator)
		{
			OdbcTrace.Enter("SQLSetDescRec");
			
			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.SetRecord(recNumber, type, subType, length, precision, scale, data, stringLength, indicator, codepage);
		}

		/// <summary>
		/// Widens attribute and stringLength to long. Unlike the environment's GetAttribute call,
		/// SetAttribute receives no encoding value.
		/// </summary>
		public int SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr value, int stringLength)
		{
			OdbcTrace.Enter("SQLSetEnvAttr");
			
			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.SetAttribute((long)attribute, value, (long)stringLength);
		}

		/// <summary>
		/// Identical to SQLBindParam except for the direction, SQL_PARAM_INPUT_OUTPUT, and the
		/// buffer length argument, -1.
		/// </summary>
		public int SQLSetParam(IntPtr statementHandle, ushort parameterNumber, short valueType, short parameterType, ulong lengthPrecision, short parameterScale, IntPtr parameterValue, IntPtr strLen_or_Ind)
		{
			OdbcTrace.Enter("SQLSetParam");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.BindParameter(parameterNumber, MelmeTroOdbcImp.SQL_PARAM_INPUT_OUTPUT, valueType, parameterType, lengthPrecision, parameterScale, parameterValue, -1L, strLen_or_Ind);
		}

		/// <summary>
		/// Forwards attribute, value pointer, string length and codepage.
		/// </summary>
		public int SQLSetStmtAttr(IntPtr statementHandle, int attribute, IntPtr value, int stringLength)
		{
			OdbcTrace.Enter("SQLSetStmtAttr");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetAttribute(attribute, value, stringLength, codepage);
		}

		/// <summary>
		/// Uses the same ulong-to-long-to-IntPtr conversion as SQLSetConnectOption, with the same
		/// wrap and 32-bit overflow behaviour. num supplies 0 as the length.
		/// </summary>
		public int SQLSetStmtOption(IntPtr statementHandle, ushort option, ulong value)
		{
			OdbcTrace.Enter("SQLSetStmtOption");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			int num = 0;
			return statement.SetAttribute(option, new IntPtr((long)value), num, codepage);
		}

		/// <summary>
		/// Forwards identifier type, three name and length pairs, scope, nullable and codepage.
		/// </summary>
		public int SQLSpecialColumns(IntPtr statementHandle, ushort identifierType, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, ushort scope, ushort nullable)
		{
			OdbcTrace.Enter("SQLSpecialColumns");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetSpecialColumns(identifierType, catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, scope, nullable, codepage);
		}

		/// <summary>
		/// Forwards three name and length pairs, unique, reserved and codepage.
		/// </summary>
		public int SQLStatistics(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, ushort unique, ushort reserved)
		{
			OdbcTrace.Enter("SQLStatistics");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetStatistics(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, unique, reserved, codepage);
		}

		/// <summary>
		/// Forwards four name and length pairs, the last being tableType, with codepage.
		/// </summary>
		public int SQLTables(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, IntPtr tableType, short nameLength4)
		{
			OdbcTrace.Enter("SQLTables");

			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTables(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, tableType, nameLength4, codepage);
		}

		/// <summary>
		/// Resolves both handles and acts only when exactly one casts: an environment alone ends
		/// the environment's transaction, a connection alone ends the connection's. Both casting,
		/// or neither, returns -1. The ushort completionType is cast to short, so values up to
		/// 32767 pass unchanged and larger ones wrap; for example 65535 becomes -1.
		/// </summary>
		public int SQLTransact(IntPtr environmentHandle, IntPtr connectionHandle, ushort completionType)
		{
			OdbcTrace.Enter("SQLTransact");
			
			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if ((environment != null) && (connection == null))
			{
				return environment.EndTransaction((short)completionType);
			}
			if ((environment == null) && (connection != null))
			{
				return connection.EndTransaction((short)completionType);
			}
			return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
		}

		/// <summary>
		/// Forwards the input connection string and its length, the output buffer with its maximum
		/// and the length pointer, and codepage.
		/// </summary>
		public int SQLBrowseConnect(IntPtr hdbc, IntPtr szConnStrIn, short cbConnStrIn, IntPtr szConnStrOut, short cbConnStrOutMax, IntPtr pcbConnStrOut)
		{
			OdbcTrace.Enter("SQLBrowseConnect");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.BrowseConnect(szConnStrIn, cbConnStrIn, szConnStrOut, cbConnStrOutMax, pcbConnStrOut, codepage);
		}

		/// <summary>
		/// Forwards the operation code unchanged, with no encoding.
		/// </summary>
		public int SQLBulkOperations(IntPtr statementHandle, short operation)
		{
			OdbcTrace.Enter("SQLBulkOperations");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.BulkOperations(operation);
		}

		/// <summary>
		/// Calls GetColumnAttributes, a separate statement method from the GetColumnAttribute used
		/// by SQLColAttribute, with the same argument order plus codepage.
		/// </summary>
		public int SQLColAttributes(IntPtr hstmt, ushort icol, ushort fDescType, IntPtr rgbDesc, short cbDescMax, IntPtr pcbDesc, IntPtr pfDesc)
		{
			OdbcTrace.Enter("SQLColAttributes");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnAttributes(icol, fDescType, rgbDesc, cbDescMax, pcbDesc, pfDesc, codepage);
		}

		/// <summary>
		/// Forwards four name and length pairs, catalog, schema, table, column, then codepage.
		/// </summary>
		public int SQLColumnPrivileges(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName, IntPtr szColumnName, short cbColumnName)
		{
			OdbcTrace.Enter("SQLColumnPrivileges");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnPrivileges(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, szColumnName, cbColumnName, codepage);
		}

		/// <summary>
		/// Forwards the parameter number and four output pointers; no encoding is passed.
		/// </summary>
		public int SQLDescribeParam(IntPtr hstmt, ushort ipar, IntPtr pfSqlType, IntPtr pcbParamDef, IntPtr pibScale, IntPtr pfNullable)
		{
			OdbcTrace.Enter("SQLDescribeParam");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.DescribeParameter(ipar, pfSqlType, pcbParamDef, pibScale, pfNullable);
		}

		/// <summary>
		/// Forwards fetch type, row number, the row-count pointer and the row-status pointer, with
		/// no encoding.
		/// </summary>
		public int SQLExtendedFetch(IntPtr hstmt, ushort fFetchType, long irow, IntPtr pcrow, IntPtr rgfRowStatus)
		{
			OdbcTrace.Enter("SQLExtendedFetch");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.ExtendedFetch(fFetchType, irow, pcrow, rgfRowStatus);
		}

		/// <summary>
		/// Forwards six name and length pairs, three for the primary-key table and then three for
		/// the foreign-key table, followed by codepage.
		/// </summary>
		public int SQLForeignKeys(IntPtr hstmt, IntPtr szPkCatalogName, short cbPkCatalogName, IntPtr szPkSchemaName, short cbPkSchemaName, IntPtr szPkTableName, short cbPkTableName, IntPtr szFkCatalogName, short cbFkCatalogName, IntPtr szFkSchemaName, short cbFkSchemaName, IntPtr szFkTableName, short cbFkTableName)
		{
			OdbcTrace.Enter("SQLForeignKeys");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetForeignKeys(szPkCatalogName, cbPkCatalogName, szPkSchemaName, cbPkSchemaName, szPkTableName, cbPkTableName, szFkCatalogName, cbFkCatalogName, szFkSchemaName, cbFkSchemaName, szFkTableName, cbFkTableName, codepage);
		}

		/// <summary>
		/// Takes only the statement handle and returns the result of OdbcStatement.MoreResults.
		/// </summary>
		public int SQLMoreResults(IntPtr hstmt)
		{
			OdbcTrace.Enter("SQLMoreResults");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.MoreResults();
		}

		/// <summary>
		/// Forwards the input text with its int length, the output buffer with its int maximum, the
		/// length pointer and codepage.
		/// </summary>
		public int SQLNativeSql(IntPtr hdbc, IntPtr szSqlStrIn, int cchSqlStrIn, IntPtr szSqlStr, int cchSqlStrMax, IntPtr pcbSqlStr)
		{
			OdbcTrace.Enter("SQLNativeSql");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.NativeSql(szSqlStrIn, cchSqlStrIn, szSqlStr, cchSqlStrMax, pcbSqlStr, codepage);
		}

		/// <summary>
		/// Forwards only the output pointer that receives the parameter count.
		/// </summary>
		public int SQLNumParams(IntPtr hstmt, IntPtr pcpar)
		{
			OdbcTrace.Enter("SQLNumParams");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetParameterCount(pcpar);
		}

		/// <summary>
		/// Sets attribute 22 from crow and then attribute 21 from pirow, in that order. A result
		/// other than zero is returned at once, and the second attribute is not set.
		/// </summary>
		public int SQLParamOptions(IntPtr hstmt, ulong crow, IntPtr pirow)
		{
			OdbcTrace.Enter("SQLParamOptions");
			
			int num = 0;
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			// crow goes through the same ulong-to-long-to-IntPtr conversion as
			// SQLSetConnectOption, and 0 is the length argument for both calls.
			if ((num = statement.SetAttribute(22, new IntPtr((long)crow), 0, codepage)) != (int)MelmeTroOdbcImp.SQL_RC_SUCCESS)
			{
				return num;
			}
			if ((num = statement.SetAttribute(21, pirow, 0, codepage)) != (int)MelmeTroOdbcImp.SQL_RC_SUCCESS)
			{
				return num;
			}
			// This is reached when both SetAttribute results were zero.
			return (int)MelmeTroOdbcImp.SQL_RC_SUCCESS;
		}

		/// <summary>
		/// Forwards three name and length pairs, catalog, schema, table, and codepage.
		/// </summary>
		public int SQLPrimaryKeys(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName)
		{
			OdbcTrace.Enter("SQLPrimaryKeys");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetPrimaryKeys(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, codepage);
		}

		/// <summary>
		/// Forwards four name and length pairs, with the procedure name third and the column name
		/// fourth, then codepage.
		/// </summary>
		public int SQLProcedureColumns(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szProcName, short cbProcName, IntPtr szColumnName, short cbColumnName)
		{
			OdbcTrace.Enter("SQLProcedureColumns");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetProcedureColumns(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szProcName, cbProcName, szColumnName, cbColumnName, codepage);
		}

		/// <summary>
		/// Forwards three name and length pairs ending with the procedure name, then codepage.
		/// </summary>
		public int SQLProcedures(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szProcName, short cbProcName)
		{
			OdbcTrace.Enter("SQLProcedures");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetProcedures(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szProcName, cbProcName, codepage);
		}

		/// <summary>
		/// Forwards row, option and lock values unchanged; no encoding is passed.
		/// </summary>
		public int SQLSetPos(IntPtr hstmt, ulong irow, ushort fOption, ushort fLock)
		{
			OdbcTrace.Enter("SQLSetPos");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetPosition(irow, fOption, fLock);
		}

		/// <summary>
		/// Forwards three name and length pairs, catalog, schema, table, and codepage.
		/// </summary>
		public int SQLTablePrivileges(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName)
		{
			OdbcTrace.Enter("SQLTablePrivileges");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTablePrivileges(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, codepage);
		}

		/// <summary>
		/// Forwards direction, the description buffer with its maximum and length pointer, the
		/// attribute buffer with its maximum and length pointer, and codepage.
		/// </summary>
		public int SQLDrivers(IntPtr henv, ushort fDirection, IntPtr szDriverDesc, short cbDriverDescMax, IntPtr pcbDriverDesc, IntPtr szDriverAttributes, short cbDrvrAttrMax, IntPtr pcbDrvrAttr)
		{
			OdbcTrace.Enter("SQLDrivers");
			
			OdbcEnvironment environment = HandleTable.Get(henv) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.GetDrivers(fDirection, szDriverDesc, cbDriverDescMax, pcbDriverDesc, szDriverAttributes, cbDrvrAttrMax, pcbDrvrAttr, codepage);
		}

		/// <summary>
		/// Unlike SQLBindParam and SQLSetParam, forwards the caller's own direction and buffer
		/// maximum in place of fixed values.
		/// </summary>
		public int SQLBindParameter(IntPtr hstmt, ushort ipar, short fParamType, short fCType, short fSqlType, ulong cbColDef, short ibScale, IntPtr rgbValue, long cbValueMax, IntPtr pcbValue)
		{
			OdbcTrace.Enter("SQLBindParameter");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.BindParameter(ipar, fParamType, fCType, fSqlType, cbColDef, ibScale, rgbValue, cbValueMax, pcbValue);
		}

		/// <summary>
		/// Forwards the window handle, both connection-string buffers with their lengths, the
		/// length pointer, the completion value and codepage.
		/// </summary>
		public int SQLDriverConnect(IntPtr hdbc, IntPtr hwnd, IntPtr szConnStrIn, short cbConnStrIn, IntPtr szConnStrOut, short cbConnStrOutMax, IntPtr pcbConnStrOut, ushort fDriverCompletion)
		{
			OdbcTrace.Enter("SQLDriverConnect");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.DriverConnect(hwnd, szConnStrIn, cbConnStrIn, szConnStrOut, cbConnStrOutMax, pcbConnStrOut, fDriverCompletion, codepage);
		}

		/// <summary>
		/// Forwards concurrency, the keyset row count and the rowset row count, plus codepage.
		/// </summary>
		public int SQLSetScrollOptions(IntPtr hstmt, ushort fConcurrency, long crowKeyset, ushort crowRowset)
		{
			OdbcTrace.Enter("SQLSetScrollOptions");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetScrollOptions(fConcurrency, crowKeyset, crowRowset, codepage);
		}

		/// <summary>
		/// From here each W method mirrors its non-W counterpart above argument for argument and
		/// passes unicode where that one passes codepage.
		/// </summary>
		public int SQLColAttributeW(IntPtr statementHandle, ushort columnNumber, ushort fieldIdentifier, IntPtr characterAttribute, short bufferLength, IntPtr stringLength, IntPtr numericAttribute)
		{
			OdbcTrace.Enter("SQLColAttributeW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnAttribute(columnNumber, fieldIdentifier, characterAttribute, bufferLength, stringLength, numericAttribute, this.unicode);
		}

		public int SQLColumnsW(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, IntPtr columnName, short nameLength4)
		{
			OdbcTrace.Enter("SQLColumnsW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumns(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, columnName, nameLength4, this.unicode);
		}

		/// <summary>
		/// Same three name and length pairs as SQLConnect, with unicode as the encoding.
		/// </summary>
		public int SQLConnectW(IntPtr connectionHandle, IntPtr serverName, short nameLength1, IntPtr userName, short nameLength2, IntPtr authentication, short nameLength3)
		{
			OdbcTrace.Enter("SQLConnectW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.Connect(serverName, nameLength1, userName, nameLength2, authentication, nameLength3, this.unicode);
		}

		public int SQLDataSourcesW(IntPtr environmentHandle, ushort direction, IntPtr serverName, short bufferLength1, IntPtr nameLength1, IntPtr description, short bufferLength2, IntPtr nameLength2)
		{
			OdbcTrace.Enter("SQLDataSourcesW");
			
			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.GetDataSources(direction, serverName, bufferLength1, nameLength1, description, bufferLength2, nameLength2, this.unicode);
		}

		public int SQLDescribeColW(IntPtr statementHandle, ushort columnNumber, IntPtr columnName, short bufferLength, IntPtr nameLength, IntPtr dataType, IntPtr columnSize, IntPtr decimalDigits, IntPtr nullable)
		{
			OdbcTrace.Enter("SQLDescribeColW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.DescribeColumn(columnNumber, columnName, bufferLength, nameLength, dataType, columnSize, decimalDigits, nullable, this.unicode);
		}

		/// <summary>
		/// Keeps the environment, connection, statement search order of SQLError, so a valid
		/// environment handle still hides the other two.
		/// </summary>
		public int SQLErrorW(IntPtr environmentHandle, IntPtr connectionHandle, IntPtr statementHandle, IntPtr sqlstate, IntPtr nativeError, IntPtr messageText, short bufferLength, IntPtr textLength)
		{
			OdbcTrace.Enter("SQLErrorW");
			
			OdbcEnvironment environment = HandleTable.Get(environmentHandle) as OdbcEnvironment;
			if (environment != null)
			{
				return environment.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, this.unicode);
			}
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection != null)
			{
				return connection.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, this.unicode);
			}
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement != null)
			{
				return statement.GetError(sqlstate, nativeError, messageText, bufferLength, textLength, this.unicode);
			}

			return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
		}

		public int SQLExecDirectW(IntPtr statementHandle, IntPtr statementText, int textLength)
		{
			OdbcTrace.Enter("SQLExecDirectW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.ExecuteDirect(statementText, textLength, this.unicode);
		}

		public int SQLGetConnectAttrW(IntPtr connectionHandle, int attribute, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetConnectAttrW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetAttribute(attribute, value, bufferLength, stringLength, this.unicode);
		}

		/// <summary>
		/// Keeps the -1 buffer length and IntPtr.Zero length pointer of SQLGetConnectOption.
		/// </summary>
		public int SQLGetConnectOptionW(IntPtr connectionHandle, ushort option, IntPtr value)
		{
			OdbcTrace.Enter("SQLGetConnectOptionW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetAttribute(option, value, -1, IntPtr.Zero, this.unicode);
		}

		public int SQLGetCursorNameW(IntPtr statementHandle, IntPtr cursorName, short bufferLength, IntPtr nameLength)
		{
			OdbcTrace.Enter("SQLGetCursorNameW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetCursorName(cursorName, bufferLength, nameLength, this.unicode);
		}

		/// <summary>
		/// Widens bufferLength to long just as SQLGetDescField does.
		/// </summary>
		public int SQLGetDescFieldW(IntPtr descriptorHandle, short recNumber, short fieldIdentifier, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetDescFieldW");
			
			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.GetField(recNumber, fieldIdentifier, value, (long)bufferLength, stringLength, this.unicode);
		}

		public int SQLGetDescRecW(IntPtr descriptorHandle, short recNumber, IntPtr name, short bufferLength, IntPtr stringLength, IntPtr type, IntPtr subType, IntPtr length, IntPtr precision, IntPtr scale, IntPtr nullable)
		{
			OdbcTrace.Enter("SQLGetDescRecW");
			
			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.GetRecord(recNumber, name, bufferLength, stringLength, type, subType, length, precision, scale, nullable, this.unicode);
		}

		/// <summary>
		/// A handle that does not cast to OdbcHandle returns 100 here too.
		/// </summary>
		public int SQLGetDiagFieldW(short handleType, IntPtr handle, short recNumber, short diagIdentifier, IntPtr diagInfo, short bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetDiagFieldW");
			
			OdbcHandle odbcHandle = HandleTable.Get(handle) as OdbcHandle;
			if (odbcHandle == null)
			{
				return (int)MelmeTroOdbcImp.SQL_NO_DATA_FOUND;
			}
			return odbcHandle.GetDiagField(recNumber, diagIdentifier, diagInfo, bufferLength, stringLength, this.unicode);
		}

		/// <summary>
		/// Same 100 result on a failed cast as SQLGetDiagRec, with unicode passed on success.
		/// </summary>
		public int SQLGetDiagRecW(short handleType, IntPtr handle, short recNumber, IntPtr sqlstate, IntPtr nativeError, IntPtr messageText, short bufferLength, IntPtr textLength)
		{
			OdbcTrace.Enter("SQLGetDiagRecW");
			
			OdbcHandle odbcHandle = HandleTable.Get(handle) as OdbcHandle;
			if (odbcHandle == null)
			{
				return (int)MelmeTroOdbcImp.SQL_NO_DATA_FOUND;
			}
			return odbcHandle.GetDiagRec(recNumber, sqlstate, nativeError, messageText, bufferLength, textLength, this.unicode);
		}

		public int SQLGetInfoW(IntPtr connectionHandle, ushort infoType, IntPtr infoValue, short bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetInfoW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.GetInfo(infoType, infoValue, bufferLength, stringLength, this.unicode);
		}

		public int SQLGetStmtAttrW(IntPtr statementHandle, int attribute, IntPtr value, int bufferLength, IntPtr stringLength)
		{
			OdbcTrace.Enter("SQLGetStmtAttrW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetAttribute(attribute, value, bufferLength, stringLength, this.unicode);
		}

		public int SQLGetTypeInfoW(IntPtr statementHandle, short dataType)
		{
			OdbcTrace.Enter("SQLGetTypeInfoW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTypeInfo(dataType, this.unicode);
		}

		public int SQLPrepareW(IntPtr statementHandle, IntPtr statementText, int textLength)
		{
			OdbcTrace.Enter("SQLPrepareW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.Prepare(statementText, textLength, this.unicode);
		}

		public int SQLSetConnectAttrW(IntPtr connectionHandle, int attribute, IntPtr value, int stringLength)
		{
			OdbcTrace.Enter("SQLSetConnectAttrW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.SetAttribute(attribute, value, stringLength, this.unicode);
		}

		/// <summary>
		/// Same ulong-to-long-to-IntPtr conversion as SQLSetConnectOption, held in iptr before the
		/// call, with 0 as the length.
		/// </summary>
		public int SQLSetConnectOptionW(IntPtr connectionHandle, ushort option, ulong value)
		{
			OdbcTrace.Enter("SQLSetConnectOptionW");
			
			OdbcConnection connection = HandleTable.Get(connectionHandle) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			IntPtr iptr = new IntPtr((long)value);
			return connection.SetAttribute(option, iptr, 0, this.unicode);
		}

		public int SQLSetCursorNameW(IntPtr statementHandle, IntPtr cursorName, short nameLength)
		{
			OdbcTrace.Enter("SQLSetCursorNameW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetCursorName(cursorName, nameLength, this.unicode);
		}

		/// <summary>
		/// Forwards the long bufferLength unchanged, as SQLSetDescField does.
		/// </summary>
		public int SQLSetDescFieldW(IntPtr descriptorHandle, short recNumber, short fieldIdentifier, IntPtr value, long bufferLength)
		{
			OdbcTrace.Enter("SQLSetDescFieldW");
			
			OdbcDescriptor descriptor = HandleTable.Get(descriptorHandle) as OdbcDescriptor;
			if (descriptor == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return descriptor.SetField(recNumber, fieldIdentifier, value, bufferLength, this.unicode);
		}

		public int SQLSetStmtAttrW(IntPtr statementHandle, int attribute, IntPtr value, int stringLength)
		{
			OdbcTrace.Enter("SQLSetStmtAttrW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.SetAttribute(attribute, value, stringLength, unicode);
		}

		public int SQLSpecialColumnsW(IntPtr statementHandle, ushort identifierType, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, ushort scope, ushort nullable)
		{
			OdbcTrace.Enter("SQLSpecialColumnsW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetSpecialColumns(identifierType, catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, scope, nullable, unicode);
		}

		public int SQLStatisticsW(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, ushort unique, ushort reserved)
		{
			OdbcTrace.Enter("SQLStatisticsW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetStatistics(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, unique, reserved, unicode);
		}

		public int SQLTablesW(IntPtr statementHandle, IntPtr catalogName, short nameLength1, IntPtr schemaName, short nameLength2, IntPtr tableName, short nameLength3, IntPtr tableType, short nameLength4)
		{
			OdbcTrace.Enter("SQLTablesW");
			
			OdbcStatement statement = HandleTable.Get(statementHandle) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTables(catalogName, nameLength1, schemaName, nameLength2, tableName, nameLength3, tableType, nameLength4, unicode);
		}

		public int SQLBrowseConnectW(IntPtr hdbc, IntPtr szConnStrIn, short cbConnStrIn, IntPtr szConnStrOut, short cbConnStrOutMax, IntPtr pcbConnStrOut)
		{
			OdbcTrace.Enter("SQLBrowseConnectW");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.BrowseConnect(szConnStrIn, cbConnStrIn, szConnStrOut, cbConnStrOutMax, pcbConnStrOut, this.unicode);
		}

		public int SQLColAttributesW(IntPtr hstmt, ushort icol, ushort fDescType, IntPtr rgbDesc, short cbDescMax, IntPtr pcbDesc, IntPtr pfDesc)
		{
			OdbcTrace.Enter("SQLColAttributesW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnAttributes(icol, fDescType, rgbDesc, cbDescMax, pcbDesc, pfDesc, this.unicode);
		}

		public int SQLColumnPrivilegesW(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName, IntPtr szColumnName, short cbColumnName)
		{
			OdbcTrace.Enter("SQLColumnPrivilegesW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetColumnPrivileges(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, szColumnName, cbColumnName, this.unicode);
		}

		public int SQLForeignKeysW(IntPtr hstmt, IntPtr szPkCatalogName, short cbPkCatalogName, IntPtr szPkSchemaName, short cbPkSchemaName, IntPtr szPkTableName, short cbPkTableName, IntPtr szFkCatalogName, short cbFkCatalogName, IntPtr szFkSchemaName, short cbFkSchemaName, IntPtr szFkTableName, short cbFkTableName)
		{
			OdbcTrace.Enter("SQLForeignKeysW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetForeignKeys(szPkCatalogName, cbPkCatalogName, szPkSchemaName, cbPkSchemaName, szPkTableName, cbPkTableName, szFkCatalogName, cbFkCatalogName, szFkSchemaName, cbFkSchemaName, szFkTableName, cbFkTableName, this.unicode);
		}

		public int SQLNativeSqlW(IntPtr hdbc, IntPtr szSqlStrIn, int cchSqlStrIn, IntPtr szSqlStr, int cchSqlStrMax, IntPtr pcbSqlStr)
		{
			OdbcTrace.Enter("SQLNativeSqlW");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return connection.NativeSql(szSqlStrIn, cchSqlStrIn, szSqlStr, cchSqlStrMax, pcbSqlStr, this.unicode);
		}

		public int SQLPrimaryKeysW(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName)
		{
			OdbcTrace.Enter("SQLPrimaryKeysW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetPrimaryKeys(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, this.unicode);
		}

		public int SQLProcedureColumnsW(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szProcName, short cbProcName, IntPtr szColumnName, short cbColumnName)
		{
			OdbcTrace.Enter("SQLProcedureColumnsW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetProcedureColumns(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szProcName, cbProcName, szColumnName, cbColumnName, this.unicode);
		}

		public int SQLProceduresW(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szProcName, short cbProcName)
		{
			OdbcTrace.Enter("SQLProceduresW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetProcedures(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szProcName, cbProcName, this.unicode);
		}

		public int SQLTablePrivilegesW(IntPtr hstmt, IntPtr szCatalogName, short cbCatalogName, IntPtr szSchemaName, short cbSchemaName, IntPtr szTableName, short cbTableName)
		{
			OdbcTrace.Enter("SQLTablePrivilegesW");
			
			OdbcStatement statement = HandleTable.Get(hstmt) as OdbcStatement;
			if (statement == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return statement.GetTablePrivileges(szCatalogName, cbCatalogName, szSchemaName, cbSchemaName, szTableName, cbTableName, this.unicode);
		}

		public int SQLDriversW(IntPtr henv, ushort fDirection, IntPtr szDriverDesc, short cbDriverDescMax, IntPtr pcbDriverDesc, IntPtr szDriverAttributes, short cbDrvrAttrMax, IntPtr pcbDrvrAttr)
		{
			OdbcTrace.Enter("SQLDriversW");
			
			OdbcEnvironment environment = HandleTable.Get(henv) as OdbcEnvironment;
			if (environment == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			return environment.GetDrivers(fDirection, szDriverDesc, cbDriverDescMax, pcbDriverDesc, szDriverAttributes, cbDrvrAttrMax, pcbDrvrAttr, this.unicode);
		}

		/// <summary>
		/// The result is held in rc and returned unchanged.
		/// </summary>
		public int SQLDriverConnectW(IntPtr hdbc, IntPtr hwnd, IntPtr szConnStrIn, short cbConnStrIn, IntPtr szConnStrOut, short cbConnStrOutMax, IntPtr pcbConnStrOut, ushort fDriverCompletion)
		{
			OdbcTrace.Enter("SQLDriverConnectW");
			
			OdbcConnection connection = HandleTable.Get(hdbc) as OdbcConnection;
			if (connection == null)
			{
				return (int)MelmeTroOdbcImp.SQL_RC_ERROR;
			}
			int rc = connection.DriverConnect(hwnd, szConnStrIn, cbConnStrIn, szConnStrOut, cbConnStrOutMax, pcbConnStrOut, fDriverCompletion, this.unicode);
			
			return rc;
		}
		
		/// <summary>
		/// Resets only codepage; unicode keeps its default of 0 until an environment is registered.
		/// </summary>
		private void Init()
		{
			codepage = 0;
		}
	}
}

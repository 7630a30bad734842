/*
 * Maps numeric error codes to English messages and wraps them in plain System.Exception objects.
 * The codes are grouped by hundreds: general and timeout errors, connection state, data reader
 * state, function and table-definition rules, offline use, and unknown errors. Callers pass one of
 * the constants to CreateException or CreateExceptionWithDetail, and both take their text from
 * GetMessage.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging{
internal sealed class ErrorMessages3{
internal const int GeneralError = 100;
internal const int CommandTimeout = 101;
internal const int ConnectionAlreadyOpen = 200;
internal const int ConnectionClosed = 201;
internal const int InvalidConnectionState = 202;
internal const int ConnectionOpenFailed = 203;
internal const int ConnectionLost = 210;
internal const int TransactionError = 220;
internal const int NoConnectionObject = 240;
internal const int ReaderClosed = 300;
internal const int ReaderNotRead  = 301;
internal const int ReaderPastLastRecord = 302;
internal const int ReaderColumnError = 311;
internal const int ReaderIndexError = 312;
internal const int ReaderTypeError = 313;
internal const int ReaderNullError = 314;
internal const int FunctionError = 400;
internal const int UnresolvedFunctionName = 401;
internal const int JoinNotSupported = 402;
internal const int OrderByRequiredForLimit = 403;
internal const int RenameNotSupported = 404;
internal const int PrimaryKeyRequired = 405;
internal const int AutoIncrementNotKey  = 406;
internal const int SingleAutoIncrementField = 407;
internal const int AutoIncrementNotInteger  = 408;
internal const int SinglePrimaryKeyWithAutoIncrement  = 409;
internal const int OfflineCommand=450;
internal const int UnknownError=500;
internal static Exception CreateException(int code){ return new Exception(GetMessage(code)); }
/// <summary>
/// Example: ConnectionClosed with detail "x" gives the closed-connection message followed by ":x".
/// </summary>
internal static Exception CreateExceptionWithDetail(int code,string detail){ return new Exception(GetMessage(code)+":"+detail); }
/// <summary>
/// Some constants have no case here, such as GeneralError, ConnectionLost, TransactionError,
/// ReaderColumnError, FunctionError and UnknownError. These, and any unknown number, give an empty
/// string, so their exceptions carry an empty message, or only ":" plus the detail.
/// </summary>
internal static String GetMessage(int code){ switch(code) { 
case CommandTimeout: return "The command could not be executed within the specified timeout.";
case NoConnectionObject: return "You must specify a connection object before executing the command."; 
case ConnectionClosed: return "Cannot execute a command on a closed connection.";
case ConnectionAlreadyOpen: return "The connection is already open.";
case ReaderNotRead: return "Cannot access values on result set without calling Read() at least once.";
case ReaderClosed: return "Cannot read a closed data reader.";
case ReaderPastLastRecord: return "Cannot read past the last record in the result set.";
case OfflineCommand: return "The specified command cannot be executed when offline.";
case UnresolvedFunctionName: return "Unable to resolve the function name.";
case JoinNotSupported: return "Cannot execute the command. SQL join is not supported.";
case OrderByRequiredForLimit: return "SQL Server requires OrderBy clause to be set when Limit is used.";
case RenameNotSupported: return "The cache database selected does not support for renaming a table.";
case PrimaryKeyRequired: return "The primary key must be specified to make changes.";
case AutoIncrementNotKey: return "The auto-increment field must be a primary key.";
case SingleAutoIncrementField: return "The table can only have one auto-increment field.";
case AutoIncrementNotInteger: return "The auto-increment field must be an integer.";
case SinglePrimaryKeyWithAutoIncrement: return "The table can only have one primary key when there is a auto-increment field.";
}return"";} 
 /// <summary>
 /// Returns the given exception unchanged.
 /// </summary>
 internal static Exception Unwrap(Exception error){return error;}
}
}

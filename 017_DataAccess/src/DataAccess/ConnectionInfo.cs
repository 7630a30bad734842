/*
 * Holds the details of one client connection: login values, session identity, network endpoint,
 * server program data and links to the daemon and data model. GetDatabases and GetDriverName read
 * the data model, so DataModel must be set before either is called. GetDriverName also depends on
 * DatabaseName.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using TDS.Core;

namespace DataAccess;

internal sealed class ConnectionInfo
{
	public AbstractDaemon Daemon;

	public short ClientVersion;

	public int PacketSize;

	public string UserName;

	public long Uptime;

	public TDS_COLLATION Collation;

	public TDS_PL_OPTION LoginOptions;

	public string ServerName;

	public string DatabaseName;

	public string ConnectionId;

	public string Language;

	public TDSSettings Settings;

	public TDSVariables Variables;

	public MIRORELDateTime LoginTime;

	public TDSVariables SessionVariables;

	public string HostName;

	public short SessionId;

	public string AppName;

	public int ClientProcessId;

	public int Options;

	public string ClientInterface;

	public DataModelBase DataModel;

	public ICloudDaemonEvent DaemonEvents;

	public string RemoteAddress;

	public int RemotePort;

	/// <summary>
	/// The server program's name, version and sub-build, as the login acknowledgement and the
	/// pre-login reply give them.
	/// </summary>
	public string ProgramName;

	public int ProgramVersion;

	public short ProgramSubBuild;

	public string ProtocolName;

	/// <summary>
	/// This field is static, so every instance shares the same buffer, and the static constructor
	/// starts it as null.
	/// </summary>
	public static byte[] SharedBuffer;

	/// <summary>
	/// Asks the data model for every database name, looks up each one and skips NullDbInfo
	/// placeholders, so the result can be an empty array.
	/// </summary>
	public DbInfoBase[] GetDatabases()
	{
		JavaArrayList<DbInfoBase> list = new JavaArrayList<DbInfoBase>();
		Array names = DataModel.ListDatabases();
		foreach (string name in names)
		{
			object database = DataModel.GetDatabase(name);
			if (!(database is NullDbInfo))
			{
				list.Add(database as DbInfoBase);
			}
		}
		Array array = list.ToArray(typeof(DbInfoBase));
		return array as DbInfoBase[];
	}

	public string GetDriverName()
	{
		// A null or empty database name returns a fixed string without looking anything up in the
		// data model.
		if (Utilities.IsNullOrEmpty(DatabaseName))
		{
			return ResponseParser.DecodeStringAlternate(2, 333513040, 'v');
		}
		DbInfoBase database = DataModel.GetDatabase(DatabaseName) as DbInfoBase;
		// If the name does not resolve to a DbInfoBase, a different fixed string is returned.
		if (database == null)
		{
			return ResponseParser.DecodeStringAlternate(6, 333513044, '\0');
		}
		return database.GetDriverName();
	}

	static ConnectionInfo()
	{
		QueryNormalizer2.RegisterResourceResolver();
		SharedBuffer = null;
	}
}

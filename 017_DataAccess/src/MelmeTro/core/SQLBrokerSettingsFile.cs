using System;
using System.IO;
using System.Text;
using DataAccess;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The gateway's settings store: one INI file (IniFile) in the user's settings folder, a
	/// section for the advanced settings, the SSH gateway, each user and each service with its
	/// databases and privileges. A number that does not read is recorded as an error and keeps its
	/// default; a missing file gives the defaults.
	/// </summary>
	internal sealed class SQLBrokerSettingsFile : SQLBrokerSettingsBuilder
	{
		private readonly string path;
		private IniFile ini;

		public SQLBrokerSettingsFile(string path)
		{
			this.path = path;
		}

		public static string DefaultPath
		{
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLBroker"), "SQLBroker.ini"); }
		}

		public override JavaArrayList<SQLBrokerServiceInfo> ReadServices()
		{
			ini = File.Exists(path) ? IniFile.Load(path) : new IniFile();
			JavaArrayList<SQLBrokerServiceInfo> services = new JavaArrayList<SQLBrokerServiceInfo>();
			for (int i = 0; ini.HasSection("Service." + i); i++)
			{
				string section = "Service." + i;
				SQLBrokerServiceInfo service = new SQLBrokerServiceInfo();
				service.Name = ini.GetProperty(section, "Name");
				service.ServiceType = ini.GetProperty(section, "ServiceType");
				service.LocalHost = ini.GetProperty(section, "LocalHost");
				service.LocalPort = ReadInt(section, "LocalPort", 0);
				service.RemoteListeningPort = ReadInt(section, "RemoteListeningPort", 0);
				service.EnableSSL = ReadBool(section, "EnableSSL");
				service.ExposeOnGateway = ReadBool(section, "ExposeOnGateway");
				service.StartupType = ReadInt(section, "StartupType", 0);
				service.Logs = ReadLogs(section);
				service.Databases = new JavaArrayList<SQLBrokerDatabaseInfo>();
				for (int j = 0; ini.HasSection(section + ".Database." + j); j++)
				{
					string part = section + ".Database." + j;
					SQLBrokerDatabaseInfo database = new SQLBrokerDatabaseInfo();
					database.Name = ini.GetProperty(part, "Name");
					database.Alias = ini.GetProperty(part, "Alias");
					database.Driver = ini.GetProperty(part, "Driver");
					database.ConnectionString = ini.GetProperty(part, "ConnectionString");
					service.Databases.Add(database);
				}
				service.Privileges = new JavaArrayList<SQLBrokerPrivilegeInfo>();
				for (int j = 0; ini.HasSection(section + ".Privilege." + j); j++)
				{
					string part = section + ".Privilege." + j;
					SQLBrokerPrivilegeInfo privilege = new SQLBrokerPrivilegeInfo();
					privilege.Username = ini.GetProperty(part, "Username");
					privilege.ServiceName = service.Name;
					privilege.Privileges = ReadInt(part, "Privileges", 0);
					service.Privileges.Add(privilege);
				}
				services.Add(service);
			}
			return services;
		}

		public override JavaArrayList<SQLBrokerUserInfo> ReadUsers()
		{
			JavaArrayList<SQLBrokerUserInfo> users = new JavaArrayList<SQLBrokerUserInfo>();
			for (int i = 0; ini.HasSection("User." + i); i++)
			{
				SQLBrokerUserInfo user = new SQLBrokerUserInfo();
				user.Username = ini.GetProperty("User." + i, "Username");
				user.Password = ini.GetProperty("User." + i, "Password");
				user.IsAdmin = ReadBool("User." + i, "IsAdmin");
				users.Add(user);
			}
			return users;
		}

		/// <summary>
		/// Without a stored section: an idle timeout of 20 minutes, at most 5 connections, logging
		/// off (the defaults the INI migration gives).
		/// </summary>
		public override SQLBrokerAdvancedInfo ReadAdvanced()
		{
			SQLBrokerAdvancedInfo advanced = new SQLBrokerAdvancedInfo();
			advanced.RunAsService = ReadBool("Advanced", "RunAsService");
			advanced.AllowAllDrivers = ReadBool("Advanced", "AllowAllDrivers");
			advanced.IdleConnectionTimeout = ReadInt("Advanced", "IdleConnectionTimeout", 20);
			advanced.MaxConnections = ReadInt("Advanced", "MaxConnections", 5);
			advanced.Logs = ReadLogs("Advanced");
			advanced.SslCertificate = ReadCertificate("Advanced", "SslCertificate");
			return advanced;
		}

		/// <summary>
		/// Without a stored section: port 22 and one reconnect attempt, the least the window's
		/// fields take.
		/// </summary>
		public override SQLBrokerSSHGatewayInfo ReadSSHGateway()
		{
			SQLBrokerSSHGatewayInfo gateway = new SQLBrokerSSHGatewayInfo();
			gateway.Host = ini.GetProperty("SSHGateway", "Host");
			gateway.Port = ReadInt("SSHGateway", "Port", 22);
			gateway.Username = ini.GetProperty("SSHGateway", "Username");
			gateway.Password = ini.GetProperty("SSHGateway", "Password");
			gateway.AuthMode = ReadInt("SSHGateway", "AuthMode", 0);
			gateway.ClientCertificate = ReadCertificate("SSHGateway", "ClientCertificate");
			gateway.SSHServerFingerprint = ini.GetProperty("SSHGateway", "SSHServerFingerprint");
			gateway.Timeout = ReadInt("SSHGateway", "Timeout", 0);
			gateway.AutoReconnect = ReadBool("SSHGateway", "AutoReconnect");
			gateway.ReconnectCount = ReadInt("SSHGateway", "ReconnectCount", 1);
			gateway.ReconnectInterval = ReadInt("SSHGateway", "ReconnectInterval", 0);
			return gateway;
		}

		public override void WriteServices(JavaArrayList<SQLBrokerServiceInfo> services)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; services != null && i < services.Size(); i++)
			{
				SQLBrokerServiceInfo service = services.Get(i);
				string section = "Service." + i;
				WriteSection(text, section, "Name", service.Name, "ServiceType", service.ServiceType, "LocalHost", service.LocalHost,
					"LocalPort", service.LocalPort, "RemoteListeningPort", service.RemoteListeningPort, "EnableSSL", service.EnableSSL,
					"ExposeOnGateway", service.ExposeOnGateway, "StartupType", service.StartupType);
				WriteLogs(text, service.Logs);
				for (int j = 0; service.Databases != null && j < service.Databases.Size(); j++)
				{
					SQLBrokerDatabaseInfo database = service.Databases.Get(j);
					WriteSection(text, section + ".Database." + j, "Name", database.Name, "Alias", database.Alias, "Driver", database.Driver,
						"ConnectionString", database.ConnectionString);
				}
				for (int j = 0; service.Privileges != null && j < service.Privileges.Size(); j++)
				{
					SQLBrokerPrivilegeInfo privilege = service.Privileges.Get(j);
					WriteSection(text, section + ".Privilege." + j, "Username", privilege.Username, "Privileges", privilege.Privileges);
				}
			}
			WritePart("Service.", text);
		}

		public override void WriteUsers(JavaArrayList<SQLBrokerUserInfo> users)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; users != null && i < users.Size(); i++)
			{
				SQLBrokerUserInfo user = users.Get(i);
				WriteSection(text, "User." + i, "Username", user.Username, "Password", user.Password, "IsAdmin", user.IsAdmin);
			}
			WritePart("User.", text);
		}

		public override void WriteAdvanced(SQLBrokerAdvancedInfo advanced)
		{
			StringBuilder text = new StringBuilder();
			if (advanced != null)
			{
				WriteSection(text, "Advanced", "RunAsService", advanced.RunAsService, "AllowAllDrivers", advanced.AllowAllDrivers,
					"IdleConnectionTimeout", advanced.IdleConnectionTimeout, "MaxConnections", advanced.MaxConnections);
				WriteLogs(text, advanced.Logs);
				WriteCertificate(text, "SslCertificate", advanced.SslCertificate);
			}
			WritePart("Advanced", text);
		}

		public override void WriteSSHGateway(SQLBrokerSSHGatewayInfo gateway)
		{
			StringBuilder text = new StringBuilder();
			if (gateway != null)
			{
				WriteSection(text, "SSHGateway", "Host", gateway.Host, "Port", gateway.Port, "Username", gateway.Username,
					"Password", gateway.Password, "AuthMode", gateway.AuthMode, "SSHServerFingerprint", gateway.SSHServerFingerprint,
					"Timeout", gateway.Timeout, "AutoReconnect", gateway.AutoReconnect, "ReconnectCount", gateway.ReconnectCount,
					"ReconnectInterval", gateway.ReconnectInterval);
				WriteCertificate(text, "ClientCertificate", gateway.ClientCertificate);
			}
			WritePart("SSHGateway", text);
		}

		private SQLBrokerLogInfo ReadLogs(string section)
		{
			SQLBrokerLogInfo logs = new SQLBrokerLogInfo();
			logs.Enabled = ReadBool(section, "LogEnabled");
			logs.LogFile = ini.GetProperty(section, "LogFile");
			logs.LogMode = ReadInt(section, "LogMode", 0);
			logs.LogRotation = ReadInt(section, "LogRotation", 0);
			return logs;
		}

		private static void WriteLogs(StringBuilder text, SQLBrokerLogInfo logs)
		{
			if (logs != null)
			{
				WriteValues(text, "LogEnabled", logs.Enabled, "LogFile", logs.LogFile, "LogMode", logs.LogMode, "LogRotation", logs.LogRotation);
			}
		}

		/// <summary>
		/// A certificate is kept as its four parts: store type, store, store password, subject.
		/// </summary>
		private Certificate ReadCertificate(string section, string name)
		{
			string store = ini.GetProperty(section, name + "Store");
			if (store == null)
			{
				return null;
			}
			return new Certificate(ReadInt(section, name + "StoreType", 0), store, ini.GetProperty(section, name + "Password"),
				ini.GetProperty(section, name + "Subject"));
		}

		private static void WriteCertificate(StringBuilder text, string name, Certificate certificate)
		{
			if (certificate != null)
			{
				WriteValues(text, name + "StoreType", certificate.GetStoreType(), name + "Store", Encoding.UTF8.GetString(certificate.GetStoreBytes()), name + "Password", certificate.GetPassword(),
					name + "Subject", certificate.GetSubjectName());
			}
		}

		private int ReadInt(string section, string key, int value)
		{
			string text = ini.GetProperty(section, key);
			if (!Utilities.IsNullOrEmpty(text))
			{
				try
				{
					value = int.Parse(text);
				}
				catch (Exception e)
				{
					AddError(section, key, e);
				}
			}
			return value;
		}

		private bool ReadBool(string section, string key)
		{
			return Utilities.EqualIgnoreCase(ini.GetProperty(section, key), "true");
		}

		private static void WriteSection(StringBuilder text, string section, params object[] values)
		{
			text.Append('[').Append(section).Append(']').AppendLine();
			WriteValues(text, values);
		}

		private static void WriteValues(StringBuilder text, params object[] values)
		{
			for (int i = 0; i < values.Length; i += 2)
			{
				if (values[i + 1] != null)
				{
					string value = values[i + 1] is bool ? ((bool)values[i + 1] ? "true" : "false") : values[i + 1].ToString();
					text.Append(values[i]).Append('=').Append(IniFile.IniEscape(value)).AppendLine();
				}
			}
		}

		/// <summary>
		/// Replaces the sections whose names start with prefix by text, keeping the others.
		/// </summary>
		private void WritePart(string prefix, StringBuilder text)
		{
			StringBuilder file = new StringBuilder();
			bool kept = true;
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string trimmed = line.Trim();
					if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
					{
						kept = !trimmed.Substring(1).StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
					}
					if (kept && trimmed.Length != 0)
					{
						file.AppendLine(line);
					}
				}
			}
			file.Append(text);
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(folder);
			File.WriteAllText(path, file.ToString());
		}
	}
}

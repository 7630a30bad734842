using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Reads and writes the gateway's settings in a store; a subclass reads and writes each part.
	/// Problems met while reading are collected (category, attribute, error) instead of thrown.
	/// </summary>
	internal abstract partial class SQLBrokerSettingsBuilder
	{
		private JavaArrayList<object[]> errors = new JavaArrayList<object[]>();

		public abstract JavaArrayList<SQLBrokerServiceInfo> ReadServices();

		public abstract JavaArrayList<SQLBrokerUserInfo> ReadUsers();

		public abstract SQLBrokerAdvancedInfo ReadAdvanced();

		/// <summary>
		/// A store without SSH gateway settings gives the defaults (no gateway host).
		/// </summary>
		public virtual SQLBrokerSSHGatewayInfo ReadSSHGateway()
		{
			return new SQLBrokerSSHGatewayInfo();
		}

		public abstract void WriteServices(JavaArrayList<SQLBrokerServiceInfo> services);

		public abstract void WriteUsers(JavaArrayList<SQLBrokerUserInfo> users);

		public abstract void WriteAdvanced(SQLBrokerAdvancedInfo advanced);

		/// <summary>
		/// A store without SSH gateway settings keeps none.
		/// </summary>
		public virtual void WriteSSHGateway(SQLBrokerSSHGatewayInfo gateway)
		{
		}

		public object ReadSettings()
		{
			errors.Clear();
			SQLBrokerSettings settings = new SQLBrokerSettings();
			settings.Services = ReadServices();
			settings.Users = ReadUsers();
			settings.Advanced = ReadAdvanced();
			settings.SSHGateway = ReadSSHGateway();
			return settings;
		}

		public void WriteSettings(SQLBrokerSettings settings)
		{
			WriteServices(settings.Services);
			WriteUsers(settings.Users);
			WriteAdvanced(settings.Advanced);
			WriteSSHGateway(settings.SSHGateway);
		}

		protected void AddError(string category, string attribute, Exception error)
		{
			errors.Add(new object[] { category, attribute, error });
		}

		public int GetErrors()
		{
			return errors.Size();
		}

		public string GetErrorCategory(int index)
		{
			return (string)errors.Get(index)[0];
		}

		public string GetErrorAttribute(int index)
		{
			return (string)errors.Get(index)[1];
		}

		public Exception GetErrorException(int index)
		{
			return (Exception)errors.Get(index)[2];
		}
	}
}

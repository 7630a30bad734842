/*
 * Abstract base for function resolvers that also hold a data connection. Resolving, looking up,
 * registering and server-side checks are left to subclasses, while SetConnection stores the
 * connection that GetConnection returns.
 */
using System.Security.Cryptography;
using System.Net.NetworkInformation;

using EvdeFen.Sql;

namespace MelmeTro.core
{
	public abstract class GeneralFunctionResolverExtension: IFunctionResolver, ISupportConnection {
		/// <summary>
		/// Set only by SetConnection, so GetConnection returns null until a connection is assigned.
		/// </summary>
		protected internal IDataConnection _conn;

		public abstract IFunction ResolveFunction(SqlFormulaColumn formula);

		public abstract IFunction GetRegisteredFunction(string name, int searchOptions);
	
		public abstract void Register(IFunction function);
	
		public abstract bool IsServerSideFunction(string tableName, SqlFormulaColumn formula);

		public void SetConnection(IDataConnection conn) {
			_conn = conn;
		}

		public IDataConnection GetConnection()
		{
			return _conn as IDataConnection;
		}

		public IFunction GetCompatibleFunction(SqlFormulaColumn formula)
		{
			// This is not virtual and returns null for any formula.
			return null as IFunction;
		}

		/// <summary>
		/// Plain field container for a mail session, holding server, credentials, message content,
		/// addresses and options, with no behaviour of its own.
		/// </summary>
		internal sealed class SmtpSession {
			internal int Timeout;
			internal bool IsConnected;
			internal string Host;
			internal string UserName;
			internal string Password;
			internal string Subject;
			internal string DataTypeRegistry;
			internal string Recipient;
			internal string Body;
			internal bool IsHtml;
			internal byte[] Attachment;
			internal int Port;
			internal nsoftware.core.ISmtpEvents Events;
			internal string ReplyTo;
			internal string Charset;
			internal bool UseSsl;
			internal DataAccess.ItemList PrimaryAddresses;
			internal DataAccess.ItemList CopyAddresses;
			internal string Organization;
			internal string Footer;
		}
	}

}

/*
 * Base for value resolvers that read from a connection: subclasses implement Resolve, and
 * CreateConnectedCommand prepares an executor from a session kept per instance and attaches the
 * connection to it.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class ConnectionScopedProvider : IValueResolver
	{
		protected internal TemplateEngine Session;

		protected internal RequestContext3 CreateConnectedCommand(ConnectionBase connection)
		{
			// The first call looks the session up from the connection; later calls only reset it,
			// so the instance keeps the session found for its first connection.
			if (Session == null)
			{
				Session = DataAccessBase.FindDriverAssembly(connection);
			}
			else
			{
				Session.ResetExecutor();
			}
			RequestContext3 context = Session.GetExecutor();
			((CallFacade)(object)context).GetContext().Settings.O = true;
			((CallFacade)(object)context).GetContext().Settings.Q = true;
			context.SetContextAttribute("connection", connection);
			CommandParameter[] parameters = new CommandParameter[1];
			parameters[0] = new ConnectionPropertyAccessor(connection);
			Session.AddInputItems(parameters);
			return context;
		}

		public abstract ByteStream2 Resolve(ConnectionBase connection, ColumnInfo column, DataRow2 row);
	}
}

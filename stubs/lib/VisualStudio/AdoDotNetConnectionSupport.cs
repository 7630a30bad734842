// Stand-in for Microsoft.VisualStudio.Data.Framework.AdoDotNet.AdoDotNetConnectionSupport and AdoDotNetReader
// (Visual Studio's data designer framework, Microsoft.VisualStudio.Data.Framework.dll), which can't be had here.
// Server Explorer runs its design-time commands through the provider's connection support: the host gives it
// the provider's connection (Initialize) and calls Execute, which goes through ExecuteCore; the base ExecuteCore
// runs the command on that connection and wraps the data reader. Parameters are not passed on (none of the
// stand-in's callers give any).

using System.Data;
using System.Data.Common;
using Microsoft.VisualStudio.Data.Services.SupportEntities;

namespace Microsoft.VisualStudio.Data.Framework.AdoDotNet
{
	public class AdoDotNetConnectionSupport
	{
		private DbConnection connection;

		public DbConnection Connection
		{
			get { return connection; }
		}

		public virtual void Initialize(object providerObj)
		{
			connection = (DbConnection)providerObj;
		}

		public IVsDataReader Execute(string command, DataCommandType commandType, IVsDataParameter[] parameters, int commandTimeout)
		{
			return ExecuteCore(command, commandType, parameters, commandTimeout);
		}

		protected virtual IVsDataReader ExecuteCore(string command, DataCommandType commandType, IVsDataParameter[] parameters, int commandTimeout)
		{
			DbCommand cmd = connection.CreateCommand();
			cmd.CommandText = command;
			cmd.CommandType = commandType == DataCommandType.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
			cmd.CommandTimeout = commandTimeout;
			return new AdoDotNetReader(cmd.ExecuteReader());
		}
	}

	public class AdoDotNetReader : IVsDataReader
	{
		private DbDataReader reader;

		public AdoDotNetReader(DbDataReader reader)
		{
			this.reader = reader;
		}

		public int ItemCount
		{
			get { return reader.FieldCount; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public object GetItem(int index)
		{
			return reader.GetValue(index);
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}

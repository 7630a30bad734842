/*
 * Wraps a pushed-down query statement together with the resolved table and data-access instance it
 * targets, so that Execute can run it later with fresh parameters.
 */
using System;
using MelmeTro.core;
using EvdeFen.Sql;
using EvdeFen;

namespace execmodel
{
    public	class MockingDataAccess
    {
        private SqlQueryStatement pushedQuery;
        private DataAccess.NameValueEntry.TableBinding binding = new DataAccess.NameValueEntry.TableBinding();

		public MockingDataAccess(IDataAccessExt execModelInstance, SqlQueryStatement pushedQuery, SqlTable resolvedSource)
		{
			this.pushedQuery = pushedQuery;
			this.binding.Table = resolvedSource as SqlTable;
			this.binding.DataAccess = (IDataAccessExt) execModelInstance;
        }

		public IResultSet Execute(QueryParameterCollection commandParameters, int behavior)
        {
			if (ExecModel.ToTrace)
                {
				Console.Out.WriteLine((new MelmeTro.core.j2cs.ByteBuffer("Executing query ")).Append(this.pushedQuery));
                }
			// The resolved table is passed along with the query, and the fourth argument is always
			// null here.
			object result = this.binding.DataAccess.ExecuteQueryStatement(this.pushedQuery, commandParameters, behavior, null, this.binding.Table);
			return (IResultSet) result;
        }

		/// <summary>
		/// Auto layout lets the runtime order these fields as it chooses, so no code may rely on
		/// their memory layout.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct RawRecord
		{
			internal int Length;

			internal bool IsCompressed;

			internal string Name;

			internal string Label;

			internal byte[] Payload;
		}
    }
}

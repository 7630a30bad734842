using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The arguments of a script call (query, parameters, behavior, feed, operation, call type,
	/// options): 015's QueryRequest under the engine's name.
	/// </summary>
	internal class MIRORELCallArgs : QueryRequest
	{
		public MIRORELCallArgs(SQLQuery query, QueryParameterCollection parameters, int behavior, object feed, int operation,
			RecordState callType, PropertyMap options) : base(query, parameters, behavior, feed, operation, callType, options)
		{
		}

		/// <summary>
		/// A plain call of the named script with its input values, as QueryRequest.Create makes one.
		/// </summary>
		public static MIRORELCallArgs Script(string script, JavaHashtable input)
		{
			return new MIRORELCallArgs(null, null, 0, script, -1, RecordState.Added, input == null ? null : new PropertyMap(input));
		}
	}
}

using System;
using System.Collections.Generic;

namespace DataAccess
{
	/// <summary>
	/// A SQL function the gateway answers itself (a connection's database, a wire type's name),
	/// made with the TDS type of its result column, its data type and its argument counts.
	/// RegisterFunctions makes the gateway's functions when a daemon starts (DaemonService.GetHost
	/// then hands them to its data source); Find and Exists look them up by name, in any case, as
	/// the TDS visitor and result writer do for a select's columns.
	/// </summary>
	internal abstract partial class FunctionBase : App.Messaging.SqlFunctionBase
	{
		private static readonly Dictionary<string, FunctionBase> functions = new Dictionary<string, FunctionBase>(StringComparer.OrdinalIgnoreCase);

		protected FunctionBase(string name, TDS.Core.TDS_TYPE_INFO resultType, int returnDataType, int minArgs, int maxArgs)
			: base(name, returnDataType, minArgs, maxArgs)
		{
		}

		public static void RegisterFunctions(AbstractDaemon daemon)
		{
			Register(new ConnectionDatabaseFunction(daemon));
			Register(new TypeMappingFunction());
		}

		private static void Register(FunctionBase function)
		{
			lock (functions)
			{
				functions[function.GetName()] = function;
			}
		}

		/// <summary>
		/// The registered function of that name, or null.
		/// </summary>
		public static FunctionBase Find(string name)
		{
			FunctionBase function;
			lock (functions)
			{
				return name != null && functions.TryGetValue(name, out function) ? function : null;
			}
		}

		public static bool Exists(string name)
		{
			return Find(name) != null;
		}
	}
}

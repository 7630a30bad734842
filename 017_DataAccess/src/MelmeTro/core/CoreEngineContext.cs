using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The engine context statements run scripts through (the cache script, built-in procedures):
	/// 015's RequestContext2 under the engine's name, over the same connection and data access.
	/// FindScript is its ResolveObjectName, CreateMIRORELContext its CreateRequest and Execute its
	/// ApplyObjectName; a MIRORELScript is a ResolvedObjectName under the engine's field names.
	/// </summary>
	internal class CoreEngineContext : RequestContext2
	{
		public static readonly int SCRIPT_LOC_BUILDIN = RequestContext2.SchemaLookup;

		public CoreEngineContext(EvdeFenConnection connection, IDataAccess dataAccess) : base(connection, dataAccess)
		{
		}

		public MIRORELScript FindScript(string name)
		{
			return FindScript(name, RequestContext2.FileLookup | RequestContext2.SchemaLookup | RequestContext2.ServerLookup);
		}

		/// <summary>
		/// The script found under the given lookups, or null.
		/// </summary>
		public MIRORELScript FindScript(string name, int lookups)
		{
			ResolvedObjectName found = ResolveObjectName(name, lookups);
			if (found == null)
				return null;
			MIRORELScript script = new MIRORELScript();
			script.ScriptName = found.FileName;
			script.BaseLocation = found.Directory;
			script.ResolvedFilePath = found.FullPath;
			script.FileContent = found.Definition;
			return script;
		}

		/// <summary>
		/// A script call (015's CallFacade) with the arguments' inputs; the items the script pushes
		/// go to results.
		/// </summary>
		public MIRORELContext CreateMIRORELContext(MIRORELCallArgs args, MIRORELResults results)
		{
			RequestContext3 call = CreateRequest(args, null);
			if (results != null)
				((CallFacade)call).GetContext().SetResultHandler(new ChainedResultHandler(new ResultsSink(results)));
			return (MIRORELContext)call;
		}

		public void Execute(MIRORELContext context, MIRORELScript script)
		{
			ResolvedObjectName name = new ResolvedObjectName();
			name.FileName = script.ScriptName;
			name.Directory = script.BaseLocation;
			name.FullPath = script.ResolvedFilePath;
			name.Definition = script.FileContent;
			ApplyObjectName((RequestContext3)context, name);
		}

		/// <summary>
		/// Hands each pushed row (an item view) to the engine's results.
		/// </summary>
		private sealed class ResultsSink : EventSource
		{
			private readonly MIRORELResults results;

			public ResultsSink(MIRORELResults results)
			{
				this.results = results;
			}

			public void AddRow(DataRow2 row)
			{
				results.FireItem((MIRORELItem)row);
			}
		}
	}
}

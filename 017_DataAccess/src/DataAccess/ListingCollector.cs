/*
 * Builds two SyncSession objects from one settings source and finds either by name. The
 * constructor creates them in a fixed order, each after settings receives a string derived from
 * the prefix. FindMatch checks them in that same order.
 */
namespace DataAccess
{
	internal sealed class ListingCollector : ClientBase
	{
		public SyncSession FindMatch(string name)
		{
			SyncSession match = null;
			// The primary session is tested first, so if both sessions give the same GetCrLf value
			// the primary one wins. A name matching neither gives null.
			if (EventRouter.CompareOrdinal(name, this.lookupCache.PrimarySession.GetCrLf()))
			{
				match = this.lookupCache.PrimarySession;
			}
			else if (EventRouter.CompareOrdinal(name, this.secondarySession.GetCrLf()))
			{
				match = this.secondarySession;
			}
			return match;
		}

		public ListingCollector(string target, FileTransfer settings) : base(target, settings, 1)
		{
			object prefix = settings.GetPendingText2();
			settings.ValidateInput(QueryPreparationStatement.ConcatenateValues<string, string>(prefix as string, "=", 23, 1));
			this.lookupCache.PrimarySession = new SyncSession(this.GetTarget(), settings);
			settings.ValidateInput(QueryPreparationStatement.ConcatenateValues<string, string>(prefix as string, "||", 403, 389));
			this.secondarySession = new SyncSession(this.GetTarget(), settings);
			// Hands the unchanged prefix back to settings once both sessions exist.
			settings.ValidateInput((string)prefix);
		}

		private SyncSession secondarySession;

		private SessionHandler5.LookupCache lookupCache = new SessionHandler5.LookupCache();

		internal sealed class SettingsHolder
		{
			internal SettingsHolder()
			{
			}

			internal MelmeTro.core.IniFile IniSource;

			internal string SectionName;
		}
	}
}

/*
 * Keeps a list of named data sources with case-insensitive lookup by name. Register either adds an
 * entry or replaces the data source of an existing one, so each name appears at most once,
 * ignoring case. Unregister removes the matching entry if there is one. DataSourceEntry also
 * carries a static helper that sets the process-wide security protocol.
 */
using System.Net;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class DataSourceEntry
    {
        public string Name;
        public DaemonDataSource DataSource;

        internal static void SetSecurityProtocol(SecurityProtocolType protocol, char b, short c)
        {
            // This is a static, process-wide setting, so it affects every later connection made
            // through ServicePointManager, not just one entry.
            ServicePointManager.SecurityProtocol = protocol;
        }
    }

    internal sealed class DataSourceRegistry
    {
        public readonly JavaArrayList<DataSourceEntry> Entries = new JavaArrayList<DataSourceEntry>();

        /// <summary>
        /// Scans the entries linearly and returns the first whose name matches under
        /// invariant-culture case-insensitive comparison, or null if none matches. For example,
        /// "Sales" finds an entry registered as "SALES".
        /// </summary>
        public DataSourceEntry FindByName(string name)
        {
            foreach (DataSourceEntry entry in Entries)
            {
                if (Utilities.EqualIgnoreCaseInvariant(name, entry.Name))
                {
                    return entry;
                }
            }
            return null;
        }

        public void Register(
            string name,
            DaemonDataSource dataSource
        )
        {
            DataSourceEntry entry = FindByName(name);
            if (entry == null)
            {
                entry = new DataSourceEntry();
                entry.Name = name;
                entry.DataSource = dataSource;
                Entries.Add(entry);
            }
            else
            {
                // The existing entry keeps the name casing it was first registered with; only its
                // data source is replaced.
                entry.DataSource = dataSource;
            }
        }

        public void Unregister(string name)
        {
            DataSourceEntry entry = FindByName(name);
            // Unregistering a name that was never registered does nothing.
            if (entry != null)
            {
                Entries.Remove(entry);
            }
        }
    }
}

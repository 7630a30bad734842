/*
 * Holds named ResultSetProvider objects and applies shared operations to all of them, while
 * CreateTable is left to subclasses. ApplyName stores a name in CurrentKey and passes it to every
 * stored provider as its connection string. CloseAll closes each provider's resources and then
 * empties the store. ResultStore wraps a hashtable, and every key given to Put, ContainsKey or
 * Lookup first goes through the same InfoConsts.ToUpperText call.
 */
using System.Collections;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal abstract class ResultSetBase2
    {
        protected readonly DataSourceRegistry Host;

        protected string CurrentKey;

        protected readonly ResultStore<ResultSetProvider> Tables = new ResultStore<ResultSetProvider>();

        public abstract ResultSetProvider CreateTable(string name);

        protected ResultSetBase2(DataSourceRegistry host)
        {
            this.Host = host;
        }

        public void ApplyName(string name)
        {
            // CurrentKey is set before the loop, so it holds the name even when no providers are
            // stored.
            this.CurrentKey = name;
            JavaEnumeration keys = Tables.GetKeys();
            while (keys.HasMoreElements())
            {
                object nextElement = keys.NextElement();
                // Keys come from the table in their stored form, so Lookup runs the same key
                // conversion again on an already converted key.
                ResultSetProvider provider = Tables.Lookup((string)nextElement);
                provider.SetConnectionString(name);
            }
        }

        public void CloseAll()
        {
            JavaEnumeration keys = Tables.GetKeys();
            while (keys.HasMoreElements())
            {
                object nextElement = keys.NextElement();
                ResultSetProvider provider = Tables.Lookup((string)nextElement);
                provider.CloseResources();
            }
            // The store is cleared only after the loop, so every provider has been closed before
            // its entry is removed.
            Tables.Clear();
        }

        protected internal sealed class ResultStore<TValue>
        {
            private readonly JavaHashtable<string, TValue> table = new JavaHashtable<string, TValue>();

            public void Put(string key, TValue value)
            {
                table.Put(InfoConsts.ToUpperText<string>(key, 404, 'ƭ'), value);
            }

            public bool ContainsKey(string key)
            {
                return ShellChannel.ContainsKeyOf<Hashtable, object>(table, InfoConsts.ToUpperText<string>(key, 678, 'ʟ'), 884, 870);
            }

            public TValue Lookup(string key)
            {
                return table.Get(InfoConsts.ToUpperText<string>(key, 195, 'ú'));
            }

            public JavaEnumeration GetKeys()
            {
                return (JavaEnumeration)table.Keys();
            }

            public void Clear()
            {
                ResultSetResponse.ClearTable<Hashtable>(table, 'ĸ', 'Ŕ');
            }
        }
    }
}

/*
 * A privilege descriptor that holds nothing: Store discards its input, Fetch always returns None,
 * and CreateSnapshot hands back the same instance, since there is no state that could change.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;

namespace DataAccess
{
    internal sealed class EmptyPrivilegeMap : PrivilegeDescriptor
    {
        public EmptyPrivilegeMap(string name) : base(name) { }
        internal sealed class ContextState
        {
            internal DataSourceRegistry session;
            internal DataModelBase dataModel;
            internal IDaemonLogger logger;
            internal EvdeFen.Sql.DbOption dbOptions;
        }

        public override void Store(Privileges priv, PrivilegeValue bitmask)
        {
        }

        public override PrivilegeValue Fetch(Privileges priv)
        {
            PrivilegeValue _result = default(PrivilegeValue);

            _result = PrivilegeValue.None;

            return _result;
        }

        public override Object CreateSnapshot()
        {
            Object _result = default(Object);

            // Returning this instead of a new object is enough because Store never alters
            // anything.
            _result = this;

            return _result;
        }
    }
}

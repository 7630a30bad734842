/*
 * Keeps a table of privilege values for one descriptor, keyed by privilege. Store writes a value
 * only when IsSupported accepts the privilege and drops the rest without notice. Fetch returns the
 * stored value, or Inherited when there is no entry, so a privilege that IsSupported rejects
 * always reads as Inherited. CreateSnapshot builds a new map from the held name, GetName() and a
 * Clone of the table.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class PrivilegeMap : PrivilegeDescriptor
    {
        private readonly JavaHashtable<Privileges, PrivilegeValue> privileges;

        /// <summary>
        /// Public list of nineteen privileges; Store does not consult it and filters with
        /// IsSupported instead.
        /// </summary>
        public static readonly Privileges[] allPrivileges = new Privileges[]
        {
            Privileges.All_priv,
            Privileges.Alter_routine_priv,
            Privileges.Create_priv,
            Privileges.Create_routine_priv,
            Privileges.Create_tmp_table_priv,
            Privileges.Create_view_priv,
            Privileges.Delete_priv,
            Privileges.Drop_priv,
            Privileges.Event_priv,
            Privileges.Execute_priv,
            Privileges.Grant_priv,
            Privileges.Index_priv,
            Privileges.Insert_priv,
            Privileges.Lock_tables_priv,
            Privileges.References_priv,
            Privileges.Select_priv,
            Privileges.Show_view_priv,
            Privileges.Trigger_priv,
            Privileges.Update_priv
        };

        public PrivilegeMap(string name, string descriptorName)
        : this(name, descriptorName, new JavaHashtable<Privileges, PrivilegeValue>()) { }

        /// <summary>
        /// Holds the name argument, while the descriptor name goes to the base constructor; both
        /// are carried into snapshots.
        /// </summary>
        private FeedSession.StringHolder nameHolder = new FeedSession.StringHolder();

        /// <summary>
        /// Private, so only the public constructor (with a new empty table) and CreateSnapshot
        /// (with a cloned table) supply the table.
        /// </summary>
        private PrivilegeMap(string name, string descriptorName, JavaHashtable<Privileges, PrivilegeValue> privileges)
        : base(descriptorName)
        {
            this.nameHolder.Text = name;

            this.privileges = privileges;
        }

        public override void Store(Privileges priv, PrivilegeValue bitmask)
        {
            // Unsupported privileges are skipped without error: for example, Store(Execute_priv,
            // x) leaves the table unchanged, and Fetch(Execute_priv) still returns Inherited.
            if (IsSupported(priv))
            {
                this.privileges.Put(priv, bitmask);
            }
        }

        public override PrivilegeValue Fetch(Privileges priv)
        {
            PrivilegeValue _result = default(PrivilegeValue);

            // Checking ContainsKey first separates a missing entry, which is reported as
            // Inherited, from a value that was stored.
            if (this.privileges.ContainsKey(priv))
            {
                _result = this.privileges.Get(priv);
            }
            else
            {
                _result = PrivilegeValue.Inherited;
            }

            return _result;
        }

        public override object CreateSnapshot()
        {
            object _result = default(object);

            // The new map takes this map's name, uses GetName() as its descriptor name, and gets
            // its table from Clone of this one.
            PrivilegeDescriptor snapshot = new PrivilegeMap(
                nameHolder.Text,
                GetName(),
                (JavaHashtable<Privileges, PrivilegeValue>)this.privileges.Clone()
            );

            // The as cast always succeeds because snapshot was just constructed as a PrivilegeMap.
            _result = snapshot as PrivilegeMap;

            return _result;
        }

        /// <summary>
        /// Accepts thirteen privileges, from Select_priv through Trigger_priv; any other value,
        /// including All_priv, falls through to false.
        /// </summary>
        private static bool IsSupported(Privileges priv)
        {
            bool _result = default(bool);

            if (Privileges.Select_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Insert_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Update_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Delete_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Index_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Create_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Drop_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Grant_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.References_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Alter_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Create_view_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Show_view_priv == priv)
            {
                _result = true;
            }
            else
            if (Privileges.Trigger_priv == priv)
            {
                _result = true;
            }
            else
            {
                _result = false;
            }

            return _result;
        }
    }
}

/*
 * Represents a named user whose rights live in a PrivilegeCatalog: each grant stores Y and each
 * check reads the stored value back. Callers grant either by a bit mask of access flags or by one
 * named privilege. They check either by a single flag value or by a named privilege. Clone hands
 * out a UserProxy that carries the name and wraps a second CredentialUser built from the catalog's
 * snapshot.
 */
namespace DataAccess
{
    internal sealed class CredentialUser : MelmeTro.core.UserInfoBase
    {
        private readonly PrivilegeCatalog privileges;

        /// <summary>
        /// Both values pass through Utilities.GetValueAsString with a second value from
        /// ResponseParser before they reach the base constructor, while the catalog below is built
        /// from the raw name argument.
        /// </summary>
        public CredentialUser(string name, string password) : base(MelmeTro.core.Utilities.GetValueAsString(name, ResponseParser.DecodeStringAlternate(0, 333513042, '¶')),
            MelmeTro.core.Utilities.GetValueAsString(password, ResponseParser.DecodeStringAlternate(0, 333513042, 'I')))
        {
            privileges = new PrivilegeCatalog(name);
        }

        /// <summary>
        /// Used only by Clone; the base gets a null name and password, since the wrapping UserProxy
        /// supplies the name.
        /// </summary>
        private CredentialUser(PrivilegeCatalog catalog) : base(null, null)
        {
            privileges = catalog;
        }

        public override MelmeTro.core.UserInfoBase Clone()
        {
            // The snapshot is cast back to PrivilegeCatalog, so CreateSnapshot must return that
            // type or the cast throws InvalidCastException.
            return new UserProxy(GetName(), new CredentialUser((PrivilegeCatalog) privileges.CreateSnapshot()));
        }

        /// <summary>
        /// Each set bit stores Y for its privileges and nothing is reset to N, so grants only add.
        /// For example 48 (32|16) stores Create_priv, Create_user_priv, Show_db_priv and
        /// Show_view_priv; bits above 128 are ignored.
        /// </summary>
        public override void Grant(int access)
        {
            if ((access & 32) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Create_priv, PrivilegeValue.Y);
                privileges.Store(MelmeTro.core.Privileges.Create_user_priv, PrivilegeValue.Y);
            }

            if ((access & 64) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Drop_priv, PrivilegeValue.Y);
            }

            if ((access & 128) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Grant_priv, PrivilegeValue.Y);
            }

            if ((access & 1) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Insert_priv, PrivilegeValue.Y);
            }

            if ((access & 2) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Update_priv, PrivilegeValue.Y);
            }

            if ((access & 4) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Delete_priv, PrivilegeValue.Y);
            }

            if ((access & 8) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Select_priv, PrivilegeValue.Y);
            }

            if ((access & 16) > 0)
            {
                privileges.Store(MelmeTro.core.Privileges.Show_db_priv, PrivilegeValue.Y);
                privileges.Store(MelmeTro.core.Privileges.Show_view_priv, PrivilegeValue.Y);
            }
        }

        public override void Grant(MelmeTro.core.Privileges privilege)
        {
            privileges.Store(privilege, PrivilegeValue.Y);
        }

        /// <summary>
        /// Only the eight single-bit values are matched; a combined mask such as 3, or any other
        /// number, leaves result at N and returns false. Flag 32 checks Create_priv alone and 16
        /// checks Show_db_priv alone, though Grant sets two privileges for each.
        /// </summary>
        public override bool Authorized(int access)
        {
            var result = PrivilegeValue.N;
            if (1 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Insert_priv);
            }
            else if (2 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Update_priv);
            }
            else if (4 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Delete_priv);
            }
            else if (8 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Select_priv);
            }
            else if (16 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Show_db_priv);
            }
            else if (32 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Create_priv);
            }
            else if (64 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Drop_priv);
            }
            else if (128 == access)
            {
                result = privileges.Fetch(MelmeTro.core.Privileges.Grant_priv);
            }

            return result == PrivilegeValue.Y;
        }

        public override bool Authorized(MelmeTro.core.Privileges privilege)
        {
            var result = privileges.Fetch(privilege);
            return result == PrivilegeValue.Y;
        }

        internal sealed class SessionContext
        {
            internal execmodel.IDataAccessExt DataAccess;
            internal bool IsConnected;
        }

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// instance is built.
        /// </summary>
        static CredentialUser()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

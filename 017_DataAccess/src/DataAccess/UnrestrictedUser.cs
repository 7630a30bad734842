/*
 * Represents a user that passes every flag check and ignores grants, while named-privilege checks
 * still read from an EmptyPrivilegeMap set up for its name.
 */
namespace DataAccess
{
    internal sealed class UnrestrictedUser : MelmeTro.core.UserInfoBase
    {
        private AesCipher4.AesDecryptor.DecryptorState descriptorHolder = new AesCipher4.AesDecryptor.DecryptorState();

        public UnrestrictedUser(string password) : base(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u008C', 278944881), password)
        {
            descriptorHolder.state = new EmptyPrivilegeMap(GetName()) as PrivilegeDescriptor;
        }

        public override void Grant(int access) { }

        public override void Grant(MelmeTro.core.Privileges privilege) { }

        public override bool Authorized(int access)
        {
            var result = true;
            return result;
        }

        public override bool Authorized(MelmeTro.core.Privileges privilege)
        {
            var flag = descriptorHolder.state.Fetch(privilege);
            var result = flag == PrivilegeValue.Y;
            return result;
        }

        public override MelmeTro.core.UserInfoBase Clone()
        {
            // The proxy wraps this same instance rather than a new one, so all clones share it.
            return new UserProxy(GetName(), this);
        }

        /// <summary>
        /// Registers the resolver once, before the type is first used.
        /// </summary>
        static UnrestrictedUser()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

/*
 * Wraps another user under its own name: privilege checks are forwarded to the wrapped target,
 * grants are ignored, and Clone returns the proxy itself. A label set after construction is joined
 * with the name and AccessLevel into display strings by ToString and BuildLabel.
 */
namespace DataAccess
{
    internal sealed class UserProxy : MelmeTro.core.UserInfoBase
    {
        private string label;

        private readonly EvdeFen.Functions.JSON_MAX.UserProxyState inner =
            new EvdeFen.Functions.JSON_MAX.UserProxyState();

        /// <summary>
        /// The base gets no password; the target must be non-null, since each Authorized call
        /// dereferences it.
        /// </summary>
        public UserProxy(string name, MelmeTro.core.UserInfoBase target) : base(name, null)
        {
            inner.Target = target;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        /// <summary>
        /// The label: the client's host, as the MySQL session sets it after the login.
        /// </summary>
        public string GetHost()
        {
            return label;
        }

        /// <summary>
        /// Grants are no-ops here, so rights can only change through the wrapped target.
        /// </summary>
        public override void Grant(int access) { }

        public override void Grant(MelmeTro.core.Privileges privilege) { }

        public override bool Authorized(int access)
        {
            var result = inner.Target.Authorized(access);
            return result;
        }

        public override bool Authorized(MelmeTro.core.Privileges privilege)
        {
            var result = inner.Target.Authorized(privilege);
            return result;
        }

        public override MelmeTro.core.UserInfoBase Clone()
        {
            var result = this;
            return result;
        }

        public override string ToString()
        {
            string result;
            // The two character arguments are passed to ArrayJoiner as given; label is null until
            // SetLabel has been called.
            result = ArrayJoiner.JoinValues(new object[]
            {
                GetName(),
                nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675265718),
                label,
                ResponseParser.DecodeStringFromTable(4, 851956690, 'n'),
                this.AccessLevel
            }, 'ť', 'ď');
            return result;
        }

        public string BuildLabel()
        {
            string result;
            result = SqlExpression2.JoinStrings<object, object, object>(label, ResponseParser.DecodeStringFromTable(6, 851956688, 'é'), this.AccessLevel, 211, 196);
            return result;
        }

        /// <summary>
        /// Runs once before the type is first used, registering the resolver.
        /// </summary>
        static UserProxy()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

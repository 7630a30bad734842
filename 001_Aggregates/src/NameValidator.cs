/*
 * Records, in two flags, whether any node or named target met the NameRules checks, and returns
 * such inputs unchanged instead of passing them to the ValidatorBase resolution. IsPassThrough is
 * true only while neither flag is set. The flags are never reset, so results build up over every
 * call on one instance.
 */
namespace Aggregates
{
    internal sealed class NameValidator : ValidatorBase
    {
        public bool IsPassThrough()
        {
            return !this.hasReservedNode && !this.hasReservedName;
        }

        protected override ValidationNode Resolve(ValidationNode a)
        {
            bool flag = a != null;
            ValidationNode result;
            if (flag)
            {
                // Nodes where hX() or hm() is true skip the text checks and go to the base.
                flag = (a.hX() || a.hm());
                if (!flag)
                {
                    string text = a.m();
                    flag = (NameRules.X(text) || NameRules.m(text));
                    if (flag)
                    {
                        this.hasReservedNode = true;
                        result = a;
                        return result;
                    }
                }
            }
            result = base.Resolve(a);
            return result;
        }

        protected override ValidationTarget Resolve(ValidationTarget a)
        {
            // Null and non-NamedTarget values fall through to base.Resolve.
            bool flag = a is NamedTarget;
            ValidationTarget result;
            if (flag)
            {
                string text = ((NamedTarget)a).v();
                flag = NameRules.k(text);
                if (flag)
                {
                    this.hasReservedName = true;
                    result = a;
                    return result;
                }
            }
            result = base.Resolve(a);
            return result;
        }

        private bool hasReservedNode = false;

        private bool hasReservedName = false;
    }
}

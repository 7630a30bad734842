/*
 * Fvb specializes Fvy so Sh accepts an item that is hl() itself or whose u() value MK.te matches.
 */
namespace so190b
{
    class Fvb : Fvy
    {
        public Fvb(pFu item, Fep parent, pej state) : base(item, parent, state)
        {
        }

        protected internal override bool Sh(pFu item)
        {
            // The identity test short-circuits, so MK.te runs only for distinct objects.
            bool matches = object.ReferenceEquals(hl(), item) || MK.te(hl().u(), item.u());
            return matches;
        }
    }
}

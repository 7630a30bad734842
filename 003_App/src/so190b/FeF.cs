/*
 * Fvy subclass whose Sh override matches b to hl() by reference, or else by MK.te on their u()
 * values.
 */
using System.Xml.Serialization;
using so190b;

namespace so190b
{
	internal class FeF : Fvy
	{
		public FeF(pFu source, Fep instance, pej settings) : base(source, instance, settings)
		{
		}

		internal protected override bool Sh(pFu b)
		{
			// The reference test short-circuits, so MK.te runs only when the two objects differ.
			return object.ReferenceEquals(this.hl(), b) || MK.te(this.hl().u(), b.u());
		}
	}
}

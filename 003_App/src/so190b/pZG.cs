/*
 * Wraps one source item; qK hands the current item, in a one-element list built by the ppv
 * factory, to the input's vD. Cloning uses the copy constructor.
 */
using so190b;

namespace so190b
{
	internal class pZG : ptt, ptG, pGM, pGo, pGF, pGh
	{
		public pZG(pcy source, pGo group, pop provider) : base((ppI)source, group, provider)
		{
		}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="original">The original instance to copy.</param>
		protected pZG(pZG original) : base((ptG)original)
		{
		}


		/// <inheritdoc/>
		protected override ptX MJ()
		{
			ptX copy = new pZG(this);
			return copy;
		}


		/// <inheritdoc/>
		public override cvu qK(cvu input)
		{
			ppv factory = ppv.T();
			ppa<ppI> items = new ppa<ppI>();
			// The cast throws InvalidCastException if MW() returns anything other than a pcy.
			items.Add((pcy)MW());
			cvu complex = input.vD(factory.tb(items));
			return complex;
		}

		public override bool qI()
		{
			// qI is true for every instance.
			bool flag = true;
			return flag;
		}
	}
}

/*
 * Abstract node that wraps one inner node: most calls forward to it, while fC and fy pass the
 * inner node's result through the abstract qM and qJ that subclasses supply. Nb swaps the inner
 * node and clears the cached child list so qD rebuilds it.
 */
using System.IO.Compression;

namespace so190b
{
	internal abstract class pXS : pGe
	{
		private pGM innerNode;
		
		private pGd<pGM> childNodes;
		
		protected abstract pGh qM(pGh p0);

		protected abstract pGh qJ(pGh p0);

		protected pXS(string name, pGo owner) : base(name, owner)
		{
		}

		protected pGo Y()
		{
			pGo result = innerNode;
			return result;
		}

		public override void Nb(pGM previous, pGM node)
		{
			innerNode = node;
			childNodes = null;
		}

		public override pGd<pGM> qD()
		{
			pGd<pGM> result;
			bool missing = childNodes == null;
			if (!missing)
			{
				result = childNodes;
			}
			else
			{
				missing = innerNode == null;
				if (!missing)
				{
					// The list is built lazily, and it stays null while no inner node is set, so
					// qD then returns null.
					childNodes = new pGd<pGM>();
					childNodes.Add(innerNode);
				}
				result = childNodes;
			}
			return result;
		}

		public override bool qr()
		{
			bool result = innerNode.qr();
			return result;
		}

		public override string qp()
		{
			string result = innerNode.qp();
			return result;
		}

		public override void fU(pGZ visitor)
		{
			innerNode.fU(visitor);
		}

		protected override pGh fC(pGj context)
		{
			pGh result = this.qM(innerNode.fX(context));
			return result;
		}

		public override pGh fy(pGj context)
		{
			pGh result = qJ(innerNode.fy(context));
			return result;
		}

		protected override pvG Nh(int position, int length)
		{
			// With no inner node, this falls back to this node's own j at the position, and length
			// is not used.
			pvG result = innerNode == null ? this.j(position) : innerNode.NS(position, length);
			return result;
		}
	}
}

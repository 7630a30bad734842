/*
 * Passes each call on to the object in c; Sf first hands any nonzero dox to dow, dpd and c, then
 * clears it.
 */
namespace so190b
{
    sealed class cSd : cSR, cSe
    {
		public void SG(bool value)
		{
			c.SG(value);
		}

		public void Sq(bool value)
		{
			c.Sq(value);
		}
		
		public override void Jl()
		{
			base.Jl();
			c.Jl();
		}

		public void Sf(cSo value)
		{
			// Zero means nothing is pending, and resetting dox to zero keeps a later Sf from
			// handing the same value on again.
			if (dox != 0)
			{
				dow.c(dox);
				dpd.x(dox);
				c.SM(dox);
				c.O();
				dox = 0L;
			}
			c.Sf(value);
		}

		public void yM(byte[] buffer, int offset, int count)
		{
			c.yM(buffer, offset, count);
		}

		public void MI(int value)
		{
			c.MI(value);
		}
	
		public void SW(int value)
		{
			c.SW(value);
		}
		
		public void SK()
		{
			c.SK();
		}
		
		public void Sl()
		{
			c.Sl();
		}
		
		public void SC(string value)
		{
			c.SC(value);
		}

		public void SM(long value)
		{
			c.SM(value);
		}
	}
}

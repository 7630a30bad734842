/*
 * Sets static U, X and y to 0, 1 and 2 on first use of ooM.
 */
namespace so190b
{
    sealed class ooM : FIv
    {
		static ooM()
	    {
			ooM.U = 0;
			ooM.X = 1;
			ooM.y = 2;
	    }
	}
}

namespace EvdeFen.Functions
{
	/// <summary>
	/// FROM_DAYS's hidden strings (its name and its out-of-range message), each in a class of its
	/// own as the obfuscator keeps them; their values are not part of the first commit and stay
	/// unfilled, so a call that needs one fails there.
	/// </summary>
	internal static class Global11b64d027d7bc4a6db259f1e6f282099a
	{
		internal static readonly string Inbffe602d7ed8420abaf24c67431908f7;
	}

	internal static class Globalcd8cfd42d6954943a9242f099ea5698c
	{
		internal static readonly string Inaf14e71185cc415fbd0bd47fcd2abfc8;
	}
}

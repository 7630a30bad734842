/*
 * Prepares a SessionInfo2 at its start state and fills four lookup tables that are static on
 * SessionInfo2, so every instance shares them and each construction rewrites them. The constructor
 * fills the tables first, then zeroes Ⴈ and cio, creates cil and a cin built with 65536, and sets
 * cii to 0, the state in which InflateReader.TryDecodeBlock waits for cil.ႠႠ() to reach 1.
 */
namespace DataAccess
{
	using DataAccess;
	internal sealed class InflateState : SessionInfo2
	{
		public InflateState()
			:
			base()
		{
			// This runs before the fields are set up, and because the class is sealed, this
			// virtual call reaches the override below.
			InitializeTables();
			Ⴈ = 0;
			cio = 0;
			cil = new BitReader2();
			cin = new StringMatcher3(65536);
			cii = 0;
		}

		/// <summary>
		/// Writes by position with a running index, so Ⴅ, Ⴓ, Ⴐ and Ⴗ must hold at least 29, 29, 32
		/// and 32 entries.
		/// </summary>
		protected internal override void InitializeTables()
		{
			int index = 0;
			// Each Ⴅ base is the previous base plus 2 raised to the previous Ⴓ count: Ⴅ[7]=10 with
			// Ⴓ[7]=0 gives 11, then Ⴅ[8]=11 with Ⴓ[8]=1 gives 13.
			SessionInfo2.Ⴅ[index++] = 3; SessionInfo2.Ⴅ[index++] = 4; SessionInfo2.Ⴅ[index++] = 5; SessionInfo2.Ⴅ[index++] = 6;
			SessionInfo2.Ⴅ[index++] = 7; SessionInfo2.Ⴅ[index++] = 8; SessionInfo2.Ⴅ[index++] = 9; SessionInfo2.Ⴅ[index++] = 10;
			SessionInfo2.Ⴅ[index++] = 11; SessionInfo2.Ⴅ[index++] = 13; SessionInfo2.Ⴅ[index++] = 15; SessionInfo2.Ⴅ[index++] = 17;
			SessionInfo2.Ⴅ[index++] = 19; SessionInfo2.Ⴅ[index++] = 23; SessionInfo2.Ⴅ[index++] = 27; SessionInfo2.Ⴅ[index++] = 31;
			SessionInfo2.Ⴅ[index++] = 35; SessionInfo2.Ⴅ[index++] = 43; SessionInfo2.Ⴅ[index++] = 51; SessionInfo2.Ⴅ[index++] = 59;
			SessionInfo2.Ⴅ[index++] = 67; SessionInfo2.Ⴅ[index++] = 83; SessionInfo2.Ⴅ[index++] = 99; SessionInfo2.Ⴅ[index++] = 115;
			SessionInfo2.Ⴅ[index++] = 131; SessionInfo2.Ⴅ[index++] = 163; SessionInfo2.Ⴅ[index++] = 195; SessionInfo2.Ⴅ[index++] = 227;
			SessionInfo2.Ⴅ[index++] = 3;

			index = 0;
			SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0;
			SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0; SessionInfo2.Ⴓ[index++] = 0;
			SessionInfo2.Ⴓ[index++] = 1; SessionInfo2.Ⴓ[index++] = 1; SessionInfo2.Ⴓ[index++] = 1; SessionInfo2.Ⴓ[index++] = 1;
			SessionInfo2.Ⴓ[index++] = 2; SessionInfo2.Ⴓ[index++] = 2; SessionInfo2.Ⴓ[index++] = 2; SessionInfo2.Ⴓ[index++] = 2;
			SessionInfo2.Ⴓ[index++] = 3; SessionInfo2.Ⴓ[index++] = 3; SessionInfo2.Ⴓ[index++] = 3; SessionInfo2.Ⴓ[index++] = 3;
			SessionInfo2.Ⴓ[index++] = 4; SessionInfo2.Ⴓ[index++] = 4; SessionInfo2.Ⴓ[index++] = 4; SessionInfo2.Ⴓ[index++] = 4;
			SessionInfo2.Ⴓ[index++] = 5; SessionInfo2.Ⴓ[index++] = 5; SessionInfo2.Ⴓ[index++] = 5; SessionInfo2.Ⴓ[index++] = 5;
			SessionInfo2.Ⴓ[index++] = 16;

			index = 0;
			// Ⴐ follows the same rule with Ⴗ: Ⴐ[5]=7 with Ⴗ[5]=1 gives 9, and Ⴐ[6]=9 with Ⴗ[6]=2
			// gives 13.
			SessionInfo2.Ⴐ[index++] = 1; SessionInfo2.Ⴐ[index++] = 2; SessionInfo2.Ⴐ[index++] = 3; SessionInfo2.Ⴐ[index++] = 4;
			SessionInfo2.Ⴐ[index++] = 5; SessionInfo2.Ⴐ[index++] = 7; SessionInfo2.Ⴐ[index++] = 9; SessionInfo2.Ⴐ[index++] = 13;
			SessionInfo2.Ⴐ[index++] = 17; SessionInfo2.Ⴐ[index++] = 25; SessionInfo2.Ⴐ[index++] = 33; SessionInfo2.Ⴐ[index++] = 49;
			SessionInfo2.Ⴐ[index++] = 65; SessionInfo2.Ⴐ[index++] = 97; SessionInfo2.Ⴐ[index++] = 129; SessionInfo2.Ⴐ[index++] = 193;
			SessionInfo2.Ⴐ[index++] = 257; SessionInfo2.Ⴐ[index++] = 385; SessionInfo2.Ⴐ[index++] = 513; SessionInfo2.Ⴐ[index++] = 769;
			SessionInfo2.Ⴐ[index++] = 1025; SessionInfo2.Ⴐ[index++] = 1537; SessionInfo2.Ⴐ[index++] = 2049; SessionInfo2.Ⴐ[index++] = 3073;
			SessionInfo2.Ⴐ[index++] = 4097; SessionInfo2.Ⴐ[index++] = 6145; SessionInfo2.Ⴐ[index++] = 8193; SessionInfo2.Ⴐ[index++] = 12289;
			SessionInfo2.Ⴐ[index++] = 16385; SessionInfo2.Ⴐ[index++] = 24577; SessionInfo2.Ⴐ[index++] = 32769; SessionInfo2.Ⴐ[index++] = 49153;

			index = 0;
			// Ⴗ starts with four zeros, then each count from 1 to 14 appears twice.
			SessionInfo2.Ⴗ[index++] = 0; SessionInfo2.Ⴗ[index++] = 0; SessionInfo2.Ⴗ[index++] = 0; SessionInfo2.Ⴗ[index++] = 0;
			SessionInfo2.Ⴗ[index++] = 1; SessionInfo2.Ⴗ[index++] = 1; SessionInfo2.Ⴗ[index++] = 2; SessionInfo2.Ⴗ[index++] = 2;
			SessionInfo2.Ⴗ[index++] = 3; SessionInfo2.Ⴗ[index++] = 3; SessionInfo2.Ⴗ[index++] = 4; SessionInfo2.Ⴗ[index++] = 4;
			SessionInfo2.Ⴗ[index++] = 5; SessionInfo2.Ⴗ[index++] = 5; SessionInfo2.Ⴗ[index++] = 6; SessionInfo2.Ⴗ[index++] = 6;
			SessionInfo2.Ⴗ[index++] = 7; SessionInfo2.Ⴗ[index++] = 7; SessionInfo2.Ⴗ[index++] = 8; SessionInfo2.Ⴗ[index++] = 8;
			SessionInfo2.Ⴗ[index++] = 9; SessionInfo2.Ⴗ[index++] = 9; SessionInfo2.Ⴗ[index++] = 10; SessionInfo2.Ⴗ[index++] = 10;
			SessionInfo2.Ⴗ[index++] = 11; SessionInfo2.Ⴗ[index++] = 11; SessionInfo2.Ⴗ[index++] = 12; SessionInfo2.Ⴗ[index++] = 12;
			SessionInfo2.Ⴗ[index++] = 13; SessionInfo2.Ⴗ[index++] = 13; SessionInfo2.Ⴗ[index++] = 14; SessionInfo2.Ⴗ[index++] = 14;
		}

		/// <summary>
		/// Calls RegisterResourceResolver once, before the type is first used.
		/// </summary>
		static InflateState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

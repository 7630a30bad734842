/*
 * Hash384Algorithm sets up a 384-bit hash by fixing the output size and seeding eight 64-bit state
 * words after the base reset. Cloning builds a fresh instance and copies the current state into
 * it, so the copy continues from the same point.
 */
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class Hash384Algorithm : HashAlgorithmBase
	{
		public Hash384Algorithm()
		{
			this.HashSizeValue = 384;
		}

		public override object CloneAlgorithm()
		{
			Hash384Algorithm result = new Hash384Algorithm();
			this.CopyStateTo(result);
			return result;
		}

		public override void Initialize()
		{
			// The base reset runs first, so the fixed seed words written below are not overwritten
			// by it.
			base.Initialize();
			for (int i = 0; i <= 7; i++)
			{
				this.State[i] = new ulong[]
				{
					14680500436340154072uL,
					7105036623409894663uL,
					10473403895298186519uL,
					1526699215303891257uL,
					7436329637833083697uL,
					10282925794625328401uL,
					15784041429090275239uL,
					5167115440072839076uL
				}[i];
			}
		}

		internal sealed class ContextState
		{
			internal ContextState()
			{
			}

			internal ResultSetCursor Context;

			internal bool IsActive;

			internal IDaemonLogger Logger;
		}
	}
}

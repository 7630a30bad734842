/*
 * Two classes set up 16-byte block transforms from one key setup in XZN. Each keeps one 64-word
 * schedule and the round count that XZN.w returns, then runs an XZN routine on cgc in its
 * override.
 */
using System;
using System.Security.Cryptography;

namespace sm190j
{
	internal sealed class XZC : XZf
	{
		private UInt32[] _keySchedule = new UInt32[64];
		private Int32 _rounds = 10;
		internal XZC(byte[] key, byte[] blockBytes, CipherMode mode, PaddingMode padding)
			: base(blockBytes, 16, 16, mode, padding)
		{
			// Only the first array is kept; the second is a temporary that is discarded.
			this._rounds = XZN.w(key, this._keySchedule, new UInt32[64]);
			this.cfy = true;
			this.cfz = true;
		}

		protected override void Er()
		{
			XZN.c(this.cgc, this._keySchedule, this._rounds);
		}
	}

	internal sealed class XZw : XZT
	{
		private UInt32[] _keySchedule = new UInt32[64];
		private Int32 _rounds = 10;
		internal XZw(byte[] key, byte[] blockBytes, CipherMode mode, PaddingMode padding)
			: base(blockBytes, 16, 16, mode, padding)
		{
			// For CFB and OFB, XZw keeps the same schedule and uses the same routine as XZC; other
			// modes keep the second array and use XZN.R.
			if (this.cge == CipherMode.CFB || this.cge == CipherMode.OFB)
			{
				this._rounds = XZN.w(key, this._keySchedule, new UInt32[64]);
			}
			else
			{
				this._rounds = XZN.w(key, new UInt32[64], this._keySchedule);
			}
			this.cfy = true;
			this.cfz = true;
		}
		protected override void Ea()
		{
			// This test must match the constructor's, so each routine runs with the schedule that
			// was kept for it.
			if (this.cge == CipherMode.CFB || this.cge == CipherMode.OFB)
			{
				XZN.c(this.cgc, this._keySchedule, this._rounds);
			}
			else
			{
				XZN.R(this.cgc, this._keySchedule, this._rounds);
			}
		}	
	}
}

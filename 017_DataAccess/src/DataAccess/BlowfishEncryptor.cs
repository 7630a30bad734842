/*
 * Fills an 18-entry array and four 256-entry tables from the key once, then encrypts the base
 * class's chain block with them on each call, whatever the cipher mode. The two nested classes
 * carry fields only and hold no logic.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class BlowfishEncryptor : CipherModeTransform
	{
		private uint[] pArray;

		private uint[] sBox0;

		private uint[] sBox1;

		private uint[] sBox2;

		private PlainSession.SBoxHolder sBoxHolder;

		internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.sBoxHolder = new PlainSession.SBoxHolder();
			this.pArray = new uint[18];
			this.sBox0 = new uint[256];
			this.sBox1 = new uint[256];
			this.sBox2 = new uint[256];
			this.sBoxHolder.SBox3 = new uint[256];
			// The argument order must match the decryptor's call to ExpandKey, because both sides
			// need the same tables for a given key. sBoxHolder.SBox3 fills the last slot.
			CipherHelper.ExpandKey(key, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBoxHolder.SBox3);
			this.IsReusable = true;
			this.AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// Every mode uses the forward routine, including CFB and OFB, so this method needs no
			// mode branch.
			CipherHelper.EncryptBlock(base.ChainBlock, this.pArray, this.sBox0, this.sBox1, this.sBox2, this.sBoxHolder.SBox3);
		}

		internal sealed class EncryptorState
		{
			internal EncryptorState()
			{
			}

			internal PathTokenizer PrimaryTable;

			internal PathTokenizer SecondaryTable;

			internal PathTokenizer TertiaryTable;

			internal PathTokenizer QuaternaryTable;

			internal bool IsReady;

			internal ConfigNode Buffer;

			internal bool IsFinal;

			internal ActionHandler Counter;
		}

		internal sealed class HeaderInfo
		{
			internal HeaderInfo()
			{
			}

			internal bool IsActive;

			internal TlsSessionState FirstSegment;

			internal TlsSessionState LastSegment;

			internal int Width;

			internal bool IsCompressed;

			internal NodeWalker Header;

			internal string Label;

			internal ByteBuffer3 Kind;

			internal int Revision;

			internal bool IsLocked;

			internal string Title;

			internal bool IsHidden;

			internal string Author;

			internal ItemList CreatedAt;

			internal ItemList ModifiedAt;

			internal string Comment;

			internal ItemList ExpiresAt;

			internal long Size;
		}
	}
}

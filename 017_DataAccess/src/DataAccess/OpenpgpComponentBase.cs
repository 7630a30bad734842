/*
 * Declares an abstract base that extends DataChannelBase with shared per-instance state: boolean
 * flags, ByteBuffer6 text and data fields, numeric settings and an IOpenpgpEvents reference, plus
 * two small nested holder types. The only behavior shown is passing the parent object to the base
 * constructor, so subclasses read and write every field.
 */
using System;
using nsoftware.core;

namespace DataAccess {
	internal abstract class OpenpgpComponentBase : DataChannelBase {
		internal ItemList CurrentKey;
		internal bool IsArmored;
		internal bool IsDetached;
		internal ByteBuffer6 Passphrase;
		internal ByteBuffer6 UserId;
		internal ByteBuffer6 Comment;
		internal ByteBuffer6 Recipient;
		internal ByteBuffer6 Filename;
		internal bool IsAscii;
		internal bool IsCompressed;
		internal bool IsEncrypted;
		internal bool IsSigned;
		internal ByteStream Certificate;
		internal bool IsVerified;
		internal bool IsBinary;
		internal bool IsTrusted;
		internal int KeySize;
		internal ByteBuffer6 Header;
		internal bool IsRevoked;
		internal bool IsExpired;
		internal bool IsDefault;
		internal ByteBuffer6 Output;
		internal ByteBuffer6 Input;
		internal ByteBuffer6 Subject;
		internal bool IsLocked;
		internal bool IsLoaded;
		internal bool IsOpen7;
		internal bool IsDirty;
		internal int Iterations;
		internal int HashAlgorithm;
		internal ByteBuffer6 Issuer;
		internal IOpenpgpEvents Events;

		/// <summary>
		/// Subclasses decide how fileName, comments and signers are used; the base fixes only this
		/// signature.
		/// </summary>
		public abstract void Process(string fileName, string comments, string[] signers);

		public OpenpgpComponentBase(Object parent) : base(parent) { }

		internal sealed class KeyRecord {
			internal Int32 Index;
			internal SessionConnectorBase Signature;
		}
		internal sealed class BinaryBuffer {
			internal Byte[] Data;
		}
	}
}

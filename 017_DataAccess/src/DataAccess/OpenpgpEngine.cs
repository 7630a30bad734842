/*
 * Declares an abstract engine: internal fields hold shared state, and ten abstract operations are
 * left for subclasses to implement, so any concrete subclass must implement all ten.
 */
using System;
using nsoftware.core;

namespace DataAccess {
	internal abstract partial class OpenpgpEngine : OpenpgpComponentBase {
		/// <summary>
		/// These fields are internal, so any code in the assembly can read or change them directly.
		/// </summary>
		internal DataExporter Keys;
		internal Session ActiveKey;
		internal ByteBuffer6 Path;
		internal Int32 BufferSize7;
		internal ByteBuffer6 Password;
		internal Int32 Timeout;
		internal Int32 MaxLength;
		internal ByteBuffer6 Signer;
		internal bool IsBusy;
		internal Int32 Retries;

		public abstract void Open(String path);

		/// <summary>
		/// The parameters have only positional names, so callers must match the declaration order.
		/// </summary>
		public abstract void Encrypt(String first, String second, String third, Int32 fourth, Int32 fifth, String sixth, String seventh, String eighth, bool flag);

		public abstract Session LoadKey(String path);

		public abstract void Sign(String inputFile, String outputFile, String keyFile, String password, String note, String originalName, Int32 first, Int32 second);

		public abstract void Close(String path);

		public abstract void Decrypt(String path);

		public abstract void Verify(String path);

		public abstract void AddKey(ItemList keys);

		public abstract void AddPacket(Envelope2 packet);

		public abstract void ImportKey(Session session, bool first, bool second);

		/// <summary>
		/// Only forwards parent to the base constructor, so every field keeps its default value
		/// until other code assigns it.
		/// </summary>
		public OpenpgpEngine(Object parent) : base(parent) { }
	}
}

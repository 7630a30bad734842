using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DataAccess {
	internal abstract class RecordBase : TextFormatSettings, ICloneable {

		internal string Name;

		internal string Path;

		internal long Size;

		internal long Offset;

		internal string Digest;

		internal int Flags;

		internal CacheNode Owner;

		internal string Title;

		internal byte[] Payload;

		internal ProfileSettings2 Metadata;

		internal bool IsEnabled;

		internal ByteBuffer6 StartTime;

		internal ByteBuffer6 EndTime;

		internal ByteBuffer6 ModifiedTime;

		public virtual object Clone() {
			return MemberwiseClone();
		}

		public override bool Equals(object obj) {
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public virtual string ResolveText() {
			return null;
		}

		public virtual void Apply(RecordBase other) {
		}

		protected RecordBase() {
		}

		internal sealed class OperandPair {

			internal execmodel.IOperand Left;

			internal execmodel.IOperand Right;

		}

	}
	/// <summary>
	/// File entry record: identity, two texts, an event name, then name, path, size, offset and
	/// digest.
	/// </summary>
	internal sealed class FileRecord : RecordBase {
		static FileRecord() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Both arguments go through "as string", so a non-string source or destination reaches
		/// File.Copy as null.
		/// </summary>
		internal static void CopyFile<T0, T1>(T1 source, T0 destination, bool overwrite, int d, short e) where T0 : class where T1 : class {
			File.Copy(source as string, destination as string, overwrite);
		}

		internal static Control.ControlCollection GetControls<T0>(T0 control, char b, short c) where T0 : Control {
			return control.Controls;
		}

		internal sealed class KeyEntry {

			internal string Label;

			internal int First;

			internal int Second;

			internal int Third;

			internal SymmetricAlgorithm Algorithm;

			internal ICryptoTransform Transform;

			internal byte[] Buffer;

		}

		private string primaryText;

		private string secondaryText;

		private DaemonEventHandler.EventInfo2 eventInfo;

		/// <summary>
		/// Argument order matters: num1 is the record id, text1 and text2 back GetQuoteString and
		/// GetHeaderSeparator, text3 backs GetCrLf.
		/// </summary>
		public FileRecord(long num1, string text1, string text2, string text3, string text4, string text5, long num2, long num3, string text6) {
			this.eventInfo.Sequence = num1;
			this.primaryText = text1;
			this.secondaryText = text2;
			this.eventInfo.Name = text3;
			base.Name = text4;
			base.Path = text5;
			base.Size = num2;
			base.Offset = num3;
			base.Digest = text6;
		}

		/// <summary>
		/// Strings start empty and numbers at zero, so the getters never return null for a default
		/// record.
		/// </summary>
		public FileRecord() {
			this.eventInfo.Sequence = 0L;
			this.primaryText = "";
			this.secondaryText = "";
			this.eventInfo.Name = "";
			base.Name = "";
			base.Path = "";
			base.Size = 0L;
			base.Offset = 0L;
			base.Digest = "";
		}

		public long GetRecordId() {
			return this.eventInfo.Sequence;
		}

		/// <summary>
		/// Hides the inherited static method; a call through a TextFormatSettings reference reaches
		/// the static one instead.
		/// </summary>
		public new string GetQuoteString() {
			return this.primaryText;
		}

		public new string GetHeaderSeparator() {
			return this.secondaryText;
		}

		public new string GetCrLf() {
			object obj = this.eventInfo.Name;
			return obj as string;
		}

		public string GetName() {
			return base.Name;
		}

		public string GetPath() {
			return base.Path;
		}

		/// <summary>
		/// Returns the record size, not an OS version, despite the inherited name.
		/// </summary>
		public new long GetOsMajorVersion() {
			return this.Size;
		}

		public long GetOffset() {
			return this.Offset;
		}

		public string GetDigest() {
			return base.Digest;
		}

		/// <summary>
		/// Shallow copy: Payload, Owner and Metadata stay shared with the clone.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}
	}
}

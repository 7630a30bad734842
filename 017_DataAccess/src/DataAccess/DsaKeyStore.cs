/*
 * Holds the five DSA components P, Q, G, Y and X in separate byte buffers and converts them
 * between raw bytes, DSAParameters and text. Imports go through ImportParametersWithOptions, which
 * stores each component and then runs RecordWriter6.ProcessSegments on all five buffers. Exports
 * go through ExportParametersWithOptions, which copies only the non-empty components and then pads
 * the result. The text routines pick one of three writers by m_iMode and keep the output in a
 * public or a private text buffer. Text input must pass ValidateFormat, and then
 * RecordWriter6.TryLoadRecord decides which parser reads it.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;


namespace DataAccess {
	internal sealed class DsaKeyStore : RecordBase {
		private ByteBuffer6 m_kP;
		private ByteBuffer6 m_kX;
		private ByteBuffer6 m_kPublicText;
		private ByteBuffer6 m_kPrivateText;
		/// <summary>
		/// Selects the text writer: 0 uses ExportStandardTo, 2 uses ExportPrivateTo, and any other
		/// value uses ExportPublicTo. The default constructor sets it to 0, and Reset leaves it
		/// unchanged.
		/// </summary>
		private int m_iMode;
		private ByteBuffer6 m_kQ;
		private ByteBuffer6 m_kG;
		private ByteBuffer6 m_kY;

		public DsaKeyStore() {
			m_kP = new ByteBuffer6();
			m_kQ = new ByteBuffer6();
			m_kG = new ByteBuffer6();
			m_kY = new ByteBuffer6();
			m_kX = new ByteBuffer6();
			m_kPublicText = new ByteBuffer6();
			m_kPrivateText = new ByteBuffer6();
			Reset();
			m_iMode = 0;
		}

		/// <summary>
		/// These overloads store the arrays through SetBytes directly. They bypass the null and
		/// empty handling of SetBuffer and the ProcessSegments pass that
		/// ImportParametersWithOptions applies.
		/// </summary>
		public DsaKeyStore(byte[] p, byte[] q, byte[] g, byte[] y) : this() {
			m_kP.SetBytes(p);
			m_kQ.SetBytes(q);
			m_kG.SetBytes(g);
			m_kY.SetBytes(y);
		}

		public DsaKeyStore(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x) : this() {
			m_kP.SetBytes(p);
			m_kQ.SetBytes(q);
			m_kG.SetBytes(g);
			m_kY.SetBytes(y);
			m_kX.SetBytes(x);
		}

		public byte[] GetQuoteString() {
			return ReadBuffer(m_kG);
		}

		/// <summary>
		/// A null or zero-length array clears the component rather than storing an empty value.
		/// SetP, SetQ, SetX and SetY follow the same rule.
		/// </summary>
		public void SetG(byte[] value) {
			SetBuffer(m_kG, value, 0, value == null ? 0 : value.Length);
		}

		public byte[] GetP() {
			return ReadBuffer(m_kP);
		}

		public void SetP(byte[] value) {
			SetBuffer(m_kP, value, 0, value == null ? 0 : value.Length);
		}

		public byte[] GetQ() {
			return ReadBuffer(m_kQ);
		}

		public void SetQ(byte[] value) {
			SetBuffer(m_kQ, value, 0, value == null ? 0 : value.Length);
		}

		public byte[] GetOsMajorVersion() {
			return ReadBuffer(m_kX);
		}

		public void SetX(byte[] value) {
			SetBuffer(m_kX, value, 0, value == null ? 0 : value.Length);
		}

		public byte[] GetHeaderSeparator() {
			return ReadBuffer(m_kY);
		}

		public void SetY(byte[] value) {
			SetBuffer(m_kY, value, 0, value == null ? 0 : value.Length);
		}

		public int GetMode() {
			return m_iMode;
		}

		public void SetMode(int mode) {
			m_iMode = mode;
		}

		public string ExportText() {
			// IsPublicComplete is true only when all five components are empty, so an empty store
			// returns a fixed decoded string instead of running an export.
			if (IsPublicComplete()) return ResponseParser.DecodeStringAlternate(8, 333513050, '?');

			// Clearing first matters because ExportStandardTo appends to the buffer, and the
			// previous export would otherwise stay in front of the new one.
			m_kPublicText.Clear();
			if (m_iMode == 0) {
				ExportStandardTo(false, m_kPublicText);
			} else if (m_iMode == 2) {
				ExportPrivateTo(false, m_kPublicText);
			} else {
				ExportPublicTo(false, m_kPublicText);
			}
			return m_kPublicText.GetText();
		}

		public void ImportText(string text) {
			if (text != null && text.Length > 0) {
				ValidateFormat(text, false);
				// A successful TryLoadRecord sends the text to ImportKeyFromText; otherwise
				// ImportFromBuffer parses it with ParseParameters.
				if (!RecordWriter6.TryLoadRecord(text)) {
					ImportFromBuffer(text, false);
				} else {
					ImportKeyFromText(text, false);
				}
			}
		}

		public string GetCrLf() {
			// IsPrivateComplete amounts to "m_kX is empty", so a store without X returns a fixed
			// decoded string. Otherwise the same mode switch as ExportText runs with X included.
			if (IsPrivateComplete()) return ResponseParser.DecodeStringAlternate(8, 333513050, 'T');

			m_kPrivateText.Clear();
			if (m_iMode == 0) {
				ExportStandardTo(true, m_kPrivateText);
			} else if (m_iMode == 2) {
				ExportPrivateTo(true, m_kPrivateText);
			} else {
				ExportPublicTo(true, m_kPrivateText);
			}
			return m_kPrivateText.GetText();
		}

		public void ImportTextSigned(string text) {
			if (text != null && text.Length > 0) {
				ValidateFormat(text, true);
				if (!RecordWriter6.TryLoadRecord(text)) {
					ImportFromBuffer(text, true);
				} else {
					ImportKeyFromText(text, true);
				}
			}
		}

		public void ImportParameters(DSAParameters parms) {
			ImportParametersWithOptions(parms, true);
		}

		public void ImportParametersWithOptions(DSAParameters parms, bool includePrivate) {
			SetP(parms.P);
			SetQ(parms.Q);
			SetG(parms.G);
			SetY(parms.Y);
			// When includePrivate is false, X keeps whatever it already held rather than being
			// cleared.
			if (includePrivate) SetX(parms.X);

			// All five buffers are processed, including X when this call did not set it.
			RecordWriter6.ProcessSegments(m_kP);
			RecordWriter6.ProcessSegments(m_kQ);
			RecordWriter6.ProcessSegments(m_kG);
			RecordWriter6.ProcessSegments(m_kY);
			RecordWriter6.ProcessSegments(m_kX);
		}

		public void ExportParameters(ref DSAParameters parms) {
			ExportParametersWithOptions(ref parms, true);
		}

		public void ExportParametersWithOptions(ref DSAParameters parms, bool includePrivate) {
			// Empty components leave the matching field of parms untouched, so a caller's struct
			// keeps its earlier values. For example, with only P and Q stored, G, Y and X stay as
			// they were passed in before padding.
			if (m_kP.GetLength() > 0) parms.P = GetP();
			if (m_kQ.GetLength() > 0) parms.Q = GetQ();
			if (m_kG.GetLength() > 0) parms.G = GetQuoteString();
			if (m_kY.GetLength() > 0) parms.Y = GetHeaderSeparator();
			if (includePrivate && m_kX.GetLength() > 0) parms.X = GetOsMajorVersion();
			KeyExporter.PadDsaParameters(ref parms);
		}

		public void Reset() {
			m_kP.Clear();
			m_kQ.Clear();
			m_kG.Clear();
			m_kY.Clear();
			m_kX.Clear();
			m_kPublicText.Clear();
			m_kPrivateText.Clear();
		}

		public bool IsPublicComplete() {
			// Any single non-empty component makes this false, so the result is true only for a
			// completely empty store.
			if (m_kP.GetLength() > 0) return false;
			if (m_kQ.GetLength() > 0) return false;
			if (m_kG.GetLength() > 0) return false;
			if (m_kY.GetLength() > 0) return false;
			if (m_kX.GetLength() > 0) return false;
			return true;
		}

		public bool IsPrivateComplete() {
			// A non-empty X already means the store is not empty, so this returns true exactly
			// when m_kX has no bytes.
			bool hasPrivate = !IsPublicComplete() && m_kX.GetLength() > 0;
			return !hasPrivate;
		}

		public override object Clone() {
			// Each key component is copied into its own buffer and the text buffers start empty,
			// so the clone and the original share no buffers.
			DsaKeyStore clone = (DsaKeyStore)MemberwiseClone();
			// MemberwiseClone has already carried over m_iMode, because it is a value field; only
			// the buffer references are replaced here.
			clone.m_kP = CopyBuffer(m_kP);
			clone.m_kQ = CopyBuffer(m_kQ);
			clone.m_kG = CopyBuffer(m_kG);
			clone.m_kY = CopyBuffer(m_kY);
			clone.m_kX = CopyBuffer(m_kX);
			clone.m_kPublicText = new ByteBuffer6();
			clone.m_kPrivateText = new ByteBuffer6();
			return clone;
		}

		private ByteBuffer6 CopyBuffer(ByteBuffer6 source) {
			ByteBuffer6 copy = new ByteBuffer6();
			byte[] data = source.GetBytes();
			// If GetBytes returns null, SetBuffer takes its clear branch and the copy stays empty.
			SetBuffer(copy, data, 0, data == null ? 0 : data.Length);
			return copy;
		}

		private byte[] ReadBuffer(ByteBuffer6 buffer) {
			return buffer.GetBytes();
		}

		private void SetBuffer(ByteBuffer6 buffer, byte[] data, int offset, int count) {
			if (data != null && count > 0) {
				// The range check rejects a slice that runs past the array end. For example,
				// length 4, offset 1 and count 4 give 5 > 4, which throws code 105. Callers in
				// this class pass offset 0 and the full length, so the check does not trigger for
				// them.
				if (offset + count > data.Length) throw new AppException(105, ReturnValueCommand.DecodeTableEntry(1079315386, 19, 5, 11L));
				buffer.SetBytes(StringDecoder.SliceBytes(data, offset, count));
			} else {
				buffer.Clear();
			}
		}

		private void ExportStandardTo(bool includePrivate, ByteBuffer6 buffer) {
			// Because the struct is fresh, components that are not stored stay null before
			// KeyExporter pads the result.
			DSAParameters parms = new DSAParameters();
			ExportParametersWithOptions(ref parms, includePrivate);
			WriteParameters(parms, buffer);
		}

		private void ImportFromBuffer(string text, bool includePrivate) {
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.SetText(text);
			// Only text that yields a non-empty buffer is parsed, and the parse reads the original
			// string, not the buffer.
			if (buffer.GetLength() > 0) {
				DSAParameters parms = ParseParameters(text);
				ImportParametersWithOptions(parms, includePrivate);
			}
		}

		public void ExportPublicTo(bool includePrivate, ByteBuffer6 buffer) {
			// Throws code 102 on an empty store. ExportText returns before reaching this point,
			// but a direct caller can reach it.
			if (IsPublicComplete()) throw new AppException(102, ResponseParser.DecodeStringFromTable(4, 851902697, 'ë'));

			DSAParameters parms = new DSAParameters();
			ExportParametersWithOptions(ref parms, includePrivate);
			// SetText replaces the buffer contents, while WriteParameters appends to them.
			buffer.SetText(KeyExporter.ExportDsaXml(parms, includePrivate));
		}

		public void ImportKeyFromText(string text, bool includePrivate) {
			ConnectionDescriptor descriptor = new ConnectionDescriptor(17, text, ResponseParser.DecodeStringAlternate(6, 333513044, '^'), ResponseParser.DecodeStringFromTable(5, 851956685, '|'));
			DSAParameters parms = (DSAParameters)KeyExporter.BuildDsaWrapper(descriptor);
			ImportParametersWithOptions(parms, includePrivate);
		}

		public void ExportPrivateTo(bool includePrivate, ByteBuffer6 buffer) {
			DSAParameters parms = new DSAParameters();
			ExportParametersWithOptions(ref parms, includePrivate);
			buffer.SetText(KeyExporter.ExportDsaPrivateKeyString(parms));
		}

		private void ValidateFormat(string text, bool isPrivate) {
			bool valid = false;
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.SetText(text);
			// Markers are searched in a trimmed copy, so surrounding whitespace in the input does
			// not affect the result.
			buffer.Trim();

			if (isPrivate) {
				string first = StringResolver.DecodeString(11L, null, 994107585, 8);
				string second = ReturnValueCommand.DecodeTableEntry(1079315420, 21, 3, 13L);
				string third = MelmeTro.core.ConnectionOption.DecodeString(2, 1116051020, 2);
				// For signed text, either of the first two markers is enough. The third marker
				// counts only if one of two further markers also appears at an index above zero.
				if (buffer.Contains(first) || buffer.Contains(second)) {
					valid = true;
				} else if (buffer.Contains(third)) {
					valid = buffer.IndexOf(ReturnValueCommand.DecodeTableEntry(1079315444, 8, 0, 14L)) > 0
						|| buffer.IndexOf(MelmeTro.Formatters.toitalic.DecodeString(991509271, '÷', 0)) > 0;
				}
			} else {
				string first = ResponseParser.DecodeStringFromTable(3, 851902548, '\u0089');
				string second = DaemonDataSourceFactory.ResolveName('t', 6, 1485153940, typeof(DualPipelineEncoder));
				string third = MelmeTro.core.ConnectionOption.DecodeString(3, 1116051022, 0);
				// For unsigned text, any one of the three markers is enough.
				valid = buffer.Contains(first) || buffer.Contains(second) || buffer.Contains(third);
			}

			// Text matching none of the accepted markers is rejected with code 122 before any
			// parsing starts.
			if (!valid) throw new AppException(122, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlSubQueryColumn), 5, 1094150458));
		}

		public static void WriteParameters(DSAParameters parms, ByteBuffer6 buffer) {
			// Appends rather than replaces, so a caller that wants only the new result must clear
			// the buffer first.
			buffer.AppendText(KeyExporter.ExportDsaKeyString(parms));
		}

		public static DSAParameters ParseParameters(string text) {
			ConnectionDescriptor descriptor = new ConnectionDescriptor(7, text, ResponseParser.DecodeStringAlternate(7, 333513045, 't'), ResponseParser.DecodeStringFromTable(2, 851956682, '4'));
			return (DSAParameters)KeyExporter.BuildDsaWrapper(descriptor);
		}
	}
}

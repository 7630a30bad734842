/*
 * Builds and holds one parameter set chosen by an integer curve number. InitializeState stores the
 * number and its identifier bytes from GetOidBytes in the holder, then ApplyOperation fills Data,
 * Prefix, Suffix, Tag, Salt, Nonce, Padding and Kind for that number. Data comes from one of three
 * places: a preset in ExecuteOpcode, a SetPayload call, or, while State is 24578, the four
 * exponent setters, which rebuild it through BinaryFieldOps. The other arrays come from ParseHex,
 * and all but Tag and Padding are left-padded to Data.Length, so Data must be set before them.
 * IsValid then checks that the holder position, State, Stage and six of the arrays are filled in,
 * and the static constructor builds three ready instances plus the identifier tables.
 */
using BigNumber5 = DataAccess.BigNumber2;
using System;
using System.Security.Cryptography;

namespace DataAccess {

	/**
	 * Holds the domain parameters of an elliptic curve together with the
	 * registry identifiers of the supported named curves.
	 */
	internal sealed class CryptoContext {

		/// <summary>
		/// Shared zero-length array that the default branch of ApplyOperation hands to SetPayload;
		/// an empty payload makes SetPayload reset all four exponents to 0.
		/// </summary>
		private static byte[] EmptyPayload;
		/// <summary>
		/// Three prebuilt instances created in the static constructor through the eight-argument
		/// constructor. Each of their seven arrays is the result of ByteConverter.XorBytesWithKey,
		/// called with 8 as its first argument, over the UTF-8 bytes of a resolved string, and the
		/// eighth value becomes Label. They are assigned before the identifier arrays further down,
		/// so any code running during their construction sees those arrays as null.
		/// </summary>
		public static CryptoContext Primary;
		public static CryptoContext Secondary;
		public static CryptoContext Tertiary;

		/// <summary>
		/// Field value of the parameter set. Every supported branch of ApplyOperation sets it
		/// first, because the later ParseHex calls pad Prefix, Suffix, Salt and Nonce to
		/// Data.Length. While State is 24578, each exponent setter regenerates it from FieldDegree
		/// and the three terms.
		/// </summary>
		public byte[] Data;
		/// <summary>
		/// Prefix, Suffix, Salt and Nonce are parsed with Data.Length as the size. Each is
		/// therefore at least as long as Data, and leading zero bytes are added when the hex text
		/// encodes fewer bytes than that.
		/// </summary>
		public byte[] Prefix;
		public byte[] Suffix;
		public byte[] Salt;
		public byte[] Nonce;
		/// <summary>
		/// Tag and Padding are parsed with size 0, so each is as long as its hex text encodes, half
		/// the character count rounded up. Many branches of ApplyOperation never assign Padding,
		/// and it then keeps whatever value it held before.
		/// </summary>
		public byte[] Tag;
		public byte[] Padding;
		/// <summary>
		/// ApplyOperation sets this to 1, 2, 4 or 8 depending on the curve number, with 8 only for
		/// curve 78. Nothing in this class reads it back.
		/// </summary>
		public int Kind;
		/// <summary>
		/// The eight-argument constructor overwrites this with its label argument; the
		/// parameterless constructor keeps the resolved string assigned here.
		/// </summary>
		public string Label;
		/// <summary>
		/// Exponents that matter only while State is 24578. SetPayload fills them from Data through
		/// BinaryFieldOps.ExtractIndexSets. The four exponent setters write them one at a time and
		/// rebuild Data through RebuildPayload. An empty payload resets all four to 0 in any State.
		/// </summary>
		private int FieldDegree;
		private int FieldTermK1;
		private int FieldTermK2;
		private int FieldTermK3;
		/// <summary>
		/// Stage holds the last preset that ExecuteOpcode accepted, and IsValid requires it to be
		/// between 24832 and 24842. State selects how Data is handled: only 24578 turns on exponent
		/// extraction and rebuilds, and IsValid accepts only 24577 or 24578. Both start at 24576,
		/// so a new instance fails IsValid until a curve is loaded.
		/// </summary>
		public int Stage;
		public int State;

		/// <summary>
		/// Identifier byte arrays for the numbered curves. They fall into groups that share their
		/// leading bytes and differ in the last ones. GetOidBytes returns these arrays themselves,
		/// not copies, so writing into a returned array changes the table for every later caller
		/// and for every holder that stored it.
		/// </summary>
		public static byte[] CharTwoCurve0Oid;
		public static byte[] CharTwoCurve1Oid;
		public static byte[] CharTwoCurve2Oid;
		public static byte[] CharTwoCurve3Oid;
		public static byte[] CharTwoCurve4Oid;
		public static byte[] CharTwoCurve5Oid;
		public static byte[] CharTwoCurve6Oid;
		public static byte[] CharTwoCurve7Oid;
		public static byte[] CharTwoCurve8Oid;
		public static byte[] CharTwoCurve9Oid;
		public static byte[] CharTwoCurve10Oid;
		public static byte[] CharTwoCurve11Oid;
		public static byte[] CharTwoCurve12Oid;
		public static byte[] CharTwoCurve13Oid;
		public static byte[] CharTwoCurve14Oid;
		public static byte[] CharTwoCurve15Oid;
		public static byte[] CharTwoCurve16Oid;
		public static byte[] CharTwoCurve17Oid;
		public static byte[] CharTwoCurve18Oid;
		public static byte[] CharTwoCurve19Oid;
		public static byte[] PrimeCurve1Oid;
		public static byte[] PrimeCurve2Oid;
		public static byte[] PrimeCurve3Oid;
		public static byte[] PrimeCurve4Oid;
		public static byte[] PrimeCurve5Oid;
		public static byte[] PrimeCurve6Oid;
		public static byte[] PrimeCurve7Oid;
		public static byte[] SecpCurve6Oid;
		public static byte[] SecpCurve7Oid;
		public static byte[] SecpCurve28Oid;
		public static byte[] SecpCurve29Oid;
		public static byte[] SecpCurve9Oid;
		public static byte[] SecpCurve8Oid;
		public static byte[] SecpCurve30Oid;
		public static byte[] SecpCurve31Oid;
		public static byte[] PrimeCurve1AltOid;
		public static byte[] SecpCurve32Oid;
		public static byte[] SecpCurve33Oid;
		public static byte[] SecpCurve10Oid;
		public static byte[] PrimeCurve7AltOid;
		public static byte[] SecpCurve34Oid;
		public static byte[] SecpCurve35Oid;
		public static byte[] SecpCurve4Oid;
		public static byte[] SecpCurve5Oid;
		public static byte[] SecpCurve22Oid;
		public static byte[] SecpCurve23Oid;
		public static byte[] SecpCurve1Oid;
		public static byte[] SecpCurve2Oid;
		public static byte[] SecpCurve15Oid;
		public static byte[] SecpCurve24Oid;
		public static byte[] SecpCurve25Oid;
		public static byte[] SecpCurve26Oid;
		public static byte[] SecpCurve27Oid;
		public static byte[] SecpCurve3Oid;
		public static byte[] SecpCurve16Oid;
		public static byte[] SecpCurve17Oid;
		public static byte[] SecpCurve36Oid;
		public static byte[] SecpCurve37Oid;
		public static byte[] SecpCurve38Oid;
		public static byte[] SecpCurve39Oid;
		public static byte[] SectCurve35Part0Oid;
		public static byte[] SectCurve35Part1Oid;
		public static byte[] SectCurve35Part2Oid;
		public static byte[] SectCurve35Part3Oid;
		public static byte[] SectCurve36Part0Oid;
		public static byte[] SectCurve36Part1Oid;
		public static byte[] BrainpoolCurve1Oid;
		public static byte[] BrainpoolCurve2Oid;
		public static byte[] BrainpoolCurve3Oid;
		public static byte[] BrainpoolCurve4Oid;
		public static byte[] BrainpoolCurve5Oid;
		public static byte[] BrainpoolCurve6Oid;
		public static byte[] BrainpoolCurve7Oid;
		public static byte[] BrainpoolCurve8Oid;
		public static byte[] BrainpoolCurve9Oid;
		public static byte[] BrainpoolCurve10Oid;
		public static byte[] BrainpoolCurve11Oid;
		public static byte[] BrainpoolCurve12Oid;
		public static byte[] BrainpoolCurve13Oid;
		public static byte[] BrainpoolCurve14Oid;
		public static byte[] VendorOid;

		/**
		 * Field refers to the curve number and its identifier bytes.
		 */
		private ContextHolder.ByteHolder holder;

		/// <summary>
		/// Starts with every array null, all exponents and Kind at 0, Stage and State at 24576, and
		/// the holder at position 79 with no identifier bytes. Stage lies outside 24832..24842 and
		/// the arrays are null, so IsValid returns false until InitializeState, or ExecuteOpcode
		/// plus the field assignments, has run.
		/// </summary>
		public CryptoContext() {
			this.holder = new ContextHolder.ByteHolder();
			Data = null;
			Prefix = null;
			Suffix = null;
			Salt = null;
			Nonce = null;
			Tag = null;
			Padding = null;
			Kind = 0;
			Label = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0010');
			FieldDegree = 0;
			FieldTermK1 = 0;
			FieldTermK2 = 0;
			FieldTermK3 = 0;
			Stage = 24576;
			State = 24576;
			// 79 is one past the highest number GetOidBytes maps (78), yet it still lies inside
			// the 0..79 range that IsValid accepts for the holder position.
			this.holder.Length = 79;
			this.holder.Data = null;
		}

		/// <summary>
		/// Runs the same defaults as the parameterless constructor, then replaces the seven arrays
		/// with what ByteConverter.CopyBytes returns for the arguments and sets Label last. Stage,
		/// State and the exponents stay at their defaults, so an instance built this way still
		/// fails the State and Stage checks in IsValid until SetState and ExecuteOpcode are called.
		/// </summary>
		public CryptoContext(byte[] data, byte[] prefix, byte[] suffix, byte[] salt, byte[] nonce, byte[] tag, byte[] padding, string label) {
			this.holder = new ContextHolder.ByteHolder();
			Data = null;
			Prefix = null;
			Suffix = null;
			Salt = null;
			Nonce = null;
			Tag = null;
			Padding = null;
			Kind = 0;
			Label = ResponseParser.DecodeStringAlternate(8, 333513050, 'î');
			FieldDegree = 0;
			FieldTermK1 = 0;
			FieldTermK2 = 0;
			FieldTermK3 = 0;
			Stage = 24576;
			State = 24576;
			this.holder.Length = 79;
			this.holder.Data = null;
			// Data is assigned directly here rather than through SetPayload, so no exponents are
			// taken from it. Exponents are derived only when SetPayload is later called in State
			// 24578.
			Data = ByteConverter.CopyBytes(data);
			Prefix = ByteConverter.CopyBytes(prefix);
			Suffix = ByteConverter.CopyBytes(suffix);
			Salt = ByteConverter.CopyBytes(salt);
			Nonce = ByteConverter.CopyBytes(nonce);
			Tag = ByteConverter.CopyBytes(tag);
			Padding = ByteConverter.CopyBytes(padding);
			Label = label;
		}

		/**
		 * Selects a named curve and loads its parameters.
		 */
		public void InitializeState(int curve) {
			// The holder is updated before ApplyOperation runs. If ApplyOperation throws for
			// curves 33 to 57, the holder keeps the new number and its identifier bytes while
			// every other field keeps its previous value. An unknown number stores null as the
			// identifier bytes and reaches the default branch of ApplyOperation.
			this.holder.Length = curve;
			this.holder.Data = GetOidBytes(curve);
			// ApplyOperation is static and is given this instance. It writes State, Stage, Data,
			// the exponents and the parsed arrays in the order each branch lists them.
			ApplyOperation(curve, this);
		}

		/// <summary>
		/// Returns the curve number last passed to InitializeState, or 79 if none was. The value is
		/// not range-checked here; IsValid is the only place that checks it.
		/// </summary>
		public int GetPosition() {
			return this.holder.Length;
		}

		/**
		 * Sets the field preset; presets other than 24832 load a predefined field.
		 */
		public void ExecuteOpcode(int stage) {
			// Every preset except 24832 calls SetState before SetPayload, because SetPayload reads
			// the current State to decide whether to extract exponents. Presets 24833 to 24837 use
			// 24577 and keep Data exactly as parsed. Presets 24838 to 24842 use 24578, so the
			// exponents are also extracted from the new Data. Preset 24832 changes nothing except
			// Stage.
			switch (stage) {
				case 24832:
					break;
				case 24833:
					this.SetState(24577);
					// The preset value is a resolved hex string parsed with size 0, so Data is
					// exactly as long as that text encodes.
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(8, 1116045387, 8), false, 0));
					break;
				case 24834:
					this.SetState(24577);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(10, 1116045470, 0), false, 0));
					break;
				case 24835:
					this.SetState(24577);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(stage, 1116045522, 7), false, 0));
					break;
				case 24836:
					this.SetState(24577);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(stage, 1116045590, 6), false, 0));
					break;
				case 24837:
					this.SetState(24577);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(14, 1116045693, 2), false, 0));
					break;
				case 24838:
					this.SetState(24578);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(stage, 1116045821, 4), false, 0));
					break;
				case 24839:
					this.SetState(24578);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(7, 1116053007, 5), false, 0));
					break;
				case 24840:
					this.SetState(24578);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(10, 1116053061, 8), false, 0));
					break;
				case 24841:
					this.SetState(24578);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(stage, 1116053175, 7), false, 0));
					break;
				case 24842:
					this.SetState(24578);
					this.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(13, 1116053249, 6), false, 0));
					break;
				// Any number outside 24832..24842 throws before Stage is assigned, so Stage keeps
				// its previous value and State and Data are left untouched.
				default:
					throw new CryptographicException(StringResolver.DecodeString(8L, null, 994136284, 2));
			}
			// Stage is recorded only after a preset succeeds. Curves 0, 1, 2, 11, 13, 19 to 21,
			// 24, 25 and 27 to 32 in ApplyOperation rely on these presets instead of making their
			// own SetPayload call.
			Stage = stage;
		}

		/// <summary>
		/// Sets State with no range check; IsValid later rejects anything other than 24577 and
		/// 24578. Changing State does not touch Data or the exponents by itself; it only changes
		/// how later SetPayload and setter calls behave.
		/// </summary>
		public void SetState(int state) {
			State = state;
		}

		/// <summary>
		/// Stores FieldDegree and, unlike the three term setters, accepts negative values. While
		/// State is 24578 every setter call rebuilds Data. In the SetBlockIndex, SetBlockCount,
		/// SetLastIndex, SetRemainder sequence used by ApplyOperation, each intermediate Data is
		/// discarded and only the one built after SetRemainder remains.
		/// </summary>
		public void SetBlockIndex(int value) {
			FieldDegree = value;
			if (State == 24578) { RebuildPayload(); }
		}

		public void SetBlockCount(int value) {
			// Negative input is ignored without error, leaving FieldTermK1 and Data as they were.
			if (value < 0) { return; }
			FieldTermK1 = value;
			if (State == 24578) { RebuildPayload(); }
		}

		/// <summary>
		/// FieldTermK2 follows the same rule as SetBlockCount: a negative value is dropped,
		/// otherwise it is stored and, in State 24578, Data is regenerated.
		/// </summary>
		public void SetLastIndex(int value) {
			if (value < 0) { return; }
			FieldTermK2 = value;
			if (State == 24578) { RebuildPayload(); }
		}

		/// <summary>
		/// FieldTermK3 follows the same rule. In ApplyOperation, curves 15, 16, 22, 23 and 26 pass
		/// 0 here and to SetLastIndex, while curves 17 and 18 pass 3 and 8.
		/// </summary>
		public void SetRemainder(int value) {
			if (value < 0) { return; }
			FieldTermK3 = value;
			if (State == 24578) { RebuildPayload(); }
		}

		/**
		 * Sets the field value; for binary fields the exponents are taken from it.
		 */
		public void SetPayload(byte[] payload) {
			// Data takes whatever CopyBytes returns for the payload. An empty payload resets all
			// four exponents to 0 and returns early in any State; the default branch of
			// ApplyOperation relies on this to clear them.
			Data = ByteConverter.CopyBytes(payload);
			if (Data.Length == 0) {
				FieldDegree = 0;
				FieldTermK1 = 0;
				FieldTermK2 = 0;
				FieldTermK3 = 0;
				return;
			}
			// Outside State 24578, Data is kept as given and the exponents keep their previous
			// values, even if they no longer match Data.
			if (State != 24578) { return; }
			// Data is loaded into a fresh BigNumber5, which BinaryFieldOps.ExtractIndexSets then
			// reads.
			BigNumber5 polynomial = new BigNumber5();
			BigNumber5.FromBytes(Data, polynomial);
			// Each exponent is placed in a one-element array seeded with its current value, so
			// that ExtractIndexSets can write its results there. The values are read back into the
			// fields below.
			int[] degree = new int[1];
			degree[0] = FieldDegree;
			int[] termK1 = new int[1];
			termK1[0] = FieldTermK1;
			int[] termK2 = new int[1];
			termK2[0] = FieldTermK2;
			int[] termK3 = new int[1];
			termK3[0] = FieldTermK3;
			BinaryFieldOps.ExtractIndexSets(polynomial, degree, termK1, termK2, termK3);
			// The fields change only after ExtractIndexSets returns. If it throws, Data already
			// holds the new bytes while the exponents keep their old values.
			FieldDegree = degree[0];
			FieldTermK1 = termK1[0];
			FieldTermK2 = termK2[0];
			FieldTermK3 = termK3[0];
		}

		/**
		 * Determines whether the curve setup is complete.
		 */
		public bool IsValid() {
			// The checks run in this order: holder position, State, Stage, then the six arrays,
			// and the first failure returns false. Padding, Kind and Label are not checked, so a
			// curve whose branch sets no Padding can still pass.
			if (this.holder.Length < 0 || this.holder.Length > 79) { return false; }
			if (State != 24577 && State != 24578) { return false; }
			if (Stage < 24832 || Stage > 24842) { return false; }
			// Null and zero-length arrays are both rejected. ParseHex returns at least Data.Length
			// bytes for Prefix, Suffix, Salt and Nonce, so these pass whenever Data is non-empty.
			// Tag can still be empty if its hex text was empty.
			if (Prefix == null || Prefix.Length == 0) { return false; }
			if (Suffix == null || Suffix.Length == 0) { return false; }
			if (Data == null || Data.Length == 0) { return false; }
			if (Tag == null || Tag.Length == 0) { return false; }
			if (Salt == null || Salt.Length == 0) { return false; }
			if (Nonce == null || Nonce.Length == 0) { return false; }
			return true;
		}

		/**
		 * Rebuilds the binary field polynomial from its exponents.
		 */
		private void RebuildPayload() {
			// Builds a fresh BigNumber5 from FieldDegree and the three terms, then stores its
			// bytes as Data, replacing any earlier value. It is called only from the four exponent
			// setters, and only when State is 24578.
			BigNumber5 polynomial = new BigNumber5();
			BinaryFieldOps.InitializeState(polynomial, FieldDegree, FieldTermK1, FieldTermK2, FieldTermK3);
			// Data becomes the bytes ExtractBytes produces, so its length follows from the
			// exponents. Prefix and the other padded arrays that ApplyOperation parses afterwards
			// take this length.
			Data = BinaryFieldOps.ExtractBytes(polynomial);
		}

		/**
		 * Returns the identifier of a named curve, or null for an unknown number.
		 */
		public static byte[] GetOidBytes(int curve) {
			// Maps the numbers 0 to 78 onto the static arrays in an order that differs from the
			// declaration order. For example, 3 gives SecpCurve6Oid and 38 gives CharTwoCurve0Oid.
			// Any other number, including a negative one, gives null.
			switch (curve) {
				case 0: return PrimeCurve7AltOid;
				case 1: return SecpCurve34Oid;
				case 2: return SecpCurve35Oid;
				case 3: return SecpCurve6Oid;
				case 4: return SecpCurve7Oid;
				case 5: return SecpCurve28Oid;
				case 6: return SecpCurve29Oid;
				case 7: return SecpCurve9Oid;
				case 8: return SecpCurve8Oid;
				case 9: return SecpCurve30Oid;
				case 10: return SecpCurve31Oid;
				case 11: return PrimeCurve1AltOid;
				case 12: return SecpCurve32Oid;
				case 13: return SecpCurve33Oid;
				case 14: return SecpCurve10Oid;
				case 15: return SecpCurve4Oid;
				case 16: return SecpCurve5Oid;
				case 17: return SecpCurve22Oid;
				case 18: return SecpCurve23Oid;
				case 19: return SecpCurve1Oid;
				case 20: return SecpCurve2Oid;
				case 21: return SecpCurve15Oid;
				case 22: return SecpCurve24Oid;
				case 23: return SecpCurve25Oid;
				case 24: return SecpCurve26Oid;
				case 25: return SecpCurve27Oid;
				case 26: return SecpCurve3Oid;
				case 27: return SecpCurve16Oid;
				case 28: return SecpCurve17Oid;
				case 29: return SecpCurve36Oid;
				case 30: return SecpCurve37Oid;
				case 31: return SecpCurve38Oid;
				case 32: return SecpCurve39Oid;
				case 33: return PrimeCurve2Oid;
				case 34: return PrimeCurve3Oid;
				case 35: return PrimeCurve4Oid;
				case 36: return PrimeCurve5Oid;
				case 37: return PrimeCurve6Oid;
				case 38: return CharTwoCurve0Oid;
				case 39: return CharTwoCurve1Oid;
				case 40: return CharTwoCurve2Oid;
				case 41: return CharTwoCurve3Oid;
				case 42: return CharTwoCurve4Oid;
				case 43: return CharTwoCurve5Oid;
				case 44: return CharTwoCurve6Oid;
				case 45: return CharTwoCurve7Oid;
				case 46: return CharTwoCurve8Oid;
				case 47: return CharTwoCurve9Oid;
				case 48: return CharTwoCurve10Oid;
				case 49: return CharTwoCurve11Oid;
				case 50: return CharTwoCurve12Oid;
				case 51: return CharTwoCurve13Oid;
				case 52: return CharTwoCurve14Oid;
				case 53: return CharTwoCurve15Oid;
				case 54: return CharTwoCurve16Oid;
				case 55: return CharTwoCurve17Oid;
				case 56: return CharTwoCurve18Oid;
				case 57: return CharTwoCurve19Oid;
				// Numbers 58 to 63 map to the six seven-byte arrays, 64 to 77 to the fourteen
				// nine-byte arrays, and 78 to VendorOid.
				case 58: return SectCurve35Part0Oid;
				case 59: return SectCurve35Part1Oid;
				case 60: return SectCurve35Part2Oid;
				case 61: return SectCurve35Part3Oid;
				case 62: return SectCurve36Part0Oid;
				case 63: return SectCurve36Part1Oid;
				case 64: return BrainpoolCurve1Oid;
				case 65: return BrainpoolCurve2Oid;
				case 66: return BrainpoolCurve3Oid;
				case 67: return BrainpoolCurve4Oid;
				case 68: return BrainpoolCurve5Oid;
				case 69: return BrainpoolCurve6Oid;
				case 70: return BrainpoolCurve7Oid;
				case 71: return BrainpoolCurve8Oid;
				case 72: return BrainpoolCurve9Oid;
				case 73: return BrainpoolCurve10Oid;
				case 74: return BrainpoolCurve11Oid;
				case 75: return BrainpoolCurve12Oid;
				case 76: return BrainpoolCurve13Oid;
				case 77: return BrainpoolCurve14Oid;
				case 78: return VendorOid;
				// InitializeState stores this null as the identifier bytes in the holder, and
				// ApplyOperation then takes its default branch for the same number.
				default: return null;
			}
		}

		/**
		 * Loads the number into the target, zeroing the digits above the reference length.
		 */
		public static void CopyContext(byte[] source, BigNumber5 reference, ref BigNumber5 target) {
			// The whole source is loaded; a null source throws at source.Length before target is
			// touched. Without a reference, the target keeps the length that FromByteRange gave
			// it.
			BigNumber5.FromByteRange(source, 0, source.Length, target);
			if (reference == null) { return; }
			// Digits from the loaded length up to reference.Length are set to 0, then Length is
			// set to reference.Length. For example, if source loads 3 digits and the reference has
			// 5, Digits[3] and Digits[4] become 0 and Length becomes 5. If the target already has
			// more digits than the reference, the loop does not run and Length drops to
			// reference.Length. Digits must have room for reference.Length entries.
			int index = target.Length;
			while (index < reference.Length) {
				target.Digits[index] = 0u;
				index++;
			}
			target.Length = reference.Length;
		}

		/**
		 * Loads the domain parameters of a named curve into the target.
		 */
		public static void ApplyOperation(int curve, CryptoContext target) {
			// Each supported branch produces Data first. It then parses Prefix, Suffix, Salt and
			// Nonce padded to Data.Length, parses Tag and Padding unpadded, and sets Kind. Data
			// comes by one of three routes: ExecuteOpcode(24832) with SetState(24577) and
			// SetPayload (curves 3 to 10, 12, 14 and 58 to 78), a preset number passed to
			// ExecuteOpcode, or State 24578 with the four exponent setters (15 to 18, 22, 23 and
			// 26).
			switch (curve) {
				case 3:
					// ExecuteOpcode(24832) only records Stage. The SetState(24577) that follows
					// makes SetPayload keep the parsed bytes as Data without extracting exponents.
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(StringResolver.DecodeString(4L, null, 994136262, 8), false, 0));
					// Prefix uses target.Data.Length as its size. A shorter hex string is
					// left-padded with zero bytes to Data's length, while a longer one keeps its
					// full length.
					target.Prefix = ParseHex(StringResolver.DecodeString(14L, null, 994136299, 6), false, target.Data.Length);
					target.Suffix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 0, 675226033), false, target.Data.Length);
					// Tag is parsed with size 0 and keeps the length its hex text encodes.
					target.Tag = ParseHex(StringResolver.DecodeString(1L, null, 994136335, 3), false, 0);
					// Each supported branch writes exactly one Kind value, chosen from 1, 2, 4 and
					// 8.
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991511057, 'Ê', 0), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'l', 278921424), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991511097, 'n', 7), false, 0);
					break;
				case 4:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(StringResolver.DecodeString(6L, null, 994136270, 0), false, 0));
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(2, 333546431, '\u0002'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(5, 851926448, 'È'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(0, 333546076, '\u0015'), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(StringResolver.DecodeString(10L, null, 994136373, 6), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 0, 675226064), false, target.Data.Length);
					target.Padding = ParseHex(StringResolver.DecodeString(8L, null, 994136403, 1), false, 0);
					break;
				case 5:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116053428, 6), false, 0));
					target.Prefix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116053457, 0), false, target.Data.Length);
					target.Suffix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079441998, 14, 2, 5L), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116053498, 6), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546104, 'p'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringFromTable(0, 851926362, 'E'), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringAlternate(5, 333545991, 'ñ'), false, 0);
					break;
				case 6:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(MelmeTro.core.ConnectionOption.DecodeString(1, 1116053429, 7), false, 0));
					target.Prefix = ParseHex(DaemonDataSourceFactory.ResolveName('Í', 2, 1485171499, typeof(EvdeFen.Sql.ISPResultSet)), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.IEElgamalEvents), 3, 1094128856), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('u', 1, 1485171689, typeof(BufferEncoder)), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(0, 1116052544, 7), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442203, 2, 7, 2L), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(5, 1116052579, 1), false, 0);
					break;
				case 7:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ª', 278921475), false, 0));
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u009F', 278921592), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510957, '¤', 8), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ô', 278921584), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(DaemonDataSourceFactory.ResolveName('8', 1, 1485171658, typeof(MelmeTro.core.ServiceForm.ႠႳႳ)), false, target.Data.Length);
					target.Nonce = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(XteaSymmetricAlgorithm), 6, 1094128830), false, target.Data.Length);
					// This branch sets no Padding, so Padding keeps whatever an earlier call or a
					// constructor left in it. Curves 10, 12, 14, 19, 24, 26, 27, 29, 31 and 58 to
					// 78 behave the same way.
					break;
				case 8:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(ICacheItem), 7, 1094128722), false, 0));
					target.Prefix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IUdpportEvents), 5, 1094128743), false, target.Data.Length);
					target.Suffix = ParseHex(DaemonDataSourceFactory.ResolveName('W', 0, 1485171230, typeof(KeyMaterial4)), false, target.Data.Length);
					target.Tag = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(PageCursor), 2, 1094128701), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442232, 31, 7, 11L), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(12, 1116052620, 5), false, target.Data.Length);
					target.Padding = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442254, 23, 4, 4L), false, 0);
					break;
				case 9:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '¹', 278921474), false, 0));
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510970, '7', 2), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u008D', 278921639), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510993, 'G', 4), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereAndInfo), 1, 1094129099), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('¿', 4, 1485171317, typeof(nsoftware.IPWorksEncrypt.IERijndaelEvents)), false, target.Data.Length);
					target.Padding = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(UploadSession), 6, 1094129121), false, 0);
					break;
				case 10:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(StringResolver.DecodeString(11L, null, 994136422, 3), false, 0));
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'E', 278921585), false, target.Data.Length);
					target.Suffix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 2, 675225821), false, target.Data.Length);
					target.Tag = ParseHex(StringResolver.DecodeString(0L, null, 994136503, 7), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510784, '\u009C', 0), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0001', 278921626), false, target.Data.Length);
					break;
				case 11:
					// Preset 24833 sets State to 24577 and sets Data itself, so this branch needs
					// no SetState or SetPayload call before Prefix reads target.Data.Length.
					target.ExecuteOpcode(24833);
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510845, 'd', 8), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Û', 278921671), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510885, 'w', 3), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(EscapingWriter), 8, 1094129076), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('?', 0, 1485171268, typeof(ClientSession)), false, target.Data.Length);
					target.Padding = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.EPOPS), 6, 1094128967), false, 0);
					break;
				case 12:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(StringResolver.DecodeString(11L, null, 994136512, 3), false, 0));
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0010', 278921585), false, target.Data.Length);
					target.Suffix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 7, 675225830), false, target.Data.Length);
					target.Tag = ParseHex(StringResolver.DecodeString(3L, null, 994136577, 7), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510700, '1', 7), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '£', 278921783), false, target.Data.Length);
					break;
				case 13:
					target.ExecuteOpcode(24834);
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510742, '~', 2), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'þ', 278921842), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510551, '?', 6), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DummyAggregate), 5, 1094128923), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('\u008B', 4, 1485171347, typeof(EventForwarder2)), false, target.Data.Length);
					target.Padding = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(IComposite), 3, 1094129368), false, 0);
					break;
				case 14:
					target.ExecuteOpcode(24832);
					target.SetState(24577);
					target.SetPayload(ParseHex(StringResolver.DecodeString(4L, null, 994136651, 0), false, 0));
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ö', 278921592), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510946, '"', 7), false, target.Data.Length);
					target.Tag = ParseHex(StringResolver.DecodeString(5L, null, 994136711, 1), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510616, 'Ú', 2), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '³', 278921914), false, target.Data.Length);
					break;
				case 0:
					target.ExecuteOpcode(24835);
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512471, '*', 8), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'õ', 278921982), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512535, '\u0008', 7), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeString), 1, 1094129291), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('%', 1, 1485171419, typeof(nsoftware.IPWorks.DefaultEPOPEvents)), false, target.Data.Length);
					target.Padding = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream), 7, 1094129224), false, 0);
					break;
				case 1:
					target.ExecuteOpcode(24836);
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675225833), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(7L, null, 994136773, 4), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675226446), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Å', 278922039), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512341, 'â', 0), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0013', 278922068), false, 0);
					break;
				case 2:
					target.ExecuteOpcode(24837);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(0, 333546160, 'ï'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(2, 851926243, '\0'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(5, 333546815, '£'), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(StringResolver.DecodeString(10L, null, 994136926, 2), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 0, 675226580), false, target.Data.Length);
					target.Padding = ParseHex(StringResolver.DecodeString(11L, null, 994137048, 2), false, 0);
					break;
				case 15:
					// State 24578 is set before the exponent setters so that each of them rebuilds
					// Data; ExecuteOpcode(24832) in between leaves State alone. After
					// SetRemainder, Data is built from 113, 9, 0 and 0, and Prefix and the arrays
					// after it are padded to that length.
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					target.SetBlockIndex(113);
					target.SetBlockCount(9);
					target.SetLastIndex(0);
					target.SetRemainder(0);
					target.Prefix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(9, 1116052720, 4), false, target.Data.Length);
					target.Suffix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442326, 29, 3, 4L), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116052757, 0), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringAlternate(4, 333546936, '"'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringFromTable(1, 851926142, 'æ'), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546586, '\u0005'), false, 0);
					break;
				case 16:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					target.SetBlockIndex(113);
					target.SetBlockCount(9);
					target.SetLastIndex(0);
					target.SetRemainder(0);
					target.Prefix = ParseHex(DaemonDataSourceFactory.ResolveName('Û', 5, 1485171984, typeof(DesDecryptor)), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.AlterColumnAction), 3, 1094129255), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('\u008D', 0, 1485172086, typeof(nsoftware.IPWorksEncrypt.ESMIME)), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(15, 1116052787, 1), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442359, 10, 1, 3L), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(14, 1116052823, 4), false, 0);
					break;
				case 17:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					// Same route as curve 15, with exponents 131, 2, 3 and 8. All four are
					// non-negative, so none of the setters skips its value.
					target.SetBlockIndex(131);
					target.SetBlockCount(2);
					target.SetLastIndex(3);
					target.SetRemainder(8);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '"', 278922120), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512432, 'Q', 6), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '>', 278922215), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(DaemonDataSourceFactory.ResolveName('Ú', 1, 1485172054, typeof(ProtocolSession2)), false, target.Data.Length);
					target.Nonce = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.FunctionResolver), 7, 1094129212), false, target.Data.Length);
					target.Padding = ParseHex(DaemonDataSourceFactory.ResolveName('ë', 5, 1485172137, typeof(SocketTransfer)), false, 0);
					break;
				case 18:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					target.SetBlockIndex(131);
					target.SetBlockCount(2);
					target.SetLastIndex(3);
					target.SetRemainder(8);
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 3, 675226205), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(0L, null, 994137064, 5), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 3, 675226232), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '7', 278922205), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512239, '2', 2), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u008A', 278922297), false, 0);
					break;
				case 19:
					// Preset 24838 sets State to 24578 and parses Data through SetPayload, which
					// also extracts the exponents. Any later exponent setter call on this instance
					// therefore rebuilds Data from those extracted values.
					target.ExecuteOpcode(24838);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546607, 'd'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(6, 333546606, 'ø'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546527, '\u00A0'), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(StringResolver.DecodeString(3L, null, 994137101, 7), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675226240), false, target.Data.Length);
					break;
				case 20:
					target.ExecuteOpcode(24838);
					target.Prefix = ParseHex(StringResolver.DecodeString(7L, null, 994137177, 6), false, target.Data.Length);
					target.Suffix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 5, 675226284), false, target.Data.Length);
					target.Tag = ParseHex(StringResolver.DecodeString(5L, null, 994137192, 4), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512299, 's', 2), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '9', 278922344), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991512068, '\u0096', 0), false, 0);
					break;
				case 21:
					target.ExecuteOpcode(24838);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(8, 333546592, '·'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(1, 333546532, '\u0015'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringFromTable(4, 851926035, '8'), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675226339), false, target.Data.Length);
					target.Nonce = ParseHex(StringResolver.DecodeString(9L, null, 994137309, 6), false, target.Data.Length);
					target.Padding = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675233073), false, 0);
					break;
				case 22:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					// Exponents 193, 15, 0 and 0; curve 23 repeats them with different parameter
					// strings.
					target.SetBlockIndex(193);
					target.SetBlockCount(15);
					target.SetLastIndex(0);
					target.SetRemainder(0);
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442384, 29, 7, 7L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(4, 1116052833, 7), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442409, 2, 5, 14L), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(5, 851919823, 'Ò'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546737, '('), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringFromTable(7, 851919862, '÷'), false, 0);
					break;
				case 23:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					target.SetBlockIndex(193);
					target.SetBlockCount(15);
					target.SetLastIndex(0);
					target.SetRemainder(0);
					target.Prefix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ENDSWITH), 6, 1094129624), false, target.Data.Length);
					target.Suffix = ParseHex(DaemonDataSourceFactory.ResolveName('Å', 2, 1485172101, typeof(KeyScheduleEntry.ႷႭႳ)), false, target.Data.Length);
					target.Tag = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.sin), 7, 1094129638), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442468, 17, 5, 5L), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116052915, 0), false, target.Data.Length);
					target.Padding = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442558, 18, 8, 15L), false, 0);
					break;
				case 24:
					target.ExecuteOpcode(24839);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, ')', 278921591), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(5, 333546605, 's'), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '`', 278922304), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(DaemonDataSourceFactory.ResolveName('\u008D', 8, 1485172164, typeof(TreeNode5)), false, target.Data.Length);
					target.Nonce = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock7), 6, 1094129586), false, target.Data.Length);
					break;
				case 25:
					target.ExecuteOpcode(24839);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(7, 333546607, 'Í'), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedShortArithmeticOperation), 5, 1094129520), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('\u000F', 5, 1485171837, typeof(StreamDecoder)), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(8, 1116052051, 8), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442569, 21, 2, 15L), false, target.Data.Length);
					target.Padding = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(4, 1116052126, 2), false, 0);
					break;
				case 26:
					target.SetState(24578);
					target.ExecuteOpcode(24832);
					// Exponents 239, 158, 0 and 0, with Kind 4 instead of the 2 used by the other
					// setter-built curves.
					target.SetBlockIndex(239);
					target.SetBlockCount(158);
					target.SetLastIndex(0);
					target.SetRemainder(0);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'v', 278921592), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(6, 333546606, '#'), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0080', 278922478), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(DaemonDataSourceFactory.ResolveName('Å', 8, 1485172523, typeof(NameParts)), false, target.Data.Length);
					target.Nonce = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(SegmentHolder), 2, 1094133967), false, target.Data.Length);
					break;
				case 27:
					target.ExecuteOpcode(24840);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0097', 278921586), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(6, 333546606, '¨'), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('\u0002', 7, 1485172546, typeof(ThrottledStream)), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116052244, 8), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442815, 9, 0, 10L), false, target.Data.Length);
					break;
				case 28:
					target.ExecuteOpcode(24840);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(8, 333546592, '\u008F'), false, target.Data.Length);
					target.Suffix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442850, 26, 8, 6L), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116052295, 4), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringAlternate(5, 333547413, '.'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringFromTable(8, 851919594, '\u001E'), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringAlternate(0, 333547103, '\u0016'), false, 0);
					break;
				case 29:
					target.ExecuteOpcode(24841);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u009F', 278921591), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(2, 333546602, '\\'), false, target.Data.Length);
					target.Tag = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionEntry3), 7, 1094133897), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(ReturnValueCommand.DecodeTableEntry(1079442960, 13, 5, 5L), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116052404, 2), false, target.Data.Length);
					break;
				case 30:
					target.ExecuteOpcode(24841);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(0, 333546600, 'ä'), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(2, 1116051527, 4), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079443166, 3, 2, 3L), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(5, 851919473, 'Ç'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(6, 333547116, '\u0093'), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringFromTable(6, 851919259, '\u00AD'), false, 0);
					break;
				case 31:
					target.ExecuteOpcode(24842);
					target.Prefix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '?', 278921589), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringAlternate(1, 333546601, '\u0096'), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('O', 4, 1485172299, typeof(MelmeTro.Formatters.tsvescape)), false, 0);
					target.Kind = 4;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(15, 1116051064, 6), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079439523, 17, 3, 9L), false, target.Data.Length);
					break;
				case 32:
					target.ExecuteOpcode(24842);
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(5, 333546605, '6'), false, target.Data.Length);
					target.Suffix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079439749, 8, 6, 9L), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(13, 1116051276, 2), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringAlternate(4, 333548335, '\u0005'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringFromTable(7, 851920191, '\u0082'), false, target.Data.Length);
					target.Padding = ParseHex(ResponseParser.DecodeStringAlternate(7, 333548121, 'à'), false, 0);
					break;
				case 33:
				case 34:
				case 35:
				case 36:
				case 37:
				case 38:
				case 39:
				case 40:
				case 41:
				case 42:
				case 43:
				case 44:
				case 45:
				case 46:
				case 47:
				case 48:
				case 49:
				case 50:
				case 51:
				case 52:
				case 53:
				case 54:
				case 55:
				case 56:
				case 57:
					// Curves 33 to 57 have identifiers in GetOidBytes but no parameters here. The
					// CryptographicException is thrown before any field of target changes, but
					// after InitializeState has already updated the holder.
					throw new CryptographicException(StringResolver.DecodeString(10L, null, 994136286, 0));
				case 58:
					// Here SetState comes before ExecuteOpcode(24832). That preset changes only
					// Stage, so the result matches curves 3 to 14.
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(DaemonDataSourceFactory.ResolveName('i', 8, 1485168652, typeof(execmodel.PushedCriteria)), false, 0));
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991510949, '\u000B', 0), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.IESSHReverseTunnelEvents), 4, 1094134646), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('\u0096', 2, 1485168797, typeof(Community.CsharpSqlite.Sqlite3.AggInfo_func)), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(15, 1116050709, 7), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079440209, 9, 7, 5L), false, target.Data.Length);
					break;
				case 59:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079440289, 9, 4, 9L), false, 0));
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079440405, 15, 6, 15L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(2, 1116050893, 8), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079440538, 1, 2, 13L), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(0, 851921698, '9'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(3, 333548548, '\u0013'), false, target.Data.Length);
					break;
				case 60:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ResponseParser.DecodeStringAlternate(5, 333548751, 'o'), false, 0));
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(5, 333548684, 'K'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(2, 851921661, 'ã'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(3, 333549391, 'û'), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(8, 851921706, 'b'), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 5, 675232095), false, target.Data.Length);
					break;
				case 61:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675232157), false, 0));
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 7, 675232195), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(8L, null, 994093624, 4), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 8, 675231755), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'è', 278923823), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991518607, 'Í', 4), false, target.Data.Length);
					break;
				case 62:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079440301, 24, 8, 7L), false, 0));
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079440404, 4, 7, 5L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(2, 1116050885, 0), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079440540, 8, 4, 15L), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(0, 851921698, '§'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(8, 333548559, '\u009E'), false, target.Data.Length);
					break;
				case 63:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 7, 675232158), false, 0));
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 3, 675232199), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(14L, null, 994093631, 3), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 2, 675231745), false, 0);
					target.Kind = 2;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¾', 278923812), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991518604, '*', 7), false, target.Data.Length);
					break;
				case 64:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079440830, 1, 4, 10L), false, 0));
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079441011, 14, 7, 15L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116049435, 5), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079441055, 7, 0, 4L), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(2, 851921126, '³'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(5, 333549062, 'Ú'), false, target.Data.Length);
					break;
				case 65:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079440830, 16, 4, 1L), false, 0));
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(7, 333549097, '\u0090'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(2, 851920922, 'O'), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079441053, 16, 2, 12L), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(StringResolver.DecodeString(8L, null, 994094095, 6), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 7, 675232509), false, target.Data.Length);
					break;
				case 66:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 4, 675231025), false, 0));
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 5, 675231045), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(10L, null, 994094269, 5), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 4, 675231192), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '®', 278924780), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991518064, '!', 3), false, target.Data.Length);
					break;
				case 67:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675231027), false, 0));
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991517856, '[', 4), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u000E', 278924811), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675231194), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessOrEqualLessOrEqual), 8, 1094132383), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('6', 7, 1485169700, typeof(NativeApi.InitializeModuleDelegate)), false, target.Data.Length);
					break;
				case 68:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(DaemonDataSourceFactory.ResolveName('\u0017', 1, 1485170451, typeof(AesManagedCipher)), false, 0));
					target.Prefix = ParseHex(DaemonDataSourceFactory.ResolveName('³', 4, 1485170277, typeof(MelmeTro.Formatters.current_date)), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ECertMgr), 5, 1094132480), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('\u000E', 5, 1485170337, typeof(MelmeTro.core.PreEvalModifier)), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116057268, 8), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079429475, 11, 8, 7L), false, target.Data.Length);
					break;
				case 69:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(DaemonDataSourceFactory.ResolveName('-', 1, 1485170451, typeof(EvdeFen.Sql.SqlConditionExists)), false, 0));
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079429538, 13, 4, 6L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116057381, 2), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('Í', 6, 1485170338, typeof(CompositeFilter)), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(6, 851922245, 'k'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(6, 333550543, 'Þ'), false, target.Data.Length);
					break;
				case 70:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ResponseParser.DecodeStringAlternate(6, 333550519, 'n'), false, 0));
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(6, 333550104, '}'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(0, 851922168, 'ã'), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(1, 333550240, '¯'), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(StringResolver.DecodeString(3L, null, 994095093, 8), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 7, 675223844), false, target.Data.Length);
					break;
				case 71:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ResponseParser.DecodeStringAlternate(3, 333550514, '<'), false, 0));
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675223651), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(5L, null, 994091334, 3), false, target.Data.Length);
					target.Tag = ParseHex(ResponseParser.DecodeStringAlternate(6, 333550247, ' '), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ª', 278935393), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991521780, '¸', 3), false, target.Data.Length);
					break;
				case 72:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991521615, 'U', 7), false, 0));
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991521176, 'å', 6), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ù', 278935969), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991520908, 'í', 5), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Expr._x), 1, 1094133607), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('\u00AD', 4, 1485176246, typeof(Community.CsharpSqlite.Sqlite3.VdbeOp)), false, target.Data.Length);
					break;
				case 73:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991521610, '\u009B', 2), false, 0));
					target.Prefix = ParseHex(DaemonDataSourceFactory.ResolveName('}', 8, 1485176277, typeof(execmodel.BaseValue.FloatOperand)), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(FrameParser), 3, 1094137991), false, target.Data.Length);
					target.Tag = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991520897, 'ß', 8), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(2, 1116060486, 1), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079433904, 9, 6, 1L), false, target.Data.Length);
					break;
				case 74:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079433953, 23, 8, 15L), false, 0));
					target.Prefix = ParseHex(ReturnValueCommand.DecodeTableEntry(1079434058, 11, 6, 12L), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(7, 1116060592, 2), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079434152, 6, 7, 5L), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(ResponseParser.DecodeStringFromTable(2, 851932937, '\u008E'), false, target.Data.Length);
					target.Nonce = ParseHex(ResponseParser.DecodeStringAlternate(2, 333551896, 'Ñ'), false, target.Data.Length);
					break;
				case 75:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(ReturnValueCommand.DecodeTableEntry(1079433962, 31, 3, 5L), false, 0));
					target.Prefix = ParseHex(ResponseParser.DecodeStringAlternate(0, 333552106, '´'), false, target.Data.Length);
					target.Suffix = ParseHex(ResponseParser.DecodeStringFromTable(7, 851932676, '¢'), false, target.Data.Length);
					target.Tag = ParseHex(ReturnValueCommand.DecodeTableEntry(1079434155, 10, 4, 12L), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(StringResolver.DecodeString(14L, null, 994092205, 7), false, target.Data.Length);
					target.Nonce = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675222658), false, target.Data.Length);
					break;
				case 76:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 8, 675223359), false, 0));
					target.Prefix = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 8, 675223509), false, target.Data.Length);
					target.Suffix = ParseHex(StringResolver.DecodeString(11L, null, 994092322, 3), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675223155), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'v', 278937258), false, target.Data.Length);
					target.Nonce = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991519453, '\u0013', 6), false, target.Data.Length);
					break;
				case 77:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 0, 675223351), false, 0));
					target.Prefix = ParseHex(MelmeTro.Formatters.toitalic.Ⴃ(991519327, '¦', 3), false, target.Data.Length);
					target.Suffix = ParseHex(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '|', 278929843), false, target.Data.Length);
					target.Tag = ParseHex(nsoftware.IPWorks.ECertMgr.Ⴍ(curve, 1, 675223152), false, 0);
					target.Kind = 1;
					target.Salt = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.PagerSavepoint), 1, 1094138425), false, target.Data.Length);
					target.Nonce = ParseHex(DaemonDataSourceFactory.ResolveName('\u001B', 0, 1485173021, typeof(CompressingStream)), false, target.Data.Length);
					break;
				case 78:
					target.SetState(24577);
					target.ExecuteOpcode(24832);
					target.SetPayload(ParseHex(DaemonDataSourceFactory.ResolveName('\u0096', 4, 1485173148, typeof(nsoftware.IPWorks.IENetCodeEvents)), false, 0));
					target.Prefix = ParseHex(DaemonDataSourceFactory.ResolveName('^', 2, 1485173209, typeof(RecordEncoder)), false, target.Data.Length);
					target.Suffix = ParseHex(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.trim2), 0, 1094138813), false, target.Data.Length);
					target.Tag = ParseHex(DaemonDataSourceFactory.ResolveName('Ñ', 7, 1485172753, typeof(SChannelSession)), false, 0);
					// This is the only branch that sets Kind to 8.
					target.Kind = 8;
					target.Salt = ParseHex(MelmeTro.core.ConnectionOption.DecodeString(curve, 1116059185, 6), false, target.Data.Length);
					target.Nonce = ParseHex(ReturnValueCommand.DecodeTableEntry(1079434924, 21, 5, 11L), false, target.Data.Length);
					break;
				default:
					// Unknown numbers, including negative ones and 79 or above, land here. Stage
					// becomes 24832, State 24576, and Data an empty array with all exponents
					// reset. Prefix, Suffix, Tag, Salt, Nonce, Padding and Kind keep their
					// previous values, and IsValid returns false afterwards.
					target.ExecuteOpcode(24832);
					target.SetState(24576);
					target.SetPayload(EmptyPayload);
					break;
			}
		}

		/**
		 * Converts a hex string to bytes, left-padding with zeros up to the given size.
		 */
		public static byte[] ParseHex(string hex, bool flag, int size) {
			// index is shared by the zero-fill loop and the copy loop. After zero-filling it
			// points at the first byte after the zeros; otherwise it stays 0. A null hex throws at
			// hex.Length.
			int index = 0;
			// An odd-length string gets a leading '0' so that every byte comes from two
			// characters; "abc" becomes "0abc".
			if ((hex.Length & 1) != 0) {
				hex = "0" + hex;
			}
			// count is the number of bytes the text encodes once any leading '0' has been added.
			int count = hex.Length >> 1;
			byte[] result;
			// Zero-filling happens only when size is greater than count. For example, "abc" with
			// size 4 gives count 2 and two leading zero bytes, then 0x0A and 0xBC at indexes 2 and
			// 3. With size 0 or 1 the result is just those two bytes. An empty string with size 0
			// gives an empty array, and with size 3 it gives three zero bytes.
			if (size > count) {
				result = new byte[size];
				for (index = 0; index < size - count; index++) {
					result[index] = 0;
				}
			} else {
				// index is still 0 here, so the bytes fill the array from the start and the result
				// is exactly count bytes long.
				result = new byte[count];
			}
			// Each two-character slice is converted by ByteConverter.ParseHexLong and cast to a
			// byte, filling the array from index onward up to its last byte.
			for (int offset = 0; offset < hex.Length; offset += 2) {
				result[index++] = (byte)ByteConverter.ParseHexLong(MelmeTro.core.j2cs.Converter.GetSubstring(hex, offset, 2));
			}
			return result;
		}

		static CryptoContext() {
			// Runs first, before EmptyPayload is set and before any of the string resolvers called
			// below and by the instance constructors.
			QueryNormalizer2.RegisterResourceResolver();
			EmptyPayload = new byte[0];
			// Each of the three instances goes through the eight-argument constructor, so each
			// also runs the default field setup and stays at Stage and State 24576. No curve is
			// loaded into any of them here.
			Primary = new CryptoContext(
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(MelmeTro.core.ConnectionOption.DecodeString(14, 1116045526, 3))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(MelmeTro.Formatters.toitalic.Ⴃ(991512476, 'O', 3))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'o', 278921976))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecondaryRouter), 2, 1094129288))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(DaemonDataSourceFactory.ResolveName('\u009F', 3, 1485171417, typeof(StringMatcher3)))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(MelmeTro.Formatters.toitalic.Ⴃ(991512531, '\u0011', 3))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(TDS.Core.TDS_Token.DecodeCachedString(typeof(EncodingAwareValueReader), 8, 1094129223))),
				nsoftware.IPWorks.ECertMgr.Ⴍ(4, 8, 675223284));
			Secondary = new CryptoContext(
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(MelmeTro.core.ConnectionOption.DecodeString(10, 1116045590, 6))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675225836))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 8, 675223272))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675221832))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675221934))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675226446))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 7, 675221518))),
				StringResolver.DecodeString(1L, null, 994092485, 6));
			Tertiary = new CryptoContext(
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(11L, null, 994092529, 6))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(2L, null, 994092655, 1))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(1L, null, 994092772, 1))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(0L, null, 994092902, 4))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(1L, null, 994097181, 4))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(11L, null, 994097299, 3))),
				ByteConverter.XorBytesWithKey(8, ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(12L, null, 994097420, 3))),
				nsoftware.IPWorks.ECertMgr.Ⴍ(6, 5, 675221593));
			// The identifier arrays are filled last. Until this point every one of them is null,
			// so a GetOidBytes call made while the three instances above were being built would
			// return null.
			CharTwoCurve0Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 1};
			CharTwoCurve1Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 2};
			CharTwoCurve2Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 3};
			CharTwoCurve3Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 4};
			CharTwoCurve4Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 5};
			CharTwoCurve5Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 6};
			CharTwoCurve6Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 7};
			CharTwoCurve7Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 8};
			CharTwoCurve8Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 9};
			CharTwoCurve9Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 10};
			CharTwoCurve10Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 11};
			CharTwoCurve11Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 12};
			CharTwoCurve12Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 13};
			CharTwoCurve13Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 14};
			CharTwoCurve14Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 15};
			CharTwoCurve15Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 16};
			CharTwoCurve16Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 17};
			CharTwoCurve17Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 18};
			CharTwoCurve18Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 19};
			CharTwoCurve19Oid = new byte[] {42, 134, 72, 206, 61, 3, 0, 20};
			PrimeCurve1Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 1};
			PrimeCurve2Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 2};
			PrimeCurve3Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 3};
			PrimeCurve4Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 4};
			PrimeCurve5Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 5};
			PrimeCurve6Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 6};
			PrimeCurve7Oid = new byte[] {42, 134, 72, 206, 61, 3, 1, 7};
			SecpCurve6Oid = new byte[] {43, 129, 4, 0, 6};
			SecpCurve7Oid = new byte[] {43, 129, 4, 0, 7};
			SecpCurve28Oid = new byte[] {43, 129, 4, 0, 28};
			SecpCurve29Oid = new byte[] {43, 129, 4, 0, 29};
			SecpCurve9Oid = new byte[] {43, 129, 4, 0, 9};
			SecpCurve8Oid = new byte[] {43, 129, 4, 0, 8};
			SecpCurve30Oid = new byte[] {43, 129, 4, 0, 30};
			SecpCurve31Oid = new byte[] {43, 129, 4, 0, 31};
			// PrimeCurve1AltOid and, further down, PrimeCurve7AltOid are separate arrays holding
			// the same bytes as PrimeCurve1Oid and PrimeCurve7Oid. GetOidBytes returns the Alt
			// arrays, for 11 and 0.
			PrimeCurve1AltOid = new byte[] {42, 134, 72, 206, 61, 3, 1, 1};
			SecpCurve32Oid = new byte[] {43, 129, 4, 0, 32};
			SecpCurve33Oid = new byte[] {43, 129, 4, 0, 33};
			SecpCurve10Oid = new byte[] {43, 129, 4, 0, 10};
			PrimeCurve7AltOid = new byte[] {42, 134, 72, 206, 61, 3, 1, 7};
			SecpCurve34Oid = new byte[] {43, 129, 4, 0, 34};
			SecpCurve35Oid = new byte[] {43, 129, 4, 0, 35};
			SecpCurve4Oid = new byte[] {43, 129, 4, 0, 4};
			SecpCurve5Oid = new byte[] {43, 129, 4, 0, 5};
			SecpCurve22Oid = new byte[] {43, 129, 4, 0, 22};
			SecpCurve23Oid = new byte[] {43, 129, 4, 0, 23};
			SecpCurve1Oid = new byte[] {43, 129, 4, 0, 1};
			SecpCurve2Oid = new byte[] {43, 129, 4, 0, 2};
			SecpCurve15Oid = new byte[] {43, 129, 4, 0, 15};
			SecpCurve24Oid = new byte[] {43, 129, 4, 0, 24};
			SecpCurve25Oid = new byte[] {43, 129, 4, 0, 25};
			SecpCurve26Oid = new byte[] {43, 129, 4, 0, 26};
			SecpCurve27Oid = new byte[] {43, 129, 4, 0, 27};
			SecpCurve3Oid = new byte[] {43, 129, 4, 0, 3};
			SecpCurve16Oid = new byte[] {43, 129, 4, 0, 16};
			SecpCurve17Oid = new byte[] {43, 129, 4, 0, 17};
			SecpCurve36Oid = new byte[] {43, 129, 4, 0, 36};
			SecpCurve37Oid = new byte[] {43, 129, 4, 0, 37};
			SecpCurve38Oid = new byte[] {43, 129, 4, 0, 38};
			SecpCurve39Oid = new byte[] {43, 129, 4, 0, 39};
			SectCurve35Part0Oid = new byte[] {42, 133, 3, 2, 2, 35, 0};
			SectCurve35Part1Oid = new byte[] {42, 133, 3, 2, 2, 35, 1};
			SectCurve35Part2Oid = new byte[] {42, 133, 3, 2, 2, 35, 2};
			SectCurve35Part3Oid = new byte[] {42, 133, 3, 2, 2, 35, 3};
			SectCurve36Part0Oid = new byte[] {42, 133, 3, 2, 2, 36, 0};
			SectCurve36Part1Oid = new byte[] {42, 133, 3, 2, 2, 36, 1};
			BrainpoolCurve1Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 1};
			BrainpoolCurve2Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 2};
			BrainpoolCurve3Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 3};
			BrainpoolCurve4Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 4};
			BrainpoolCurve5Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 5};
			BrainpoolCurve6Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 6};
			BrainpoolCurve7Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 7};
			BrainpoolCurve8Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 8};
			BrainpoolCurve9Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 9};
			BrainpoolCurve10Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 10};
			BrainpoolCurve11Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 11};
			BrainpoolCurve12Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 12};
			BrainpoolCurve13Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 13};
			BrainpoolCurve14Oid = new byte[] {43, 36, 3, 3, 2, 8, 1, 1, 14};
			// VendorOid is the only eleven-byte array, and GetOidBytes returns it for curve 78.
			VendorOid = new byte[] {1, 3, 6, 1, 4, 1, 30, 29, 1, 5, 1};
		}
	}
}

/*
 * Declares value types that mirror native memory through raw pointers, pointer-sized handles and
 * nested records, plus RasBase subclasses that describe flat byte buffers as static field offsets.
 * Each subclass's static constructor chains its offsets so that every field starts where the
 * previous one ends: 4 bytes for an int, PTR_SIZE for a pointer, or a length plus TERM for a fixed
 * text area. Size returns the last offset as the buffer length, and posStructSize returns 0, the
 * offset of the first field. Two layouts choose their Size by comparing osPlatform with Win32NT.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.ComponentModel;

namespace DataAccess {
	/// <summary>
	/// Structs default to sequential layout, so field order and field types define the memory
	/// image, and reordering or resizing a field moves every later field.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct PackedHeader {
		internal byte Flags1;

		internal byte Flags2;

		internal short Reserved;

		internal int Length;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct DeviceListHeader {
		public int Count;

		public uint Reserved1;

		public uint Reserved2;

		public uint Reserved3;

		public unsafe void* DeviceList;
	}

	internal struct ConnectionEntry {
		public int Index;

		public unsafe byte* NamePointer;

		public uint Size;

		public unsafe PhonebookEntry* NextNode;

		public unsafe void* DataPointer;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct StatusRecord {
		public unsafe byte* Buffer;

		public bool IsEnabled;

		public HandleRecord Detail;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct PhonebookEntry {
		public uint Id;

		public HandleRecord Primary;

		public ChainLink Secondary;

		public HandleRecord Tertiary;

		public Dimensions Left;

		public Dimensions Right;

		public HandleRecord Parent;

		public ProfileNode Config;

		public TimedRecord First;

		public TimedRecord Second;

		public uint Mask;

		public unsafe StatusRecord* Owner;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ProfileNode {
		public ChainLink Label;

		public TimedRecord Value;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct DialerState {
		public int Code;

		public HandleRecord Target;

		public ProfileNode Options;

		public int Level;

		public unsafe void* Context;
	}

	internal struct IntPair {
		public int Width;

		public int Height;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ChainLink {
		public unsafe byte* Title;

		public HandleRecord Link;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct TimedRecord {
		public int Kind;

		public unsafe byte* Source;

		public int Stamp;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct HandleRecord {
		public int Tag;

		/// <summary>
		/// nint has the width of a native pointer, so HandleRecord, and every struct that embeds
		/// it, changes size between 32-bit and 64-bit processes.
		/// </summary>
		public nint Handle;
	}

	internal struct ProcessTable {
		public int Version;

		public int Flags;

		public unsafe ConnectionEntry* Head;

		public ChainLink Info;

		public unsafe void* Cookie;

		public int Limit;

		public unsafe ConnectionEntry** Table;

		public int Total;

		public unsafe void** Slots;

		public int Used;

		public unsafe void* Storage;

		public int Capacity;

		public unsafe void* Mutex;

		public int Offset;

		public int Extra;
	}

	internal struct SessionInfo {
		public int Begin;

		public int End;

		public nint Cursor;

		public ByteArrayBridge.CipherWorker Range;

		public nint Span;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct Dimensions {
		public uint Horizontal;

		public uint Vertical;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct LayoutMetrics {
		public int PaddingLeft;

		public int PaddingTop;

		public int PaddingRight;

		public int PaddingBottom;

		public int Padding;

		public int Spacing;

		public int Margin;

		public nint MinWidth;

		public nint MaxWidth;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class DeviceTypeStruct : RasBase {
		internal static int NameOffset;

		internal static int TypeOffset;

		internal static int ServerOffset;

		internal static int UserOffset;

		internal static int DeviceNameOffset;

		internal static int TotalSize;

		/// <summary>
		/// Size comes from the offsets computed by the static constructor, not from the managed
		/// size of this class.
		/// </summary>
		protected override int Size {
			get {
				int result = TotalSize;
				return result;
			}
		}

		protected override int posStructSize {
			get {
				int result = NameOffset;
				return result;
			}
		}

		public DeviceTypeStruct() {
		}

		public override int dwSize {
			get {
				int result = base.dwSize;
				return result;
			}
		}

		/// <summary>
		/// Three 4-byte fields sit at 0, 4 and 8, so UserOffset is 12. A text area of
		/// RAS_MaxDeviceType + TERM bytes starts there and ends at DeviceNameOffset, and a second
		/// area of RAS_MaxDeviceName + TERM bytes ends at TotalSize.
		/// </summary>
		static DeviceTypeStruct() {
			NameOffset = 0;
			TypeOffset = NameOffset + 4;
			ServerOffset = TypeOffset + 4;
			UserOffset = ServerOffset + 4;
			DeviceNameOffset = UserOffset + RAS_MaxDeviceType + TERM;
			TotalSize = DeviceNameOffset + RAS_MaxDeviceName + TERM;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class DialParamsStruct : RasBase {
		internal static int UserNameOffset;

		internal static int PasswordOffset;

		internal static int DomainOffset;

		internal static int UserNameLength;

		internal static int PasswordLength;

		internal static int DomainLength;

		/// <summary>
		/// DomainLength holds the end offset of the last text area, which makes it the whole buffer
		/// length.
		/// </summary>
		protected override int Size {
			get {
				int result = DomainLength;
				return result;
			}
		}

		protected override int posStructSize {
			get {
				int result = UserNameOffset;
				return result;
			}
		}

		public DialParamsStruct() {
		}

		public override int dwSize {
			get {
				int result = base.dwSize;
				return result;
			}
		}

		/// <summary>
		/// Two 4-byte fields sit at 0 and 4. Three text areas then follow back to back from offset
		/// 8, sized UNLEN + TERM, PWLEN + TERM and DNLEN + TERM, and each ...Length value marks
		/// where one area ends and the next begins.
		/// </summary>
		static DialParamsStruct() {
			UserNameOffset = 0;
			PasswordOffset = UserNameOffset + 4;
			DomainOffset = PasswordOffset + 4;
			UserNameLength = DomainOffset + UNLEN + TERM;
			PasswordLength = UserNameLength + PWLEN + TERM;
			DomainLength = PasswordLength + DNLEN + TERM;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class PathStruct : RasBase {
		internal static int PathOffset;

		internal static int PathStart;

		internal static int PathEnd;

		internal static int PathLimit;

		protected override int Size {
			get {
				int result = PathLimit;
				return result;
			}
		}

		protected override int posStructSize {
			get {
				int result = PathOffset;
				return result;
			}
		}

		public PathStruct() {
		}

		/// <summary>
		/// One 4-byte field sits at 0. Two text areas follow from offset 4, ending at PathEnd and
		/// PathLimit.
		/// </summary>
		static PathStruct() {
			PathOffset = 0;
			PathStart = PathOffset + 4;
			PathEnd = PathStart + RAS_MaxDeviceType + TERM;
			PathLimit = PathEnd + RAS_MaxDeviceName + TERM;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class ExtendedDialStruct : RasBase {
		internal static int BaseOffset;

		internal static int ModifierA;

		internal static int ModifierB;

		internal static int ModifierC;

		internal static int ModifierD;

		internal static int ModifierE;

		internal static int ModifierF;

		internal static int ModifierG;

		internal static int ModifierResult;

		protected override int Size {
			get {
				int result = ModifierResult;
				return result;
			}
		}

		protected override int posStructSize {
			get {
				int result = BaseOffset;
				return result;
			}
		}

		public ExtendedDialStruct() {
		}

		public override int dwSize {
			get {
				int result = base.dwSize;
				return result;
			}
		}

		/// <summary>
		/// With an 8-byte PTR_SIZE, the fields fall at A = 4, B = 8, C = 16 and D = 24. E equals D
		/// and so takes no space, F is 32, and G is 32 plus RasStructSize.TotalSize, which allows a
		/// block of that many bytes after F.
		/// </summary>
		static ExtendedDialStruct() {
			BaseOffset = 0;
			ModifierA = BaseOffset + 4;
			ModifierB = ModifierA + 4;
			ModifierC = ModifierB + PTR_SIZE;
			ModifierD = ModifierC + PTR_SIZE;
			ModifierE = ModifierD;
			ModifierF = ModifierE + PTR_SIZE;
			ModifierG = ModifierF + RasStructSize.TotalSize;
			// osPlatform is read once, when the type is first used, so the size stays fixed for
			// the process. On Win32NT the size reaches G; otherwise it stops at D, which drops the
			// last pointer and the embedded block.
			ModifierResult = (osPlatform == PlatformID.Win32NT) ? ModifierG : ModifierD;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class EntryStruct : RasBase {
		internal static int EntryOffset;

		internal static int EntryStart;

		internal static int EntryName;

		internal static int PhoneOffset;

		internal static int CallbackOffset;

		internal static int UserNameOffset2;

		internal static int PasswordOffset2;

		internal static int DomainOffset2;

		internal static int DomainEnd;

		internal static int ExtraOffset;

		internal static int ExtraEnd;

		internal static int ResultOffset;

		protected override int Size {
			get {
				int result = ResultOffset;
				return result;
			}
		}

		protected override int posStructSize {
			get {
				int result = EntryOffset;
				return result;
			}
		}

		public EntryStruct() {
		}

		public override int dwSize {
			get {
				int result = base.dwSize;
				return result;
			}
		}

		/// <summary>
		/// One 4-byte field sits at 0, and text areas for the entry name, phone, callback, user
		/// name, password and domain follow from offset 4. DomainEnd uses the same expression as
		/// DomainOffset2, so both hold the end of the domain area, and after it come a 4-byte field
		/// and a PTR_SIZE field.
		/// </summary>
		static EntryStruct() {
			EntryOffset = 0;
			EntryStart = EntryOffset + 4;
			EntryName = EntryStart + RAS_MaxEntryName + TERM;
			PhoneOffset = EntryName + RAS_MaxPhoneNumber + TERM;
			CallbackOffset = PhoneOffset + RAS_MaxCallbackNumber + TERM;
			UserNameOffset2 = CallbackOffset + UNLEN + TERM;
			PasswordOffset2 = UserNameOffset2 + PWLEN + TERM;
			DomainOffset2 = PasswordOffset2 + DNLEN + TERM;
			DomainEnd = PasswordOffset2 + DNLEN + TERM;
			ExtraOffset = DomainEnd + 4;
			ExtraEnd = ExtraOffset + PTR_SIZE;
			// On Win32NT the size includes the trailing 4-byte and pointer fields and ends at
			// ExtraEnd. On other platforms it stops at the end of the domain text.
			ResultOffset = (osPlatform == PlatformID.Win32NT) ? ExtraEnd : DomainOffset2;
		}
	}
}

/*
 * Defines the exception that AddressResolver throws when a host gives no usable address, with its
 * message taken from ReturnValueCommand.DecodeTableEntry. It also nests plain data holders that
 * have no behaviour of their own: a long, a parse state of buffers, flags and tokens, a long array
 * and a key/value pair.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class ConversionException : System.Exception
	{
		internal ConversionException() : base(ReturnValueCommand.DecodeTableEntry(1079389116, 19, 4, 15L))
		{
		}

		static ConversionException()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class LongState
		{
			internal long Value;

			internal LongState()
			{
			}
		}

		internal sealed class ParseState
		{
			internal int Count;
			internal char Delimiter;
			internal char Quote;
			internal MelmeTro.core.j2cs.ByteBuffer KeyBuffer;
			internal MelmeTro.core.j2cs.ByteBuffer ValueBuffer;
			internal MelmeTro.core.j2cs.ByteBuffer Buffer;
			internal MelmeTro.core.j2cs.ByteBuffer OutputBuffer;
			internal string Name;
			internal string Text;
			internal bool IsClosed;
			internal bool IsEnabled;
			internal bool IsStrict;
			internal string Path;
			internal ConnectionKey Mode;
			internal string Label;
			internal int Position;
			internal bool IsDirty;
			internal int Version;
			internal MelmeTro.core.j2cs.JavaVector<string> Tokens;

			internal ParseState()
			{
			}
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime reorder the fields, so these structs must not go where
		/// a fixed memory layout is expected, such as interop.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct LongBuffer
		{
			internal long[] Values;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct PairHolder
		{
			internal PackageRecord Key;
			internal BigNumber Value;
		}
	}
}

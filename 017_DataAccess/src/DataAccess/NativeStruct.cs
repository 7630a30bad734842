/*
 * Base for the layout classes: it tracks whether an instance owns its memory and turns native
 * pointers into NodeLayout or StringLayout views. Readers take an offset into this block and read
 * through ReadStruct. The pointer they get goes to a wrapper that returns null for a zero pointer
 * and otherwise a non-owned view.
 */
namespace DataAccess;

using System;
using System.ComponentModel;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal class NativeStruct : StructBase
{
	internal NativeString[] Entries;

	internal NativeStruct()
		: this(@public: true)
	{
	}

	protected bool owned = false;

	internal NativeStruct(bool @public)
		: base(force: false, docopy: true)
	{
		owned = @public;
	}

	internal NativeStruct(bool @public, nint ptr)
		: base(force: false, docopy: true, ptr)
	{
		owned = @public;
	}

	/// <summary>
	/// Only owned instances reach base disposal, so the views created with false by ReadNodeAt and
	/// ReadStringFieldAt skip it.
	/// </summary>
	public override void Dispose()
	{
		if (owned)
		{
			base.Dispose();
		}
	}

	protected NodeLayout ReadNode(int offset)
	{
		NativeStruct s = ReadNodeAt(ReadStruct(offset, NodeLayout.EntrySize));
		return s as NodeLayout;
	}

	protected NodeLayout ReadNodeAt(nint ptr)
	{
		object result;
		if (TDS.Core.TDS_ParamsFMt.IsSamePointer(ptr, IntPtr.Zero, 15, 2))
		{
			result = null;
		}
		else
		{
			result = new NodeLayout(@public: false, ptr);
		}
		return (NodeLayout)result;
	}

	protected StringLayout ReadStringField(int offset)
	{
		object s = ReadStringFieldAt(ReadStruct(offset, StringLayout.TotalSize));
		return s as StringLayout;
	}

	protected StringLayout ReadStringFieldAt(nint ptr)
	{
		object result;
		if (TDS.Core.TDS_ParamsFMt.IsSamePointer(ptr, IntPtr.Zero, 497, 508))
		{
			result = null;
		}
		else
		{
			result = new StringLayout(@public: false, ptr);
		}
		return (StringLayout)result;
	}
	static NativeStruct()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
	internal static decimal ToScaledDecimal(long value, int key, short check)
	{
		decimal result = default;
		// Converts only when check XOR key equals 85, for example key 80 with check 5; any other
		// pair returns zero.
		if ((check ^ key) - 85 == 0)
		{
			result = Convert.ToDecimal(value);
		}
		return result;
	}
}

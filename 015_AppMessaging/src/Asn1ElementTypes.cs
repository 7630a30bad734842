/*
 * Encodes and decodes ASN.1 primitive values (object identifiers, strings, times, octet and bit
 * strings) and collects child elements of constructed values, with each class fixing its universal
 * tag in the constructor. Writing passes the value and tag to an Asn1Writer, and reading converts
 * the already-collected binPayLoadArray into a typed field. ConstructedElement decodes its
 * children in a loop that can stop partway and pick up again on the next call. ByteArrayMapping
 * keeps two lookup tables of byte-array pairs, and FileRecord is a cloneable holder of nine fixed
 * values.
 */
using System;
using System.Globalization;
namespace App.Messaging
{
	internal class ObjectIdentifierElement : AlgorithmParams
	{
		public ObjectIdentifierElement()
		{
			tagNumber = 6;
		}

		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			mp_GMOASN1AbstractEncoder.SetIdentifier(Value, tagNumber);
		}

		protected internal override void Read()
		{
			Value = ObjectIdentifierStr(CreateSubIds());
		}

		/// <summary>
		/// Reads base-128 subidentifiers from the payload, where a set high bit means more bytes
		/// follow, and splits the first one into two arcs. For example, 2A 86 48 gives 42 and then
		/// (6&lt;&lt;7)+0x48 = 840, so the first arc becomes 42/40 = 1 and the second 42%40 = 2,
		/// which yields "1.2.840".
		/// </summary>
		private int[] CreateSubIds()
		{
			int num = 1;
			int[] array = new int[255];
			// An empty payload has no first subidentifier to split, so it is rejected here.
			if (lengthPos == 0)
			{
				throw new CodedException(446, "Error decoding.");
			}
			int num2 = 0;
			int num3 = lengthPos;
			while (num3 > 0)
			{
				int num4 = 0;
				int num5;
				do
				{
					num5 = (int)((long)binPayLoadArray[num2++] & 255L);
					// Throws if the top seven bits of the running value are already set, because
					// the next seven-bit shift would drop them.
					if ((num4 & 4261412864L) != 0L)
					{
						throw new CodedException(446, "Error decoding: subidentifier too loong.");
					}
					num4 = (num4 << 7) + (num5 & -129);
					num3--;
				}
				while ((num5 & 128) != 0);
				// Slot 0 is kept for the first arc, so at most 254 encoded subidentifiers fit.
				if (num == 255)
				{
					throw new CodedException(446, string.Concat(new object[]
					{
						"Error decoding: MaxObjID value (",
						255,
						") has been reached."
					}));
				}
				array[num++] = num4;
			}
			int[] array2 = new int[num];
			Array.Copy(array, 0, array2, 0, num);
			int num6 = array2[1];
			// Values of 80 or more can only belong to root arc 2, since arcs 0 and 1 allow only 40
			// second-level values.
			array2[0] = num6 < 80 ? num6 / 40 : 2;
			array2[1] = num6 < 80 ? num6 % 40 : num6 - 80;
			return array2;
		}

		private static string ObjectIdentifierStr(int[] mp_Int32Array)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			int num = mp_Int32Array.Length;
			for (int i = 0; i < num; i++)
			{
				// The mask prints each arc as an unsigned 32-bit number, so values that overflowed
				// into negative ints still print correctly.
				stringBuilder.Append(4294967295L & (long)mp_Int32Array[i]);
				if (i < num - 1)
				{
					stringBuilder.Append('.');
				}
			}
			return stringBuilder.ToString();
		}

		internal string Value;
	}
	internal sealed class PrintableStringElement : AlgorithmParams
	{
		public PrintableStringElement()
		{
			tagNumber = 19;
		}

		public PrintableStringElement(string mp_String)
		{
			tagNumber = 19;
			Text = mp_String;
		}

		/// <summary>
		/// Text is encoded as Latin-1, one byte per character, and Read decodes it the same way.
		/// </summary>
		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			byte[] mp_ByteArray = StringUtil2.GetLatin1Bytes(Text);
			mp_GMOASN1AbstractEncoder.SetPrimitive(mp_ByteArray, tagNumber);
		}

		protected internal override void Read()
		{
			Text = StringUtil2.ToLatin1String(binPayLoadArray);
		}

		internal string Text = "";
	}
	internal sealed class UtcTimeElement : AlgorithmParams
	{
		public UtcTimeElement()
		{
			tagNumber = 23;
			FillContent(false);
		}

		public UtcTimeElement(string mp_String)
		{
			tagNumber = 23;
			Time = mp_String;
			FillContent(false);
		}

		/// <summary>
		/// Four-digit-year text (15 characters) is stored as GeneralizedTime (tag 24), and the
		/// 13-character two-digit form stays UTCTime (tag 23).
		/// </summary>
		public void UpdateTime()
		{
			Time = GetNowTime();
			if (Time.Length == 13)
			{
				tagNumber = 23;
				return;
			}
			tagNumber = 24;
		}

		private static string GetNowTime()
		{
			string text = DateTime.UtcNow.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string text2 = DateTime.UtcNow.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			// From 2050 on, a two-digit year would be ambiguous in UTCTime, so the four-digit form
			// is used.
			if (DateTime.UtcNow.Year >= 2050)
			{
				return text2;
			}
			return text;
		}

		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			byte[] mp_ByteArray = StringUtil2.GetLatin1Bytes(Time);
			mp_GMOASN1AbstractEncoder.SetPrimitive(mp_ByteArray, tagNumber);
		}

		protected internal override void Read()
		{
			Time = StringUtil2.ToLatin1String(binPayLoadArray);
			// Keeps the tag that was actually read, so an element read as GeneralizedTime is
			// written back with tag 24.
			tagNumber = currentTag;
		}

		internal string Time = "";
	}
	internal class OctetStringElement : AlgorithmParams
	{
		public OctetStringElement()
		{
			tagNumber = 4;
		}

		public OctetStringElement(byte[] mp_ByteArray)
		{
			tagNumber = 4;
			binPayLoadArray = mp_ByteArray;
		}

		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			mp_GMOASN1AbstractEncoder.SetPrimitive(binPayLoadArray, tagNumber);
		}
	}
	/// <summary>
	/// Reuses the octet-string handling for raw bytes and changes only the tag.
	/// </summary>
	internal sealed class Ia5StringElement : OctetStringElement
	{
		public Ia5StringElement()
		{
			tagNumber = 22;
		}
	}
	internal sealed class Utf8StringElement : AlgorithmParams
	{
		public Utf8StringElement()
		{
			tagNumber = 12;
		}

		public Utf8StringElement(byte[] mp_ByteArray)
		{
			tagNumber = 12;
			binPayLoadArray = mp_ByteArray;
		}

		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			mp_GMOASN1AbstractEncoder.SetPrimitive(binPayLoadArray, tagNumber);
		}
	}
	internal sealed class BitStringElement : AlgorithmParams
	{
		public BitStringElement()
		{
			tagNumber = 3;
		}

		public BitStringElement(byte[] mp_ByteArray)
		{
			tagNumber = 3;
			binPayLoadArray = mp_ByteArray;
		}

		public override void Write(Asn1Writer mp_GMOASN1AbstractEncoder)
		{
			mp_GMOASN1AbstractEncoder.SetBitString(binPayLoadArray, tagNumber);
		}
	}
	internal abstract class ConstructedElement : AlgorithmParams
	{
		public ConstructedElement()
		{
			// 49 is the SET tag with the constructed bit set, and subclasses may change it.
			tagNumber = 49;
		}

		public abstract override void Write(Asn1Writer mp_GMOASN1AbstractEncoder);

		protected internal abstract AlgorithmParams CreateChild();

		public void AddChild(AlgorithmParams mp_intModASN1TypeRef)
		{
			Children.Add(mp_intModASN1TypeRef);
		}

		public int ChildCount()
		{
			return Children.Size();
		}

		public AlgorithmParams GetChild(int mp_Int32)
		{
			return (AlgorithmParams)Children.Get(mp_Int32);
		}

		/// <summary>
		/// Resumes the last child if it is still incomplete, otherwise creates a new one with
		/// CreateChild. If the input runs out mid-child, the loop returns the current offset with
		/// this element still incomplete, and the next call continues that same child.
		/// </summary>
		protected internal override int DecodeBody(byte[] mp_ByteArray, int mp_Int32)
		{
			while (!encodingCompleted)
			{
				int size = Children.Size();
				AlgorithmParams child;
				if (size > 0 && !GetChild(size - 1).encodingCompleted)
				{
					child = GetChild(size - 1);
				}
				else
				{
					child = CreateChild();
					Children.Add(child);
				}
				child.FillContent(false);
				mp_Int32 = child.UpdateContent(mp_ByteArray, mp_Int32);
				if (!child.encodingCompleted)
				{
					break;
				}
				child.ConfigureEncoding();
				// The child's tagPos plus lengthPos is added to this element's running byte count.
				mp_Int32 = CalcTotalLength(child.tagPos + child.lengthPos, mp_ByteArray, mp_Int32);
			}
			return mp_Int32;
		}

		/// <summary>
		/// For a definite length, decoding is complete once the summed child sizes reach lengthPos.
		/// For an indefinite length, it is complete when the next two bytes are the 00 00
		/// end-of-contents marker, and those two bytes are skipped.
		/// </summary>
		protected internal int CalcTotalLength(int tagpos, byte[] mp_ByteArray, int mp_Int32)
		{
			totalByteLength += tagpos;
			if (!isIndefiniteLength && totalByteLength >= lengthPos)
			{
				encodingCompleted = true;
			}
			else if (isIndefiniteLength && mp_ByteArray.Length > mp_Int32 + 1 && ByteAt(mp_ByteArray, mp_Int32) == 0 && ByteAt(mp_ByteArray, mp_Int32 + 1) == 0)
			{
				encodingCompleted = true;
				mp_Int32 += 2;
			}
			return mp_Int32;
		}

		private int totalByteLength;

		internal ObjectList Children = new ObjectList();
	}
	internal sealed class ByteArrayMapping
	{
		/// <summary>
		/// Linear scan over parallel lists that returns the value for the first matching key, or
		/// null if none matches. With duplicate keys, the earliest entry wins.
		/// </summary>
		private static byte[] SearchDictionary(byte[] byte_key, ObjectList bytearray_key, ObjectList bytearray_value)
		{
			for (int i = 0; i < bytearray_key.Size(); i++)
			{
				if (ByteBuffer4.ArrayEquals(byte_key, (byte[])bytearray_key.GetAt(i)))
				{
					return (byte[])bytearray_value.GetAt(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Both lists must grow together so that a key and its value share the same index.
		/// </summary>
		internal void AddPrimary(byte[] prevKeyidOid, byte[] currKeyidOid)
		{
			bytearraylistX509v3releKeyIdPrev.AddItem(prevKeyidOid);
			bytearraylistX509v3releKeyIdCurr.AddItem(currKeyidOid);
		}

		internal byte[] FindPrimary(byte[] prevKeyidOid)
		{
			return SearchDictionary(prevKeyidOid, bytearraylistX509v3releKeyIdPrev, bytearraylistX509v3releKeyIdCurr);
		}

		/// <summary>
		/// This second pair of lists is separate from the first, so a lookup in one never sees
		/// entries from the other.
		/// </summary>
		internal void AddSecondary(byte[] currKeyidOid, byte[] prevKeyidOid)
		{
			bytearraylistX509v3releKeyIdCurxInv.AddItem(currKeyidOid);
			bytearraylistX509v3releKeyIdPrevInv.AddItem(prevKeyidOid);
		}

		internal byte[] FindSecondary(byte[] keyidOid)
		{
			return SearchDictionary(keyidOid, bytearraylistX509v3releKeyIdCurxInv, bytearraylistX509v3releKeyIdPrevInv);
		}

		private ObjectList bytearraylistX509v3releKeyIdPrev = new ObjectList();

		private ObjectList bytearraylistX509v3releKeyIdCurr = new ObjectList();

		private ObjectList bytearraylistX509v3releKeyIdCurxInv = new ObjectList();

		private ObjectList bytearraylistX509v3releKeyIdPrevInv = new ObjectList();
	}
	internal sealed class FileRecord : CloneableBase
	{
		/// <summary>
		/// The arguments are stored in order, and the getters below return them in the same order.
		/// </summary>
		public FileRecord(long mp_long, string mp_String, string mp_String_1, string mp_String_2, string mp_String_3, string mp_String_4, long mp_long_1, long mp_long_2, string mp_String_5)
		{
			authType = mp_long;
			acsResult = mp_String;
			acsUrl = mp_String_1;
			pareq = mp_String_2;
			md = mp_String_3;
			transactionId = mp_String_4;
			authForwardingVersion = mp_long_1;
			resultsStatus = mp_long_2;
			csbUrl = mp_String_5;
		}

		/// <summary>
		/// Strings start empty and numbers start at zero, so no getter returns null.
		/// </summary>
		public FileRecord()
		{
			authType = 0L;
			acsResult = "";
			acsUrl = "";
			pareq = "";
			md = "";
			transactionId = "";
			authForwardingVersion = 0L;
			resultsStatus = 0L;
			csbUrl = "";
		}

		public long GetId()
		{
			return authType;
		}

		public string GetName()
		{
			return acsResult;
		}

		public string GetOwner()
		{
			return acsUrl;
		}

		public string GetPath()
		{
			return pareq;
		}

		public string GetKind()
		{
			return md;
		}

		public string GetSource()
		{
			return transactionId;
		}

		public long GetOffset()
		{
			return authForwardingVersion;
		}

		public long GetLength()
		{
			return resultsStatus;
		}

		public string GetComment()
		{
			return csbUrl;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, which is enough here because the fields are longs
		/// and immutable strings.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		private long authType;

		private string acsResult;

		private string acsUrl;

		private string pareq;

		private string md;

		private string transactionId;

		private long authForwardingVersion;

		private long resultsStatus;

		private string csbUrl;
	}
}

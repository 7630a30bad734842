/*
 * Defines the subpacket classes used by signature packets. TypedPacket stores one value per body
 * together with a value-type code chosen at construction. Each typed getter and setter first
 * checks that code and throws CodedException 111 on a mismatch, and each setter replaces the whole
 * body and calls ClearState. The small sealed classes only fix a subpacket type and value type and
 * set a deeper ToString indent. The remaining classes hold several fields: getters call
 * EnsureParsed, ReadBody parses the fields, WriteBody writes them back, and setters call
 * MarkDirty.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace App.Messaging
{
internal class TypedPacket : PgpPacket
{
	/// <summary>
	/// Value-type codes stored in valueType; each subclass picks one, and calling an accessor for a
	/// different code throws.
	/// </summary>
	protected internal const int ValueTypeNone = 0;

	protected internal const int ValueTypeString = 1;

	protected internal const int ValueTypeTime = 2;

	protected internal const int ValueTypeKeyId = 3;

	protected internal const int ValueTypeBytes = 4;

	protected internal const int ValueTypeBool = 5;

	protected internal const int ValueTypeSeconds = 6;

	private int valueType;

	/// <summary>
	/// Number of tabs written before the value line in ToString; the subclasses set 3.
	/// </summary>
	protected internal int indentLevel;

	private ByteBuffer2 textBuffer = new ByteBuffer2();

	public TypedPacket()
	: base()
	{
		valueType = 0;
		indentLevel = 1;
	}

	/// <summary>
	/// Sets a packet tag rather than a subpacket type; neither setter touches the body.
	/// </summary>
	public void SetTagAndValueType(int tag, int type)
	{
		base.SetTag(tag);
		valueType = type;
	}

	public void SetSubpacketType(int tag, int type, bool critical)
	{
		this.SetSubpacket(tag, critical);
		valueType = type;
	}

	/// <summary>
	/// Declared without override, so it hides the base byte-array GetBody: a call through a
	/// PgpPacket reference, as in WriteSubpackets, still gets the raw bytes, while a TypedPacket
	/// reference gets this string. The text is rebuilt from the body on every call.
	/// </summary>
	public string GetBody()
	{
		CheckValueType(1);
		textBuffer.Clear();
		PgpHelper.AppendEncoded(textBuffer, base.GetBody(), 0, this.GetBodyLength());
		return textBuffer.GetText();
	}

	/// <summary>
	/// PgpHelper.AppendParsedBytes converts the string to bytes, which then replace the body.
	/// </summary>
	public void SetString(string value)
	{
		ByteBuffer2 buffer = new ByteBuffer2();
		CheckValueType(1);
		PgpHelper.AppendParsedBytes(buffer, value);
		base.SetBody(buffer.GetBuffer(), buffer.GetLength());
		ClearState();
	}

	/// <summary>
	/// Reads the timestamp from the start of the body; an empty body yields the current Unix time
	/// rather than 0, so repeated calls on an unset value can return different times.
	/// </summary>
	public long GetTime()
	{
		CheckValueType(2);
		ResetPosition();
		return HasRemaining() ? ReadTimestamp() : PgpHelper.GetCurrentUnixTime();
	}

	public void SetTime(long value)
	{
		ByteBuffer2 buffer = new ByteBuffer2();
		CheckValueType(2);
		PgpPacket.WriteTimestamp(buffer, value);
		base.SetBody(buffer.GetBuffer(), buffer.GetLength());
		ClearState();
	}

	/// <summary>
	/// Getter for value type 6: reads the first four body bytes as a number of seconds.
	/// </summary>
	public int IsSubpacket()
	{
		CheckValueType(6);
		ResetPosition();
		return this.ReadNumber(4);
	}

	/// <summary>
	/// Setter for value type 6: writes value as a 4-byte number that replaces the body.
	/// </summary>
	public void EnsureAvailable(int value)
	{
		ByteBuffer2 buffer = new ByteBuffer2();
		CheckValueType(6);
		PgpPacket.WriteNumber(buffer, value, 4);
		base.SetBody(buffer.GetBuffer(), buffer.GetLength());
		ClearState();
	}

	public byte[] GetKeyId()
	{
		CheckValueType(3);
		return base.GetBody();
	}

	/// <summary>
	/// Hides the base SetBody for key IDs; SignaturePacket's issuer code reaches it through an
	/// IssuerSubpacket reference, so the value-type check applies there.
	/// </summary>
	public void SetBody(byte[] value, int length)
	{
		CheckValueType(3);
		base.SetBody(value, length);
		ClearState();
	}

	/// <summary>
	/// Returns the body array; callers use GetBytesLength for the count of bytes to read.
	/// </summary>
	public byte[] GetBytes()
	{
		CheckValueType(4);
		return base.GetBody();
	}

	public int GetBytesLength()
	{
		CheckValueType(4);
		return this.GetBodyLength();
	}

	public void SetBytes(byte[] value, int length)
	{
		CheckValueType(4);
		base.SetBody(value, length);
		ClearState();
	}

	/// <summary>
	/// An empty body reads as false; otherwise any first byte from 1 to 255 is true.
	/// </summary>
	public bool GetBool()
	{
		CheckValueType(5);
		// Check only length 
		return (this.GetBodyLength() >= 1) && (base.GetBody()[0] > 0);
	}

	public void SetBool(bool value)
	{
		ByteBuffer2 buffer = new ByteBuffer2();
		// An one octet value, 1 is true, 0 for false
		buffer.AppendByte(value ? (byte)1 : (byte)0);
		CheckValueType(5);
		base.SetBody(buffer.GetBuffer(), 1);
		ClearState();
	}

	/// <summary>
	/// The match is exact: a subclass set to value type 4 cannot use the string accessors even if
	/// its body holds text.
	/// </summary>
	private void CheckValueType(int type)
	{
		if (type != valueType)
		{
			throw new CodedException(111, "The value type is not match.");
		}
	}

	/// <summary>
	/// Each case uses the getter matching valueType, so none trips the type check; for value type 2
	/// an empty body prints the current time.
	/// </summary>
	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n");
		int tabs = indentLevel;
		while (tabs-- > 0)
		{
			summaryBuffer.AppendChar('\t');
		}
		switch (valueType)
		{
			case 1: // string type 
				summaryBuffer.Append("String: ");
				summaryBuffer.Append(GetBody());
				break;
			case 2: // time type
				summaryBuffer.Append("Time: ");
				PgpHelper.AppendFormattedDate(GetTime(), "dd-MMM-yyyy HH:mm:ss", summaryBuffer);
				break;
			case 6:
				summaryBuffer.Append("Time(seconds): ");
				summaryBuffer.AppendNumber(IsSubpacket());
				break;
			case 3:
				summaryBuffer.Append("KeyId: ");
				PgpHelper.AppendSaltString(GetKeyId(), 8, summaryBuffer);
				break;
			case 4:
				summaryBuffer.Append("Bytes: ");
				PgpHelper.AppendSaltString(GetBytes(), GetBytesLength(), summaryBuffer);
				break;
			case 5:
				summaryBuffer.Append("Bool: ");
				summaryBuffer.Append(this.GetBool() ? "True" : "False");
				break;
			default:
				summaryBuffer.Append("Unknown value type!!!");
				break;
		}
		return summaryBuffer.GetText();
	}
}

/// <summary>
/// Body is two single bytes, level then amount; IsSubpacket returns the level.
/// </summary>
internal sealed class TrustSignatureSubpacket : PgpPacket
{
	private int level;

	private int amount;

	public TrustSignatureSubpacket()
	: base()
	{
		this.SetSubpacket(5, false);
		level = 0;
		amount = 0;
	}

	public int IsSubpacket()
	{
		this.EnsureParsed();
		return level;
	}

	public void SetLevel(int value)
	{
		if (level != value)
		{
			level = value;
			this.MarkDirty();
		}
	}

	public int GetAmount()
	{
		this.EnsureParsed();
		return amount;
	}

	public void SetAmount(int value)
	{
		if (amount != value)
		{
			amount = value;
			this.MarkDirty();
		}
	}

	protected internal override void WriteBody(ByteBuffer2 output)
	{
		PgpPacket.WriteNumber(output, level, 1);
		PgpPacket.WriteNumber(output, amount, 1);
	}

	/// <summary>
	/// Reads the two bytes in the same order WriteBody writes them.
	/// </summary>
	protected internal override void ReadBody()
	{
		level = this.ReadNumber(1);
		amount = this.ReadNumber(1);
	}

	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\t\t\tLevel: ");
		summaryBuffer.AppendNumber(IsSubpacket());
		summaryBuffer.Append("\r\n\t\t\tAmount: ");
		summaryBuffer.AppendNumber(GetAmount());
		return summaryBuffer.GetText();
	}
}

// Revocation Key
internal sealed class RevocationKeySubpacket : PgpPacket
{
	/// <summary>
	/// Class bit flags: SetSensitive always sets 128 and adds 64 when sensitive.
	/// </summary>
	private const int SensitiveClass = 64;

	private const int NormalClass = 128;

	private int revocationClass;

	private int algorithm;

	private ByteBuffer2 fingerprint = new ByteBuffer2();

	public RevocationKeySubpacket()
	: base()
	{
		this.SetSubpacket(12, false);
		revocationClass = 0;
		algorithm = 0;
	}

	/// <summary>
	/// Returns the class byte; IsSensitive tests bit 64 of it.
	/// </summary>
	public int IsNewFormat()
	{
		this.EnsureParsed();
		return revocationClass;
	}

	public void SetClass(int value)
	{
		if (revocationClass != value)
		{
			revocationClass = value;
			this.MarkDirty();
		}
	}

	public bool IsSensitive()
	{
		return (this.IsNewFormat() & SensitiveClass) != 0;
	}

	public void SetSensitive(bool value)
	{
		SetClass(value ? (RevocationKeySubpacket.NormalClass | SensitiveClass) : RevocationKeySubpacket.NormalClass);
	}

	/// <summary>
	/// Returns the algorithm byte. Declared without override, it hides the base GetTag only for
	/// RevocationKeySubpacket references; FindSubpacket calls GetTag through PgpPacket and gets the
	/// base method.
	/// </summary>
	public int GetTag()
	{
		this.EnsureParsed();
		return algorithm;
	}

	public void SetAlgorithm(int value)
	{
		if (algorithm != value)
		{
			algorithm = value;
			this.MarkDirty();
		}
	}

	public byte[] GetFingerprint()
	{
		this.EnsureParsed();
		return fingerprint.GetBuffer();
	}

	public int GetFingerprintLength()
	{
		this.EnsureParsed();
		return fingerprint.GetLength();
	}

	public void SetFingerprint(byte[] value, int length)
	{
		fingerprint.SetBytes(value, length);
		this.MarkDirty();
	}

	protected internal override void WriteBody(ByteBuffer2 output)
	{
		PgpPacket.WriteNumber(output, revocationClass, 1);
		PgpPacket.WriteNumber(output, algorithm, 1);
		output.AppendBytes(fingerprint.GetBuffer(), fingerprint.GetLength());
	}

	/// <summary>
	/// Reads the class and algorithm bytes, then a 20-byte fingerprint.
	/// </summary>
	protected internal override void ReadBody()
	{
		revocationClass = this.ReadNumber(1);
		algorithm = this.ReadNumber(1);
		fingerprint.Clear();
		// SHA1 length is fixed 20, as required by RFC 2440
		this.CopyBytes(fingerprint, 20);
	}

	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\t\t\tClass: ");
		summaryBuffer.AppendNumber(this.IsNewFormat());
		summaryBuffer.Append("\r\n\t\t\tPublic-key Algorithm: ");
		summaryBuffer.Append(PgpHelper.GetPublicKeyName(GetTag()));
		summaryBuffer.Append("\r\n\t\t\tFingerprint: ");
		PgpHelper.AppendSaltString(this.GetFingerprint(), this.GetFingerprintLength(), summaryBuffer);
		return summaryBuffer.GetText();
	}
}

/// <summary>
/// Body layout: 4-byte flags, 2-byte name length, 2-byte value length, then the name bytes and the
/// value bytes.
/// </summary>
internal sealed class NotationDataSubpacket : PgpPacket
{
	private int flags;

	private ByteBuffer2 name = new ByteBuffer2();

	private ByteBuffer2 value = new ByteBuffer2();

	public NotationDataSubpacket()
	: base()
	{
		this.SetSubpacket(20, false);
		flags = 0;
	}

	/// <summary>
	/// Returns the flags; declared without override, it hides the base GetBodyLength only for
	/// NotationDataSubpacket references.
	/// </summary>
	public int GetBodyLength()
	{
		this.EnsureParsed();
		return flags;
	}

	public void SetFlags(int newFlags)
	{
		if (flags != newFlags)
		{
			flags = newFlags;
			this.MarkDirty();
		}
	}

	public string GetName()
	{
		this.EnsureParsed();
		return name.GetText();
	}

	// setter for the name field
	public void SetName(string newName)
	{
		// Unchanged text leaves the dirty flag alone; the same holds for SetValue.
		if (!name.TextEquals(newName))
		{
			name.SetText(newName);
			this.MarkDirty();
		}
	}

	/// <summary>
	/// Returns the notation value text.
	/// </summary>
	public string Reset()
	{
		this.EnsureParsed();
		return value.GetText();
	}

	public void SetValue(string newValue)
	{
		if (!value.TextEquals(newValue))
		{
			value.SetText(newValue);
			this.MarkDirty();
		}
	}

	protected internal override void WriteBody(ByteBuffer2 output)
	{
		// add the value of 'name' field
		ByteBuffer2 nameBytes = new ByteBuffer2();
		ByteBuffer2 valueBytes = new ByteBuffer2();
		PgpPacket.WriteText(nameBytes, name.GetText());
		// Both strings are encoded first, so the headers carry their byte lengths rather than
		// character counts.
		PgpPacket.WriteText(valueBytes, value.GetText());
		PgpPacket.WriteNumber(output, flags, 4);
		PgpPacket.WriteNumber(output, nameBytes.GetLength(), 2);
		PgpPacket.WriteNumber(output, valueBytes.GetLength(), 2);
		output.AppendBytes(nameBytes.GetBuffer(), nameBytes.GetLength());
		output.AppendBytes(valueBytes.GetBuffer(), valueBytes.GetLength());
	}

	protected internal override void ReadBody()
	{
		flags = this.ReadNumber(4);
		int nameLength = this.ReadNumber(2);
		int valueLength = this.ReadNumber(2);
		name.Clear();
		CopyBodyBytes(name, nameLength);
		value.Clear();
		CopyBodyBytes(value, valueLength);
	}

	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\t\t\tFlags: ");
		summaryBuffer.AppendNumber(this.GetBodyLength());
		summaryBuffer.Append("\r\n\t\t\tName: ");
		summaryBuffer.Append(GetName());
		summaryBuffer.Append("\r\n\t\t\tValue: ");
		summaryBuffer.Append(Reset());
		return summaryBuffer.GetText();
	}
}

// Reason for Revocation
internal sealed class RevocationReasonSubpacket : PgpPacket
{
	/// <summary>
	/// Body is one reason-code byte followed by the reason text; WriteBody gives the text no length
	/// prefix, so it runs to the end of the body.
	/// </summary>
	private int reasonCode;

	private ByteBuffer2 reason = new ByteBuffer2();

	public RevocationReasonSubpacket()
	: base()
	{
		this.SetSubpacket(29, false);
		reasonCode = 0;
	}

	public int IsSubpacket()
	{
		this.EnsureParsed();
		return reasonCode;
	}

	public void SetReasonCode(int code)
	{
		if (reasonCode != code)
		{
			reasonCode = code;
			this.MarkDirty();
		}
	}

	/// <summary>
	/// Returns the reason text; SignaturePacket.GetRevocationReason reads it through this method.
	/// </summary>
	public string MarkNeedsParse()
	{
		this.EnsureParsed();
		return this.reason.GetText();
	}

	public void SetReason(string text)
	{
		if (!this.reason.TextEquals(text))
		{
			this.reason.SetText(text);
			this.MarkDirty();
		}
	}

	protected internal override void WriteBody(ByteBuffer2 output)
	{
		PgpPacket.WriteNumber(output, reasonCode, 1);
		PgpPacket.WriteText(output, this.reason.GetText());
	}

	protected internal override void ReadBody()
	{
		reasonCode = this.ReadNumber(1);
		this.reason.Clear();
		CopyBodyBytes(this.reason, -1);
	}

	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\t\t\tCode: ");
		summaryBuffer.AppendNumber(IsSubpacket());
		summaryBuffer.Append("\r\n\t\t\tReason: ");
		summaryBuffer.Append(MarkNeedsParse());
		return summaryBuffer.GetText();
	}
}

/// <summary>
/// Body is a public-key algorithm byte, a hash algorithm byte, then the hash bytes to the end;
/// IsNewFormat returns the hash algorithm, IsSubpacket the hash bytes and GetBody their length.
/// </summary>
internal sealed class SignatureTargetSubpacket : PgpPacket
{
	private int publicKeyAlgorithm;

	private int hashAlgorithm;

	private ByteBuffer2 hash = new ByteBuffer2();

	public SignatureTargetSubpacket()
	: base()
	{
		this.SetSubpacket(31, false);
		publicKeyAlgorithm = 0;
		hashAlgorithm = 0;
	}

	public int GetPublicKeyAlgorithm()
	{
		this.EnsureParsed();
		return publicKeyAlgorithm;
	}

	public void SetPublicKeyAlgorithm(int value)
	{
		if (publicKeyAlgorithm != value)
		{
			publicKeyAlgorithm = value;
			MarkDirty();
		}
	}

	public int IsNewFormat()
	{
		this.EnsureParsed();
		return hashAlgorithm;
	}

	public void SetHashAlgorithm(int value)
	{
		if (hashAlgorithm != value)
		{
			hashAlgorithm = value;
			MarkDirty();
		}
	}

	public byte[] IsSubpacket()
	{
		this.EnsureParsed();
		return hash.GetBuffer();
	}

	public int GetBody()
	{
		this.EnsureParsed();
		return hash.GetLength();
	}

	public void SetHash(byte[] value, int length)
	{
		hash.SetBytes(value, length);
		MarkDirty();
	}

	protected internal override void WriteBody(ByteBuffer2 output)
	{
		PgpPacket.WriteNumber(output, publicKeyAlgorithm, 1);
		PgpPacket.WriteNumber(output, hashAlgorithm, 1);
		output.AppendBytes(hash.GetBuffer(), hash.GetLength());
	}

	protected internal override void ReadBody()
	{
		publicKeyAlgorithm = this.ReadNumber(1);
		hashAlgorithm = this.ReadNumber(1);
		hash.Clear();
		this.CopyBytes(hash, -1);
	}

	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\t\t\tPublic-key Algorithm: ");
		summaryBuffer.Append(PgpHelper.GetPublicKeyName(GetPublicKeyAlgorithm()));
		summaryBuffer.Append("\r\n\t\t\tHash Algorithm: ");
		summaryBuffer.Append(PgpHelper.GetHashName(this.IsNewFormat()));
		summaryBuffer.Append("\r\n\t\t\tHash: ");
		PgpHelper.AppendSaltString(IsSubpacket(), GetBody(), summaryBuffer);
		return summaryBuffer.GetText();
	}
}

/// <summary>
/// Value type 4 with subpacket type 11; ToString adds the name of each stored byte after the base
/// summary, and the next two classes do the same for hash and compression names.
/// </summary>
internal sealed class PreferredSymmetricAlgorithmsSubpacket : TypedPacket
{
	public PreferredSymmetricAlgorithmsSubpacket()
	: base()
	{
		SetSubpacketType(11, 4, false);
		indentLevel = 3;
	}

	public override string ToString()
	{
		base.ToString();
		byte[] algorithms = GetBytes();
		for (int i = 0; i < GetBytesLength(); i++)
		{
			summaryBuffer.Append(", ");
			summaryBuffer.Append(PgpHelper.GetSymmetricName(algorithms[i]));
		}
		return summaryBuffer.GetText();
	}
}

// Preferred Hash Algorithms
internal sealed class PreferredHashAlgorithmsSubpacket : TypedPacket
{
	public PreferredHashAlgorithmsSubpacket()
	: base()
	{
		SetSubpacketType(21, 4, false);
		indentLevel = 3;
	}

	public override string ToString()
	{
		base.ToString();
		byte[] algorithms = GetBytes();
		for (int i = 0; i < GetBytesLength(); i++)
		{
			summaryBuffer.Append(", ");
			summaryBuffer.Append(PgpHelper.GetHashName(algorithms[i]));
		}
		return summaryBuffer.GetText();
	}
}

// Preferred Compression Algorithms
internal sealed class PreferredCompressionAlgorithmsSubpacket : TypedPacket
{
	public PreferredCompressionAlgorithmsSubpacket()
	{
		// type code 22
		SetSubpacketType(22, 4, false);
		indentLevel = 3;
	}

	public override string ToString()
	{
		base.ToString();
		byte[] algorithms = GetBytes();
		for (int i = 0; i < GetBytesLength(); i++)
		{
			summaryBuffer.Append(", ");
			summaryBuffer.Append(PgpHelper.GetCompressionName(algorithms[i]));
		}
		return summaryBuffer.GetText();
	}
}

// Signature Creation Time
internal sealed class SignatureCreationTimeSubpacket : TypedPacket
{
	/// <summary>
	/// Value type 2, so GetTime and SetTime apply; SignaturePacket reads and writes the creation
	/// time through it.
	/// </summary>
	public SignatureCreationTimeSubpacket()
	: base()
	{
		SetSubpacketType(2, 2, false);
		indentLevel = 3;
	}
}

// Signature Expiration Time
internal sealed class SignatureExpirationTimeSubpacket : TypedPacket
{
	/// <summary>
	/// Value type 6: the expiration is stored as a 4-byte count of seconds.
	/// </summary>
	public SignatureExpirationTimeSubpacket()
	: base()
	{
		SetSubpacketType(3, 6, false);
		indentLevel = 3;
	}
}

// Exportable Certification
internal sealed class ExportableCertificationSubpacket : TypedPacket
{
	public ExportableCertificationSubpacket()
	: base()
	{
		SetSubpacketType(4, 5, false);
		indentLevel = 3;
	}
}

internal sealed class RegularExpressionSubpacket : TypedPacket
{
	public RegularExpressionSubpacket()
	: base()
	{
		SetSubpacketType(6, 1, false);
		indentLevel = 3;
	}
}

/// <summary>
/// Value type 5; SignaturePacket creates one only to store false.
/// </summary>
internal sealed class RevocableSubpacket : TypedPacket
{
	public RevocableSubpacket()
	: base()
	{
		SetSubpacketType(7, 5, false);
		indentLevel = 3;
	}
}

/// <summary>
/// Value type 6; SignaturePacket.SetKeyExpirationTime writes it through EnsureAvailable and reads
/// it through IsSubpacket.
/// </summary>
internal sealed class KeyExpirationTimeSubpacket : TypedPacket
{
	public KeyExpirationTimeSubpacket()
	{
		SetSubpacketType(9, 6, false);
		indentLevel = 3;
	}
}

internal sealed class PlaceholderSubpacket : TypedPacket
{
	public PlaceholderSubpacket()
	{
		// type code 10
		SetSubpacketType(10, 4, false);
		indentLevel = 3;
	}
}

internal sealed class EmbeddedSignatureSubpacket : TypedPacket
{
	public EmbeddedSignatureSubpacket()
	{
		// type code 32
		SetSubpacketType(32, 4, false);
		indentLevel = 3;
	}
}

// Issuer Key ID 
internal sealed class IssuerSubpacket : TypedPacket
{
	/// <summary>
	/// Value type 3; GetKeyId and SetBody carry the issuer key ID for SignaturePacket.
	/// </summary>
	public IssuerSubpacket()
	: base()
	{
		SetSubpacketType(16, 3, false);
		indentLevel = 3;
	}
}

internal sealed class KeyServerPreferencesSubpacket : TypedPacket
{
	public KeyServerPreferencesSubpacket()
	{
		SetSubpacketType(23, 4, false);
		indentLevel = 3;
	}
}

internal sealed class PreferredKeyServerSubpacket : TypedPacket
{
	public PreferredKeyServerSubpacket()
	: base()
	{
		// type code 24
		SetSubpacketType(24, 1, false);
		indentLevel = 3;
	}
}

internal sealed class PrimaryUserIdSubpacket : TypedPacket
{
	public PrimaryUserIdSubpacket()
	{
		//type code 25;
		SetSubpacketType(25, 5, false);
		indentLevel = 3;
	}
}

internal sealed class PolicyUriSubpacket : TypedPacket
{
	public PolicyUriSubpacket()
	: base()
	{
		//type code 26
		SetSubpacketType(26, 1, false);
		indentLevel = 3;
	}
}

/// <summary>
/// Value type 4; SignaturePacket reads the first body byte as the flags and writes a single byte.
/// </summary>
internal sealed class KeyFlagsSubpacket : TypedPacket
{
	public KeyFlagsSubpacket()
	: base()
	{
		//type code 27
		SetSubpacketType(27, 4, false);
		indentLevel = 3;
	}
}

internal sealed class SignerUserIdSubpacket : TypedPacket
{
	public SignerUserIdSubpacket()
	: base()
	{
		//type code 28
		SetSubpacketType(28, 1, false);
		indentLevel = 3;
	}
}

// Features  
// Type 30
internal sealed class FeaturesSubpacket : TypedPacket
{
	/// <summary>
	/// SignaturePacket.GetFeatures reads only its first byte, and AddDefaultSubpackets writes the
	/// single byte 1.
	/// </summary>
	public FeaturesSubpacket()
	{
		//The value type is Bytes.
		//type code 30
		SetSubpacketType(30, 4, false);
		indentLevel = 3;
	}
}
}

/*
 * Models a version 3 or 4 signature packet: it parses and serializes its body, exposes its fields
 * and subpackets, and computes, signs and verifies digests over it. Getters call EnsureParsed
 * before reading fields that ReadBody fills, including the hashed and unhashed ObjectLists;
 * setters change a field or subpacket and call base.MarkDirty so WriteBody can rebuild the body.
 * Signing copies the version from the key and builds a digest. ComputeDigest works from a
 * caller-fed hash; ComputePacketDigest works from a key and a target packet. SignDigest then
 * stores the first two digest bytes, the signature integers and the issuer key ID. Verification
 * recomputes the same digest and VerifyDigest checks it. The hashed-prefix length, set by
 * WriteBody and ReadBody and hashed by both digest routines, ties the parts together.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;


namespace App.Messaging
{
internal sealed class SignaturePacket : PgpPacket
{
	private int version;
	private int signatureType;
	private int publicKeyAlgorithm;
	private int hashAlgorithm;
	private long creationTime;
	/// <summary>
	/// Byte count from the start of the body through the end of the hashed subpacket area; both
	/// digest routines hash exactly this many body bytes.
	/// </summary>
	private int hashedLength;

	private ObjectList hashedSubpackets = new ObjectList();
	private ObjectList unhashedSubpackets = new ObjectList();

	/// <summary>
	/// First two bytes of the signed digest, written just before the signature integers;
	/// VerifyDigest uses them to reject a mismatched digest before running the public-key check.
	/// </summary>
	private ByteBuffer2 hashLeft16 = new ByteBuffer2();
	/// <summary>
	/// Signature integers: for public-key algorithm 17 SignDigest splits the signature into two
	/// halves, otherwise the whole signature goes into the first value and the second is left
	/// empty.
	/// </summary>
	private ByteBuffer2 signatureValue1 = new ByteBuffer2();
	private ByteBuffer2 signatureValue2 = new ByteBuffer2();
	private ByteBuffer2 issuerKeyId = new ByteBuffer2();

	/// <summary>
	/// New packets get packet tag 2, version 4, signature type 0, public-key algorithm 1, hash
	/// algorithm 2 and the current Unix time.
	/// </summary>
	public SignaturePacket()
	{
		SetTag(2);
		version = 4;
		signatureType = 0;
		publicKeyAlgorithm = 1;
		hashAlgorithm = 2;
		hashedLength = 0;
		creationTime = PgpHelper.GetCurrentUnixTime();
	}

	/// <summary>
	/// Returns the signature version, which the rest of the class reads through this method to
	/// choose between the v3 fields and the subpackets.
	/// </summary>
	public int IsSubpacket()
	{
		this.EnsureParsed();
		return version;
	}

	/// <summary>
	/// Validates the new version before storing it, so only 3 or 4 can be set; a value of 3 also
	/// switches the packet to the old header format. Setting the current version again does
	/// nothing, not even mark the packet dirty.
	/// </summary>
	public void SetVersion(int value)
	{
		if (version != value)
		{
			this.CheckVersion(value);
			version = value;
			if (version <= 3)
			{
				SetNewFormat(false);
			}
			base.MarkDirty();
		}
	}

	public int GetSignatureType()
	{
		this.EnsureParsed();
		return signatureType;
	}

	public void SetSignatureType(int value)
	{
		if (signatureType != value)
		{
			signatureType = value;
			base.MarkDirty();
		}
	}

	/// <summary>
	/// Returns the public-key algorithm number; SignDigest and ToString read it through this
	/// method.
	/// </summary>
	public int IsCritical()
	{
		this.EnsureParsed();
		return publicKeyAlgorithm;
	}

	public void SetPublicKeyAlgorithm(int value)
	{
		if (publicKeyAlgorithm != value)
		{
			publicKeyAlgorithm = value;
			base.MarkDirty();
		}
	}

	public int GetHashAlgorithm()
	{
		this.EnsureParsed();
		return hashAlgorithm;
	}

	/// <summary>
	/// Sets the hash algorithm number that ComputePacketDigest uses to create its hash and that
	/// signing and verification use to name the hash.
	/// </summary>
	public void EnsureAvailable(int value)
	{
		if (hashAlgorithm != value)
		{
			hashAlgorithm = value;
			base.MarkDirty();
		}
	}

	public ObjectList GetHashedSubpackets()
	{
		this.EnsureParsed();
		return hashedSubpackets;
	}

	/// <summary>
	/// Returns the unhashed subpacket list; FindSubpacket searches it after the hashed list and
	/// SetIssuerKeyId adds new issuer subpackets to it.
	/// </summary>
	public ObjectList IsNewFormat()
	{
		this.EnsureParsed();
		return unhashedSubpackets;
	}

	public byte[] GetHashLeft16()
	{
		this.EnsureParsed();
		return hashLeft16.GetBuffer();
	}

	/// <summary>
	/// Returns the stored length of the left-16 hash bytes; this is separate from base.MarkDirty,
	/// which the setters call to flag the body for rebuilding. VerifyDigest requires this length to
	/// be exactly 2.
	/// </summary>
	public int MarkDirty()
	{
		this.EnsureParsed();
		return hashLeft16.GetLength();
	}

	public void SetHashLeft16(byte[] value, int length)
	{
		hashLeft16.SetBytes(value, length);
		base.MarkDirty();
	}

	public byte[] GetSignatureValue1()
	{
		this.EnsureParsed();
		return signatureValue1.GetBuffer();
	}

	public int GetSignatureValue1Length()
	{
		this.EnsureParsed();
		return signatureValue1.GetLength();
	}

	public byte[] GetSignatureValue2()
	{
		this.EnsureParsed();
		return this.signatureValue2.GetBuffer();
	}

	public int GetSignatureValue2Length()
	{
		this.EnsureParsed();
		return this.signatureValue2.GetLength();
	}

	/// <summary>
	/// GetBody is called for its side effect before the field is read: hashedLength is set as
	/// WriteBody or ReadBody run, so the count matches the body bytes the digest code then hashes.
	/// </summary>
	public int GetHashedLength()
	{
		this.EnsureParsed();
		GetBody();
		return hashedLength;
	}

	/// <summary>
	/// Adds a creation-time subpacket stamped with the current Unix time. Signature types 16
	/// through 19 also get symmetric, hash and compression preference subpackets filled from the
	/// PgpHelper byte sources in the calls, a features byte of 1 and a key server preferences byte
	/// of 128. Everything is appended to the hashed list, so calling twice yields duplicates, of
	/// which FindSubpacket returns the first.
	/// </summary>
	public void AddDefaultSubpackets(int type)
	{
		SignatureCreationTimeSubpacket creationTimeSubpacket = (SignatureCreationTimeSubpacket)CreateSubpacket(2, false);
		creationTimeSubpacket.SetTime(PgpHelper.GetCurrentUnixTime()); // Set signature creation time to current.
		hashedSubpackets.Add(creationTimeSubpacket);
		if (type <= 19 && type >= 16)
		{
			PreferredSymmetricAlgorithmsSubpacket symmetricSubpacket = (PreferredSymmetricAlgorithmsSubpacket)CreateSubpacket(11, false);
			symmetricSubpacket.SetBytes(PgpHelper.GetSalt(), PgpHelper.GetSaltLength());
			hashedSubpackets.Add(symmetricSubpacket);
			PreferredHashAlgorithmsSubpacket hashSubpacket = (PreferredHashAlgorithmsSubpacket)CreateSubpacket(21, false);
			hashSubpacket.SetBytes(PgpHelper.GetIv(), PgpHelper.GetIvLength());
			hashedSubpackets.Add(hashSubpacket);
			PreferredCompressionAlgorithmsSubpacket compressionSubpacket = (PreferredCompressionAlgorithmsSubpacket)CreateSubpacket(22, false);
			compressionSubpacket.SetBytes(PgpHelper.GetKeyBytes(), PgpHelper.GetKeyLength());
			hashedSubpackets.Add(compressionSubpacket);
			FeaturesSubpacket featuresSubpacket = (FeaturesSubpacket)CreateSubpacket(30, false);
			byte[] flag = new byte[] { 1 };
			featuresSubpacket.SetBytes(flag, 1);
			hashedSubpackets.Add(featuresSubpacket);
			KeyServerPreferencesSubpacket keyServerSubpacket = (KeyServerPreferencesSubpacket)CreateSubpacket(23, false);
			flag[0] = 128;
			keyServerSubpacket.SetBytes(flag, 1);
			hashedSubpackets.Add(keyServerSubpacket);
		}
	}

	/// <summary>
	/// Verifies a signature over data already fed into hash: ComputeDigest appends this packet's
	/// trailer to that hash and VerifyDigest checks the result against key.
	/// </summary>
	public bool Verify(PublicKeyPacket key, HashAlgorithmBase hash)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		ComputeDigest(hash, digest);
		return VerifyDigest(key, digest.GetBuffer(), digest.GetLength());
	}

	/// <summary>
	/// Same as Verify, but the digest is built from key and packet by ComputePacketDigest, which
	/// creates its own hash from this packet's hash algorithm.
	/// </summary>
	public bool VerifyPacket(PublicKeyPacket key, PgpPacket packet)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		ComputePacketDigest(key, packet, digest);
		return VerifyDigest(key, digest.GetBuffer(), digest.GetLength());
	}

	/// <summary>
	/// The digest is built over signedKey and packet while the signature is checked against key, so
	/// the verifying key can differ from the key bound to packet.
	/// </summary>
	public bool VerifyCertification(PublicKeyPacket key, PublicKeyPacket signedKey, PgpPacket packet)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		ComputePacketDigest(signedKey, packet, digest);
		return VerifyDigest(key, digest.GetBuffer(), digest.GetLength());
	}

	/// <summary>
	/// The version is copied from the key before hashing because the trailer ComputeDigest adds
	/// differs between v3 and v4; hash must already hold the signed data, and passphrase is used by
	/// SignDigest to unlock the key.
	/// </summary>
	public void Sign(SecretKeyPacket key, string passphrase, HashAlgorithmBase hash)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		SetVersion(((PublicKeyPacket)key).IsSubpacket());
		ComputeDigest(hash, digest);
		this.SignDigest(key, passphrase, digest.GetBuffer(), digest.GetLength());
	}

	public void SignPacket(SecretKeyPacket key, string passphrase, PgpPacket packet)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		SetVersion(((PublicKeyPacket)key).IsSubpacket());
		ComputePacketDigest((PublicKeyPacket)key, packet, digest);
		this.SignDigest(key, passphrase, digest.GetBuffer(), digest.GetLength());
	}

	/// <summary>
	/// As SignPacket, but the digest covers signedKey and packet while key and passphrase produce
	/// the signature.
	/// </summary>
	public void SignCertification(SecretKeyPacket key, PublicKeyPacket signedKey, string passphrase, PgpPacket packet)
	{
		ByteBuffer2 digest = new ByteBuffer2();
		SetVersion(((PublicKeyPacket)key).IsSubpacket());
		ComputePacketDigest(signedKey, packet, digest);
		this.SignDigest(key, passphrase, digest.GetBuffer(), digest.GetLength());
	}

	/// <summary>
	/// v3 packets return the issuer field read from the body; v4 packets return the key ID of the
	/// first issuer subpacket, searching hashed then unhashed, or an empty array if there is none.
	/// </summary>
	public byte[] GetIssuerKeyId()
	{
		if (IsSubpacket() == 3)
		{
			return issuerKeyId.GetBuffer();

		}
		else
		{
			IssuerSubpacket subpacket = (IssuerSubpacket)this.FindSubpacket(16);

			if (subpacket != null)
			{
				return subpacket.GetKeyId();
			}
		}
		return EmptyArrays.Bytes;
	}

	/// <summary>
	/// Keeps both the issuer subpacket and the v3 field in step, whatever the version. A new
	/// subpacket goes into the unhashed list, outside the hashed prefix, so it does not change the
	/// digest; this lets SignDigest call it after signing.
	/// </summary>
	public void SetIssuerKeyId(byte[] value, int length)
	{
		IssuerSubpacket subpacket = (IssuerSubpacket)this.FindSubpacket(16);
		if (subpacket == null)
		{
			IssuerSubpacket created = (IssuerSubpacket)CreateSubpacket(16, false);
			created.SetBody(value, length);
			this.IsNewFormat().Add(created);
		}
		else
		{
			subpacket.SetBody(value, length);
		}
		issuerKeyId.SetBytes(value, length);
		base.MarkDirty();
	}

	/// <summary>
	/// v3 reads the field set at construction or by ReadBody; v4 ignores that field and reads the
	/// first creation-time subpacket, returning 0 when there is none.
	/// </summary>
	public long GetCreationTime()
	{
		if (IsSubpacket() == 3)
		{
			return creationTime;
		}
		else
		{
			SignatureCreationTimeSubpacket subpacket = (SignatureCreationTimeSubpacket)this.FindSubpacket(2);
			if (subpacket != null)
			{
				return subpacket.GetTime();
			}
		}
		return 0L;
	}

	/// <summary>
	/// Returns the seconds stored in the first key-expiration subpacket; v3 packets and packets
	/// without one give 0.
	/// </summary>
	public int GetKeyExpirationTime()
	{
		if (IsSubpacket() == 3)
		{
			return 0;
		}
		else
		{
			KeyExpirationTimeSubpacket subpacket = (KeyExpirationTimeSubpacket)this.FindSubpacket(9);
			if (subpacket != null)
			{
				return subpacket.IsSubpacket();
			}
		}
		return 0;
	}

	/// <summary>
	/// A positive value creates or updates the key-expiration subpacket; zero or a negative value
	/// removes an existing one from the hashed list and otherwise changes nothing but the dirty
	/// flag.
	/// </summary>
	public void SetKeyExpirationTime(int seconds)
	{
		KeyExpirationTimeSubpacket subpacket = (KeyExpirationTimeSubpacket)this.FindSubpacket(9);
		if (subpacket == null && seconds > 0)
		{
			KeyExpirationTimeSubpacket created = (KeyExpirationTimeSubpacket)CreateSubpacket(9, false);
			created.EnsureAvailable(seconds);
			this.GetHashedSubpackets().Add(created);
		}
		else if (subpacket != null)
		{
			if (seconds <= 0)
			{
				this.GetHashedSubpackets().Remove(subpacket);
			}
			else
			{
				subpacket.EnsureAvailable(seconds);
			}
		}
		base.MarkDirty();
	}

	public bool HasKeyFlags()
	{
		return IsSubpacket() != 3 && this.FindSubpacket(27) != null;
	}

	/// <summary>
	/// Returns 15 for v3 packets or when no key-flags subpacket exists; otherwise the first byte of
	/// its body, read as 0 to 255.
	/// </summary>
	public int GetKeyFlags()
	{
		if (IsSubpacket() == 3)
		{
			return 15;
		}
		else
		{
			KeyFlagsSubpacket subpacket = (KeyFlagsSubpacket)this.FindSubpacket(27);
			if (subpacket == null)
			{
				return 15;
			}
			return subpacket.GetBytes()[0] & 255;
		}
	}

	public int GetFeatures()
	{
		FeaturesSubpacket subpacket = (FeaturesSubpacket)this.FindSubpacket(30);
		if (subpacket == null)
		{
			return 0;
		}
		return subpacket.GetBytes()[0] & 255;
	}

	/// <summary>
	/// Only the low byte of flags is kept, so 0x103 is stored as 3; a new key-flags subpacket goes
	/// into the hashed list.
	/// </summary>
	public void SetKeyFlags(int flags)
	{
		byte[] value = new byte[] { (byte)(flags & 255) };
		KeyFlagsSubpacket subpacket = (KeyFlagsSubpacket)this.FindSubpacket(27);
		if (subpacket == null)
		{
			KeyFlagsSubpacket created = (KeyFlagsSubpacket)CreateSubpacket(27, false);
			created.SetBytes(value, 1);
			this.GetHashedSubpackets().Add(created);
		}
		else
		{
			subpacket.SetBytes(value, 1);
		}
		base.MarkDirty();
	}

	public byte[] GetRevocationKeyFingerprint()
	{
		if (IsSubpacket() == 3)
		{
			return EmptyArrays.Bytes;
		}
		else
		{
			RevocationKeySubpacket subpacket = (RevocationKeySubpacket)this.FindSubpacket(12);
			if (subpacket != null)
			{
				return subpacket.GetFingerprint();
			}
		}
		return EmptyArrays.Bytes;
	}

	/// <summary>
	/// Creates or updates the revocation-key subpacket; only the fingerprint changes here, while
	/// class and algorithm keep their current values.
	/// </summary>
	public void SetRevocationKeyFingerprint(byte[] value, int length)
	{
		RevocationKeySubpacket subpacket = (RevocationKeySubpacket)this.FindSubpacket(12);
		if (subpacket == null)
		{
			RevocationKeySubpacket created = (RevocationKeySubpacket)CreateSubpacket(12, false);
			created.SetFingerprint(value, length);
			this.GetHashedSubpackets().Add(created);
		}
		else
		{
			subpacket.SetFingerprint(value, length);
		}
		base.MarkDirty();
	}

	/// <summary>
	/// True only for v4 packets whose revocation-key subpacket has bit 64 set in its class.
	/// </summary>
	public bool IsSensitiveRevocationKey()
	{
		if (IsSubpacket() == 3)
		{
			return false;
		}
		else
		{
			RevocationKeySubpacket subpacket = (RevocationKeySubpacket)this.FindSubpacket(12);
			return subpacket != null && subpacket.IsSensitive();
		}
	}

	/// <summary>
	/// The class becomes 192 (128 with 64) when sensitive and 128 otherwise, creating the
	/// revocation-key subpacket if needed.
	/// </summary>
	public void SetSensitiveRevocationKey(bool value)
	{
		RevocationKeySubpacket subpacket = (RevocationKeySubpacket)this.FindSubpacket(12);
		if (subpacket == null)
		{
			RevocationKeySubpacket created = (RevocationKeySubpacket)CreateSubpacket(12, false);
			created.SetSensitive(value);
			this.GetHashedSubpackets().Add(created);
		}
		else
		{
			subpacket.SetSensitive(value);
		}
		base.MarkDirty();
	}

	/// <summary>
	/// A missing revocable subpacket reads as revocable, as does any v3 packet.
	/// </summary>
	public bool IsRevocable()
	{
		if (IsSubpacket() == 3)
		{
			return true;
		}
		else
		{
			RevocableSubpacket subpacket = (RevocableSubpacket)this.FindSubpacket(7);
			return ((subpacket == null) || subpacket.GetBool());
		}
	}

	public void SetRevocable(bool value)
	{
		RevocableSubpacket subpacket = (RevocableSubpacket)this.FindSubpacket(7);
		if (subpacket == null)
		{
			// With no subpacket present, only false needs one written, since absence already reads
			// as true.
			if (!value)
			{
				RevocableSubpacket created = (RevocableSubpacket)CreateSubpacket(7, false);
				created.SetBool(value);
				this.GetHashedSubpackets().Add(created);
			}
		}
		else
		{
			subpacket.SetBool(value);
		}
		base.MarkDirty();
	}

	/// <summary>
	/// Returns the reason code of the first revocation-reason subpacket, or 0 for v3 or when none
	/// exists.
	/// </summary>
	public int GetRevocationCode()
	{
		if (IsSubpacket() == 3)
		{
			return 0;
		}
		else
		{
			RevocationReasonSubpacket subpacket = (RevocationReasonSubpacket)this.FindSubpacket(29);
			if (subpacket != null)
			{
				return subpacket.IsSubpacket();
			}
		}
		return 0;
	}

	public void SetRevocationCode(int code)
	{
		RevocationReasonSubpacket subpacket = (RevocationReasonSubpacket)this.FindSubpacket(29);
		if (subpacket == null)
		{
			RevocationReasonSubpacket created = (RevocationReasonSubpacket)CreateSubpacket(29, false);
			created.SetReasonCode(code);
			this.GetHashedSubpackets().Add(created);
		}
		else
		{
			subpacket.SetReasonCode(code);
		}
		base.MarkDirty();
	}

	/// <summary>
	/// Returns the empty string for v3 or when no reason subpacket exists.
	/// </summary>
	public string GetRevocationReason()
	{
		if (IsSubpacket() == 3)
		{
			return "";
		}
		else
		{
			RevocationReasonSubpacket subpacket = (RevocationReasonSubpacket)this.FindSubpacket(29);
			if (subpacket != null)
			{
				return subpacket.MarkNeedsParse();
			}
		}
		return "";
	}

	/// <summary>
	/// SetRevocationCode and SetRevocationReason share one subpacket; whichever runs first creates
	/// it and the other updates that same instance.
	/// </summary>
	public void SetRevocationReason(string reason)
	{
		RevocationReasonSubpacket subpacket = (RevocationReasonSubpacket)this.FindSubpacket(29);
		if (subpacket == null)
		{
			RevocationReasonSubpacket created = (RevocationReasonSubpacket)CreateSubpacket(29, false);
			created.SetReason(reason);
			this.GetHashedSubpackets().Add(created);
		}
		else
		{
			subpacket.SetReason(reason);
		}
		base.MarkDirty();
	}

	/// <summary>
	/// Appends rather than replaces, so output must start empty if only the preference bytes are
	/// wanted. v3 packets and v4 packets without the subpacket get the 8-byte default from the
	/// PgpConstants array named in the call.
	/// </summary>
	public void GetPreferredSymmetricAlgorithms(ByteBuffer2 output)
	{
		if (IsSubpacket() == 3)
		{
			output.AppendBytes(PgpConstants.PreferredHashes, 8); // default intended for V3
			return;
		}
		PreferredSymmetricAlgorithmsSubpacket subpacket = (PreferredSymmetricAlgorithmsSubpacket)this.FindSubpacket(11);
		if (subpacket == null)
		{
			output.AppendBytes(PgpConstants.PreferredHashes, 8); // The same to V3
			return;
		}
		else
		{
			output.AppendBytes(subpacket.GetBytes(), subpacket.GetBytesLength());
		}
	}

	/// <summary>
	/// Same pattern as the symmetric list, with a 7-byte default.
	/// </summary>
	public void GetPreferredHashAlgorithms(ByteBuffer2 output)
	{
		if (IsSubpacket() == 3)
		{
			output.AppendBytes(PgpConstants.PreferredCiphers, 7); // default intended for V3
			return;
		}
		PreferredHashAlgorithmsSubpacket subpacket = (PreferredHashAlgorithmsSubpacket)this.FindSubpacket(21);
		if (subpacket == null)
		{
			output.AppendBytes(PgpConstants.PreferredCiphers, 7); // The same to V3
			return;
		}
		else
		{
			output.AppendBytes(subpacket.GetBytes(), subpacket.GetBytesLength());
		}
	}

	/// <summary>
	/// Same pattern, with a 4-byte default.
	/// </summary>
	public void GetPreferredCompressionAlgorithms(ByteBuffer2 output)
	{
		// default intended for V3
		if (IsSubpacket() == 3)
		{
			output.AppendBytes(PgpConstants.PreferredCompressions, 4);
			return;
		}

		PreferredCompressionAlgorithmsSubpacket subpacket = (PreferredCompressionAlgorithmsSubpacket)this.FindSubpacket(22);
		if (subpacket == null)
		{
			output.AppendBytes(PgpConstants.PreferredCompressions, 4); // The same to V3
			return;
		}
		else
		{
			output.AppendBytes(subpacket.GetBytes(), subpacket.GetBytesLength());
		}
	}

	/// <summary>
	/// Only versions 3 and 4 pass; anything else throws CodedException 108 with the rejected number
	/// in the message.
	/// </summary>
	private void CheckVersion(int value)
	{
		if (value != 3 && value != 4)
		{
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Do not support version ");
			message.AppendNumber(value);
			message.Append("  signature packet");
			throw new CodedException(108, message.GetText());
		}
	}

	/// <summary>
	/// Returns the first subpacket whose tag matches, searching the hashed list before the unhashed
	/// one, so a hashed entry wins over an unhashed duplicate; null when neither list has it.
	/// Callers cast the result, so each tag has to map to the expected class through
	/// CreateSubpacket.
	/// </summary>
	private PgpPacket FindSubpacket(int type)
	{
		ObjectList list = this.GetHashedSubpackets();
		for (int i = 0; i < list.GetCount(); i++)
		{
			PgpPacket subpacket = (PgpPacket)list.Get(i);
			if (subpacket.GetTag() == type)
			{
				return subpacket;
			}
		}
		list = this.IsNewFormat();
		for (int j = 0; j < list.GetCount(); j++)
		{
			PgpPacket subpacket = (PgpPacket)list.Get(j);
			if (subpacket.GetTag() == type)
			{
				return subpacket;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns false without calling the public-key check when the digest is shorter than 2 bytes,
	/// the stored left-16 value isn't exactly 2 bytes, or the first two digest bytes differ from
	/// it. Otherwise PgpHelper.VerifySignature checks both signature values against the digest,
	/// using the hash named by the packet's hash algorithm.
	/// </summary>
	private bool VerifyDigest(PublicKeyPacket key, byte[] digest, int digestLength)
	{
		this.CheckVersion(IsSubpacket());
		if (digestLength < 2 || MarkDirty() != 2)
		{
			return false;
		}
		if (digest[0] != GetHashLeft16()[0] || digest[1] != GetHashLeft16()[1])
		{
			return false;
		}
		return PgpHelper.VerifySignature(key.GetPublicKeyParameters(),
		this.GetSignatureValue1(), GetSignatureValue1Length(), GetSignatureValue2(), GetSignatureValue2Length(), digest, digestLength, PgpHelper.GetHashName(this.GetHashAlgorithm()));
	}

	/// <summary>
	/// Stores the first two digest bytes, signs the digest with the key parameters unlocked by
	/// passphrase, stores the signature values and finally records the signer's key ID as issuer. A
	/// CryptoException from unlocking or signing becomes CodedException 120; by then the left-16
	/// bytes are already set but the issuer is not.
	/// </summary>
	private void SignDigest(SecretKeyPacket key, string passphrase, byte[] digest, int digestLength)
	{
		this.CheckVersion(IsSubpacket());
		SetHashLeft16(digest, 2);
		ByteBuffer2 keyId;
		try
		{
			object keyParameters = key.GetKeyParameters(passphrase);
			ByteBuffer2 signature = new ByteBuffer2();
			PgpHelper.CreateSignature(keyParameters, digest, digestLength, PgpHelper.GetHashName(this.GetHashAlgorithm()), signature);
			// For algorithm 17 the output holds two integers back to back and is cut at half its
			// length, so 40 bytes give 20 and 20, and an odd 41 give 20 and 21.
			if (IsCritical() == 17)
			{
				// DSA contains two integers
				int half = signature.GetLength() / 2;
				signatureValue1.SetBytes(signature.GetBuffer(), half); // DSA R
				this.signatureValue2.SetBytes(signature.GetBytesFrom(half), signature.GetLength() - half); // DSA S
			}
			else
			{ // RSA and other only contains one integers
				signatureValue1.SetBytes(signature.GetBuffer(), signature.GetLength());
				this.signatureValue2.Clear();
			}
		}
		catch (CryptoException ex)
		{
			throw new CodedException(ex, 120, PgpHelper.GetPgpPacketError(120));
		}
		keyId = new ByteBuffer2();
		key.GetKeyId(keyId);
		SetIssuerKeyId(keyId.GetBuffer(), keyId.GetLength());
	}

	/// <summary>
	/// Finishes a hash that already holds the signed data. v4 adds the hashed body prefix, the
	/// bytes 4 and 255, and a 4-byte hashed length as the final tail; v3 adds the signature type
	/// byte and the creation timestamp. The digest is appended to output. A null hash throws
	/// CodedException 508 and a CryptoException is wrapped.
	/// </summary>
	private void ComputeDigest(HashAlgorithmBase hash, ByteBuffer2 output)
	{
		if (hash == null)
		{
			throw new CodedException(508, "hash is null, should not happen!");
		}
		this.CheckVersion(IsSubpacket());
		byte[] trailer = new byte[2];
		try
		{
			ByteBuffer2 tail = new ByteBuffer2();
			if (IsSubpacket() == 4)
			{
				trailer[0] = 4;
				trailer[1] = 255;
				PgpHelper.HashRange(hash, GetBody(), 0, GetHashedLength());
				PgpHelper.HashBytes(hash, trailer, 2);
				// Add the ending fields:
				PgpPacket.WriteNumber(tail, GetHashedLength(), 4);
			}
			else if (IsSubpacket() == 3)
			{
				PgpPacket.WriteNumber(tail, GetSignatureType(), 1);
				PgpPacket.WriteTimestamp(tail, GetCreationTime());
			}
			PgpHelper.FinishHash(hash, tail.GetBuffer(), tail.GetLength());
			PgpHelper.AppendDigest(hash, output);
		}
		catch (CryptoException ex)
		{
			throw new CodedException(ex);
		}
	}

	/// <summary>
	/// Builds the digest for key-related and literal data signatures with a hash created from this
	/// packet's hash algorithm. Except for tag 11 targets, hashing starts with byte 153, a 2-byte
	/// key body length and the key body. The target's tag then decides which signature types are
	/// allowed and what else is hashed, and the same v4 or v3 trailer as ComputeDigest ends the
	/// hash.
	/// </summary>
	private void ComputePacketDigest(PublicKeyPacket key, PgpPacket packet, ByteBuffer2 output)
	{
		this.CheckVersion(IsSubpacket());
		PgpPacket target = packet;
		ByteBuffer2 buffer = new ByteBuffer2();
		try
		{
			// Only the first count entries are checked, so unused slots left at 0 never match by
			// accident.
			int[] allowedTypes = new int[5];
			byte[] prefix = new byte[2];
			HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(this.GetHashAlgorithm());
			if (target.GetTag() != 11)
			{
				prefix[0] = 153;
				PgpHelper.HashBytes(hash, prefix, 1);
				buffer.Clear();
				PgpPacket.WriteNumber(buffer, key.GetBodyLength2(), 2); // Length of the public-key data
				PgpHelper.HashBytes(hash, buffer.GetBuffer(), buffer.GetLength());
				PgpHelper.HashBytes(hash, ((PgpPacket)key).GetBody(), key.GetBodyLength2()); // data
			}
			if (target.GetTag() == 13)
			{
				// Tag 13 targets accept types 16 to 19; v4 prefixes the target body with byte 180
				// and a 4-byte length, while v3 hashes the body alone.
				allowedTypes[0] = 16;
				allowedTypes[1] = 17;
				allowedTypes[2] = 18;
				allowedTypes[3] = 19;
				prefix[0] = 180;
				this.CheckSignatureType(allowedTypes, 4);
				if (IsSubpacket() == 4)
				{ // for V4
					PgpHelper.HashBytes(hash, prefix, 1);
					buffer.Clear();
					PgpPacket.WriteNumber(buffer, target.GetBodyLength(), 4);
					PgpHelper.HashBytes(hash, buffer.GetBuffer(), buffer.GetLength());
				}
				PgpHelper.HashBytes(hash, target.GetBody(), target.GetBodyLength());
			}
			else if (target.GetTag() == 6 || target.GetTag() == 14 || target.GetTag() == 5 || target.GetTag() == 7)
			{
				// Tags 6, 14, 5 and 7 accept types 24, 25, 40, 32 and 31; only 24, 25 and 40 hash
				// the target as a second key with the same 153 prefix, so 32 and 31 cover the
				// first key alone. For those three types the target must be a PublicKeyPacket or
				// the cast throws.
				allowedTypes[0] = 24;
				allowedTypes[1] = 25;
				allowedTypes[2] = 40;
				allowedTypes[3] = 32;
				allowedTypes[4] = 31;
				this.CheckSignatureType(allowedTypes, 5);
				if (GetSignatureType() == 24 || GetSignatureType() == 25 || GetSignatureType() == 40)
				{
					prefix[0] = 153;
					PublicKeyPacket subkey = (PublicKeyPacket)target;
					PgpHelper.HashBytes(hash, prefix, 1);
					buffer.Clear();
					PgpPacket.WriteNumber(buffer, subkey.GetBodyLength2(), 2);
					PgpHelper.HashBytes(hash, buffer.GetBuffer(), buffer.GetLength());
					PgpHelper.HashBytes(hash, ((PgpPacket)subkey).GetBody(), subkey.GetBodyLength2());
				}
			}
			else if (target.GetTag() == 11)
			{
				// Tag 11 targets accept types 0 and 1 and hash only the literal data, with no key
				// prefix.
				allowedTypes[0] = 0;
				allowedTypes[1] = 1; // for cleartext document signature
				LiteralDataPacket literal = (LiteralDataPacket)target;
				this.CheckSignatureType(allowedTypes, 2);
				PgpHelper.HashBytes(hash, literal.GetData(), literal.GetDataLength());
			}
			else
			{
				throw new CodedException(112, "Unsupported signature type.");
			}
			// The trailer matches ComputeDigest; buffer is cleared first so earlier length bytes
			// are not carried into the tail.
			if (IsSubpacket() == 4)
			{
				prefix[0] = 4;
				prefix[1] = 255;
				PgpHelper.HashBytes(hash, GetBody(), GetHashedLength());
				PgpHelper.HashBytes(hash, prefix, 2);
				buffer.Clear();
				PgpPacket.WriteNumber(buffer, GetHashedLength(), 4);
			}
			else if (IsSubpacket() == 3)
			{
				buffer.Clear();
				PgpPacket.WriteNumber(buffer, GetSignatureType(), 1);
				PgpPacket.WriteTimestamp(buffer, GetCreationTime());
			}
			PgpHelper.FinishHash(hash, buffer.GetBuffer(), buffer.GetLength());
			PgpHelper.AppendDigest(hash, output);
		}
		catch (CryptoException ex)
		{
			throw new CodedException(ex);
		}
	}

	/// <summary>
	/// Throws CodedException 111 unless the signature type equals one of the first count entries; a
	/// null array always throws.
	/// </summary>
	private void CheckSignatureType(int[] allowedTypes, int count)
	{
		if (allowedTypes != null)
		{
			for (int i = 0; i < count; i++)
			{
				if (GetSignatureType() == allowedTypes[i])
				{
					return;
				}
			}
		}
		throw new CodedException(111, "Unexpected signature type.");
	}

	/// <summary>
	/// v3 writes version, the byte 5, type, timestamp and issuer bytes, then the two algorithm
	/// bytes; v4 writes version, type, the algorithms and the two subpacket areas. Both end with
	/// the left-16 bytes and each non-empty signature value as an MPI. An unsupported version
	/// throws before anything is written.
	/// </summary>
	protected internal override void WriteBody(ByteBuffer2 output)
	{
		this.CheckVersion(version);
		PgpPacket.WriteNumber(output, version, 1);
		if (version == 3)
		{
			PgpPacket.WriteNumber(output, 5, 1);
		}
		PgpPacket.WriteNumber(output, signatureType, 1);
		if (version == 3)
		{
			PgpPacket.WriteTimestamp(output, creationTime);
			PgpPacket.WriteFixedBytes(output, issuerKeyId.GetBuffer(), issuerKeyId.GetLength());
		}
		// important to store these algorithm information
		PgpPacket.WriteNumber(output, publicKeyAlgorithm, 1);
		PgpPacket.WriteNumber(output, hashAlgorithm, 1);
		if (version == 4)
		{
			WriteSubpackets(output, hashedSubpackets);
			// Counts every byte written so far, so it equals the hashed prefix from body offset 0
			// when output starts empty.
			hashedLength = output.GetLength();
			WriteSubpackets(output, unhashedSubpackets);
		}
		output.AppendBytes(hashLeft16.GetBuffer(), hashLeft16.GetLength());
		if (signatureValue1.GetLength() > 0)
		{
			PgpPacket.WriteMpi(output, signatureValue1.GetBuffer(), signatureValue1.GetLength());
		}
		if (this.signatureValue2.GetLength() > 0)
		{
			PgpPacket.WriteMpi(output, this.signatureValue2.GetBuffer(), this.signatureValue2.GetLength());
		}
	}

	/// <summary>
	/// Mirrors WriteBody. v3 requires the byte 5 after the version and throws 105 otherwise.
	/// Signature values are read only while data remains, so a body that ends after the left-16
	/// bytes leaves both empty.
	/// </summary>
	protected internal override void ReadBody()
	{
		version = this.ReadNumber(1);
		this.CheckVersion(version);
		if (version == 3 && this.ReadNumber(1) != 5)
		{
			throw new CodedException(105, "Unexpected data.");
		}
		signatureType = this.ReadNumber(1);
		if (version == 3)
		{
			creationTime = ReadTimestamp();
			issuerKeyId.Clear();
			CopyEightBytes(issuerKeyId);
		}
		publicKeyAlgorithm = this.ReadNumber(1);
		hashAlgorithm = this.ReadNumber(1);
		if (version == 4)
		{
			hashedSubpackets.Clear();
			ReadSubpackets(hashedSubpackets);
			// The read position just after the hashed area is the hashed prefix length, matching
			// what WriteBody records.
			hashedLength = GetPosition();
			unhashedSubpackets.Clear();
			ReadSubpackets(unhashedSubpackets);
		}
		hashLeft16.Clear();
		this.CopyBytes(hashLeft16, 2);
		signatureValue1.Clear();
		if (HasRemaining())
		{
			ReadMpiValue(signatureValue1);
		}
		this.signatureValue2.Clear();
		if (HasRemaining())
		{
			ReadMpiValue(this.signatureValue2);
		}
	}

	/// <summary>
	/// Reads a 2-byte area length, then subpackets until that many bytes are used. Each subpacket
	/// starts with a length of 1, 2 or 5 bytes, followed by a type byte whose low 7 bits give the
	/// subpacket type and whose top bit marks it critical; the length includes the type byte. An
	/// area length of zero adds nothing, and any length running past the area throws 105.
	/// </summary>
	private void ReadSubpackets(ObjectList list)
	{
		base.EnsureAvailable(2);
		int length = this.ReadNumber(2);
		if (length > 0)
		{
			base.EnsureAvailable(length);
			int end = position + length;
			while (position < end)
			{
				int subpacketLength = GetBody()[position++] & 255;
				if (subpacketLength >= 192 && subpacketLength <= 223)
				{
					if (position >= end)
					{
						throw new CodedException(105, "Unexpected data.");
					}
					// Two-byte form: a first byte of 200 and a second of 10 give (8 << 8) + 10 +
					// 192 = 2250. The subtraction binds tighter than the shift.
					subpacketLength = (subpacketLength - 192 << 8) + (GetBody()[position++] & 255) + 192;
				}
				else if (subpacketLength == 255)
				{
					// Form 255 takes the next four bytes as the length; first bytes from 224 to
					// 254 match no branch and act as one-byte lengths.
					if (end - position < 4)
					{
						throw new CodedException(105, "Unexpected data.");
					}
					subpacketLength = PgpHelper.ReadInt32(GetBody(), position, 4);
					position += 4;
				}
				// A length of zero would leave no type byte, and one longer than the rest of the
				// area would read past it.
				if (subpacketLength < 1 || subpacketLength > end - position)
				{
					throw new CodedException(105, "Unexpected data.");
				}
				byte type = GetBody()[position++];
				PgpPacket subpacket = CreateSubpacket(type & 127, PgpHelper.IsBitSet(type, 7));
				// The stored body excludes the type byte counted in the length.
				subpacketLength--;
				subpacket.SetBody(StringUtil2.CopyOfRange(GetBody(), position, subpacketLength), subpacketLength);
				position += subpacketLength;
				list.Add(subpacket);
			}
		}
	}

	/// <summary>
	/// Serializes each subpacket with the length forms that ReadSubpackets accepts, preceded by the
	/// total area size as a 2-byte number. A null list writes an area length of 0.
	/// </summary>
	private static void WriteSubpackets(ByteBuffer2 output, ObjectList list)
	{
		ByteBuffer2 data = new ByteBuffer2();
		ByteBuffer2 body = new ByteBuffer2();
		for (int i = 0; list != null && i < list.GetCount(); i++)
		{
			PgpPacket subpacket = (PgpPacket)list.Get(i);
			if (!subpacket.IsSubpacket())
			{
				throw new CodedException(106, PgpHelper.GetPgpPacketError(106));
			}
			body.SetBytes(subpacket.GetBody(), subpacket.GetBodyLength());
			int length = body.GetLength() + 1; // body length + tag length
			byte type;
			// Lengths (body plus type byte) up to 191 take one byte, 192 to 8383 take two, and
			// larger ones take byte 255 plus four. For 2250 the remainder 2058 gives 8 + 192 = 200
			// and 2058 & 255 = 10, which ReadSubpackets turns back into 2250; 8383 is the largest
			// two-byte length, with first byte 223.
			if (length > 8383)
			{
				// using 5 octet new length
				data.AppendByte(255);
				PgpHelper.AppendLongBytes(data, (long)length, 4);
			}
			else if (length >= 192)
			{
				// using 2 octet new length
				int remainder = length - 192;
				data.AppendByte((byte)((remainder >> 8) + 192));
				data.AppendByte((byte)(remainder & 255));
			}
			else
			{
				// using 1 octet new length
				data.AppendByte((byte)(length & 255));
			}
			type = (byte)(subpacket.GetTag() & 255);
			// The critical flag goes in the top bit of the type byte, where ReadSubpackets looks
			// for it.
			if (subpacket.IsCritical())
			{
				type |= 128;
			}
			data.AppendByte(type);
			data.AppendBytes(body.GetBuffer(), body.GetLength());
		}
		PgpPacket.WriteNumber(output, data.GetLength(), 2);
		output.AppendBytes(data.GetBuffer(), data.GetLength());
	}

	// Obtains an object which inherits PgpPacket, according sub-packet type
	private static PgpPacket CreateSubpacket(int type, bool critical)
	{
		// Maps a subpacket type to its class. Known types are built by constructors that pass
		// false for critical, so the critical argument is applied only in the default case, which
		// wraps the body in a plain PgpPacket.
		PgpPacket packet = null;
		switch (type)
		{
			case 2:
				packet = new SignatureCreationTimeSubpacket();
				break;
			case 3:
				packet = new SignatureExpirationTimeSubpacket();
				break;
			case 4:
				packet = new ExportableCertificationSubpacket();
				break;
			case 5:
				packet = new TrustSignatureSubpacket();
				break;
			case 6:
				packet = new RegularExpressionSubpacket();
				break;
			case 7:
				packet = new RevocableSubpacket();
				break;
			case 9:
				packet = new KeyExpirationTimeSubpacket();
				break;
			case 10:
				packet = new PlaceholderSubpacket();
				break;
			case 11:
				packet = new PreferredSymmetricAlgorithmsSubpacket();
				break;
			case 12:
				packet = new RevocationKeySubpacket();
				break;
			case 16:
				packet = new IssuerSubpacket();
				break;
			case 20:
				packet = new NotationDataSubpacket();
				break;
			case 21:
				packet = new PreferredHashAlgorithmsSubpacket();
				break;
			case 22:
				packet = new PreferredCompressionAlgorithmsSubpacket();
				break;
			case 23:
				packet = new KeyServerPreferencesSubpacket();
				break;
			case 24:
				packet = new PreferredKeyServerSubpacket();
				break;
			case 25:
				packet = new PrimaryUserIdSubpacket();
				break;
			case 26:
				packet = new PolicyUriSubpacket();
				break;
			case 27:
				packet = new KeyFlagsSubpacket();
				break;
			case 28:
				packet = new SignerUserIdSubpacket();
				break;
			case 29:
				packet = new RevocationReasonSubpacket();
				break;
			case 30:
				packet = new FeaturesSubpacket();
				break;
			case 31:
				packet = new SignatureTargetSubpacket();
				break;
			case 32:
				packet = new EmbeddedSignatureSubpacket();
				break;
			default:
				packet = new PgpPacket();
				packet.SetSubpacket(type, critical);
				break;
		}
		return packet;
	}

	/// <summary>
	/// base.ToString is called first to fill summaryBuffer. This method then appends the signature
	/// fields, then the subpacket sections for v4 or the creation time and issuer for v3, and
	/// finally the left-16 bytes and any signature values.
	/// </summary>
	public override string ToString()
	{
		base.ToString();
		summaryBuffer.Append("\r\n\tVersion: ");
		summaryBuffer.AppendNumber(IsSubpacket());
		summaryBuffer.Append("\r\n\tSignature Type: ");
		summaryBuffer.AppendNumber(GetSignatureType());
		summaryBuffer.Append(", ");
		summaryBuffer.Append(PgpHelper.GetSignatureTypeName(GetSignatureType()));
		summaryBuffer.Append("\r\n\tPublic-key Algorithm: ");
		summaryBuffer.Append(PgpHelper.GetPublicKeyName(IsCritical()));
		summaryBuffer.Append("\r\n\tHash Algorithm: ");
		summaryBuffer.Append(PgpHelper.GetHashName(this.GetHashAlgorithm()));
		if (IsSubpacket() == 4)
		{
			PgpPacket.WriteSubpacketSection("Hashed Subpacket", this.GetHashedSubpackets(), summaryBuffer);
			PgpPacket.WriteSubpacketSection("Unhashed Subpacket", this.IsNewFormat(), summaryBuffer);
		}
		else if (IsSubpacket() == 3)
		{
			summaryBuffer.Append("\r\n\tCreation Time: ");
			PgpHelper.AppendFormattedDate(GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", summaryBuffer);
			summaryBuffer.Append("\r\n\tIssuer KeyId: ");
			PgpHelper.AppendSaltString(GetIssuerKeyId(), 8, summaryBuffer);
		}
		summaryBuffer.Append("\r\n\tLeft 16 bits Hash: ");
		PgpHelper.AppendSaltString(GetHashLeft16(), MarkDirty(), summaryBuffer);
		if (GetSignatureValue1Length() > 0)
		{
			summaryBuffer.Append("\r\n\tSigned Data1: ");
			PgpHelper.AppendSaltString(this.GetSignatureValue1(), GetSignatureValue1Length(), summaryBuffer);
		}
		if (GetSignatureValue2Length() > 0)
		{
			summaryBuffer.Append("\r\n\tSigned Data2: ");
			PgpHelper.AppendSaltString(GetSignatureValue2(), GetSignatureValue2Length(), summaryBuffer);
		}
		return summaryBuffer.GetText();
	}
}

}

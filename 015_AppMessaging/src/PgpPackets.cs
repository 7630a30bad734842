using System;
using System.Data.Common;

namespace App.Messaging {
internal sealed class PacketCodec {

	//Returns a empty PGP Packet object
	/// <summary>
	/// Creates a specific instance of PGPPacket for the given tag
	/// </summary>
	/// <param name="tag">Tag to create corresponding instance of PGPPacket for</param>
	/// <returns>Instance of PGPPacket corresponding to the specified tag</returns>
	public static PgpPacket CreatePacket(byte tag) {
		bool newFormat = PgpHelper.IsBitSet(tag, 6);
		int packetTag = PgpHelper.GetPacketTag(tag);
		if (packetTag <= 0 || packetTag >= 20) {
			return null;
		}
		PgpPacket packet = null;
		switch (packetTag) {
		case 1:
			packet = new EncryptedSessionKeyPacket();
			break;
		case 11:
			packet = new LiteralDataPacket();
			break;
		case 8:
			packet = new CompressedDataPacket();
			break;
		case 3:
			packet = new SymmetricKeyEncryptedSessionKeyPacket();
			break;
		case 4:
			packet = new OnePassSignaturePacket();
			break;
		case 9:
			packet = new SymmetricallyEncryptedPacket();
			break;
		case 18:
			packet = new SymmetricallyEncryptedIntegrityPacket();
			break;
		case 5:
			packet = new SecretKeyPacket();
			break;
		case 7:
			packet = new SecretSubkeyPacket();
			break;
		case 14:
			packet = new PublicSubkeyPacket();
			break;
		case 6:
			packet = new PublicKeyPacket();
			break;
		case 2:
			packet = new SignaturePacket();
			break;
		case 17:
			packet = new UserAttributePacket();
			break;
		case 12:
			packet = new TrustPacket();
			break;
		case 10:
			packet = new MarkerPacket();
			break;
		case 19:
			packet = new ModificationDetectionPacket();
			break;
		case 13:
			packet = new UserIdPacket();
			break;
		default:
			packet = new PgpPacket();
			packet.SetTag(packetTag);
			break;
		}
		packet.SetNewFormat(newFormat);
		return packet;
	}
	//True if the packet has no body data, false otherwise
	/// <summary>
	/// True if the packet has no body data, false otherwise
	/// </summary>
	/// <param name="packet">packet to check</param>
	/// <returns>True if the packet has no body data, false otherwise</returns>
	public static bool IsBodyEmpty(PgpPacket packet) {
		return packet.GetBodyLength() <= 0;
	}
	//Reads in a packet belonging to the PGP Stream from the given buffer and fills up the corresponding attributes 
	/// <summary>
	/// Reads in a packet belonging to the PGP Stream from the given buffer and fills up the corresponding attributes 
	/// </summary>
	/// <param name="packets">PGP stream object to store the packet in</param>
	/// <param name="data">buffer to read data from</param>
	/// <param name="length">length to read</param>
	public static void ParseFrom(ObjectList packets, byte[] data, int length) {
		ParsePackets(packets, data, 0, length);
	}
	//Reads in a packet belonging to the PGP Stream from the given buffer and fills up the corresponding attributes 
	/// <summary>
	/// Reads in a packet belonging to the PGP Stream from the given buffer and fills up the corresponding attributes 
	/// </summary>
	/// <param name="packets">PGP stream object to store the packet in</param>
	/// <param name="data">buffer to read data from</param>
	/// <param name="offset">offset to begin reading from</param>
	/// <param name="length">length to read</param>
	public static void ParsePackets(ObjectList packets, byte[] data, int offset, int length) {
		int end = offset + length;
		if (data == null || PgpHelper.GetLength(data) < end) {
			return;
		}
		ByteBuffer2 body = new ByteBuffer2();
		byte[] lengthBytes = new byte[5];
		while (offset < end) {
			body.Reset();
			byte header = data[offset++];
			if (!PgpHelper.IsBitSet(header, 7)) {
				throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
			}
			PgpPacket packet = CreatePacket(header);
			if (packet == null) {
				throw new CodedException(107, PgpHelper.GetPgpPacketError(107));
			}
			do {
				if (packet.IsNewFormat()) {
					if (offset >= end) {
						throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
					}
					lengthBytes[0] = data[offset++];
				} else {
					lengthBytes[0] = header;
				}
				int extraBytes = PgpPacket.ParseLength(lengthBytes, packet.IsNewFormat(), true);
				if (extraBytes < 0 || extraBytes > lengthBytes.Length - 1 || extraBytes > end - offset) {
					throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
				}
				for (int i = 0; i < extraBytes; i++) {
					lengthBytes[i + 1] = data[offset++];
				}
				int bodyLength = PgpPacket.ParseLength(lengthBytes, packet.IsNewFormat(), false);
				if (!packet.IsNewFormat() && bodyLength < 0) {
					body.Append(StringUtil2.CopyRange(data, offset, end - offset));
					offset = end;
					break;
				}
				if (bodyLength < 0 || bodyLength > end - offset) {
					throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
				}
				body.Append(StringUtil2.CopyRange(data, offset, bodyLength));
				offset += bodyLength;
			}
			while (packet.IsNewFormat() && PgpPacket.IsPartialLengthByte(lengthBytes[0]));
			packet.SetBody(body.GetBuffer(), body.CountBytes());
			packets.Add(packet);
		}
	}
	//Parses data read from the input stream, inserts the new PGP Packet into the given PGP Stream object
	/// <summary>
	/// Parses data read from the input stream, inserts the new PGP Packet into the given PGP Stream object
	/// </summary>
	/// <param name="source"> input stream to read data from</param>
	/// <param name="packets">PGP Stream object to store the sub packet in</param>
	public static void ReadPackets(IPacketSource source, ObjectList packets) {
		PgpPacket packet = null;
		int read = 0;
		read = source.lC();
		if (read <= 0) {
			return;
		}
		byte header = (byte)(read & 0xFF);
		if (!PgpHelper.IsBitSet(header, 7)) {
			throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
		}
		packet = CreatePacket(header);
		if (packet == null) {
			throw new CodedException(107, PgpHelper.GetPgpPacketError(107));
		}
		packets.Add(packet);
		byte[] lengthBytes = new byte[5];
		byte[] chunk = new byte[131072];
		ByteBuffer2 body = new ByteBuffer2();
		while (true) {
			if (packet.IsNewFormat()) {
				read = source.lC();
				if (read < 0) {
					throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
				}
				lengthBytes[0] = (byte)read;
			} else {
				lengthBytes[0] = header;
			}
			int extraBytes = 0;
			extraBytes = PgpPacket.ParseLength(lengthBytes, packet.IsNewFormat(), true);
			for (int i = 0; i < extraBytes; i++) {
				read = source.lC();
				if (read < 0) {
					throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
				}
				lengthBytes[i + 1] = (byte)read;
			}
			int bodyLength = PgpPacket.ParseLength(lengthBytes, packet.IsNewFormat(), false);
			if (packet.IsStreamed()) {
				StreamPacket streamPacket = (StreamPacket)packet;
				streamPacket.SetInput(source);
				if (packet.IsNewFormat()) {
					streamPacket.SetNewFormat(PgpPacket.IsPartialLengthByte(lengthBytes[0]));
				}
				if (packet.GetTag() == 11) {
					LiteralDataPacket literalPacket = (LiteralDataPacket)packet;
					read = source.GY(chunk, streamPacket.GetPacketTag());
					if (read < streamPacket.GetPacketTag()) {
						throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
					}
					streamPacket.SetRemainingLength(bodyLength - streamPacket.GetPacketTag() - literalPacket.GetHeaderLength(chunk));
					bodyLength = literalPacket.GetHeaderLength(chunk);
					body.SetFromStart(chunk, streamPacket.GetPacketTag());
				} else {
					streamPacket.SetRemainingLength(bodyLength - streamPacket.GetPacketTag());
					bodyLength = streamPacket.GetPacketTag();
				}
				while (bodyLength > 0) {
					read = source.GY(chunk, (bodyLength != -1 && bodyLength < 131072) ? bodyLength : 131072);
					if (read > 0) {
						body.SetFromStart(chunk, read);
						bodyLength -= read;
					} else {
						throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
					}
				}
			} else {
				while (bodyLength > 0 || bodyLength == -1) {
					read = source.GY(chunk, (bodyLength != -1 && bodyLength < 131072) ? bodyLength : 131072);
					if (read > 0) {
						body.SetFromStart(chunk, read);
						if (bodyLength != -1) {
							bodyLength -= read;
						}
					} else {
						if (bodyLength == -1) {
							break;
						}
						throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
					}
				}
			}
			if (!packet.IsNewFormat() || !PgpPacket.IsPartialLengthByte(lengthBytes[0]) || packet.IsStreamed()) {
				break;
			}
		}
		packet.SetBody(body.GetBuffer(), body.CountBytes());
	}
	//Converts PGPPacket objects in the PGPStream object to a byte array containing the data for the entire stream
	/// <summary>
	/// Converts PGPPacket objects in the PGPStream object to a byte array containing the data for the entire stream
	/// </summary>
	/// <param name="packets">PGPStream object to convert</param>
	/// <param name="output">byte buffer to store the raw data in</param>
	public static void EncodePackets(ObjectList packets, ByteBuffer2 output) {
		if (packets == null) {
			return;
		}
		EncodePacketRange(packets, 0, packets.Size(), output);
	}
	//Converts PGPPacket objects in the PGPStream object to a byte array containing the data for the entire stream
	/// <summary>
	/// Converts PGPPacket objects in the PGPStream object to a byte array containing the data for the entire stream
	/// </summary>
	/// <param name="packets">PGPStream object to convert</param>
	/// <param name="start">index of the first packet to convert</param>
	/// <param name="end">index at which to stop converting</param>
	/// <param name="output">byte buffer to store the raw data in</param>
	public static void EncodePacketRange(ObjectList packets, int start, int end, ByteBuffer2 output) {
		ByteBuffer2 body = new ByteBuffer2();
		for (int i = start; packets != null && i < end; i++) {
			PgpPacket packet = (PgpPacket)packets.Get(i);
			int tagByte = 128;
			body.SetFromStart(packet.GetBody(), packet.GetBodyLength());
			if (packet.IsNewFormat()) {
				tagByte |= 64;
				tagByte |= (packet.GetTag() & 0x3F);
				output.AppendByte((byte)(tagByte & 0xFF));
				PgpPacket.WriteLength(output, body.CountBytes(), false);
			} else {
				tagByte |= ((packet.GetTag() & 0xF) << 2);
				int lengthSize = 0;
				if (body.CountBytes() > 65535) {
					tagByte |= 2;
					lengthSize = 4;
				} else if (body.CountBytes() > 255) {
					tagByte |= 1;
					lengthSize = 2;
				} else {
					lengthSize = 1;
				}
				output.AppendByte((byte)(tagByte & 0xFF));
				PgpHelper.AppendLongBytes(output, body.CountBytes(), lengthSize);
			}
			output.SetFromStart(body.GetBuffer(), body.CountBytes());
		}
	}
}

}

namespace App.Messaging {

internal sealed class EncryptedSessionKeyPacket : PgpPacket {

    private int version;

    private int publicKeyAlgorithm;
    //Symmetric-key algorithm used to encrypt the following Symmetrically Encrypted Data packet.
    /// <summary>
    /// Symmetric-key algorithm used to encrypt the following Symmetrically Encrypted Data packet.
    /// </summary>
    private byte symmetricAlgorithm;
    //Key identifier of the public key
    /// <summary>
    /// Key identifier of the public key
    /// </summary>
    private ByteBuffer2 keyId = new ByteBuffer2();
    //Encrypted session key
    /// <summary>
    /// Encrypted session key
    /// </summary>
    private ByteBuffer2 encryptedValue1 = new ByteBuffer2();
    //Second encrypted value of the session key, used by ElGamal.
    /// <summary>
    /// Second encrypted value of the session key, used by ElGamal.
    /// </summary>
    private ByteBuffer2 encryptedValue2 = new ByteBuffer2();
    //Decrypted session key
    /// <summary>
    /// Decrypted session key
    /// </summary>
    private ByteBuffer2 sessionKey = new ByteBuffer2();
    /// <summary>
    /// Create a new Public-Key Encrypted Session Key Packet packet with default values
    /// </summary>
    public EncryptedSessionKeyPacket() {
        SetTag(1);
        version = 3;
        publicKeyAlgorithm = 1;
        symmetricAlgorithm = 3;
    }

    /// <summary>
    /// Get the version number of the packet for RFC4880
    /// </summary>
    /// <returns>The packet version number for RFC4880</returns>
    public int Reset() {
        base.EnsureParsed();
        return version;
    }
    //Get the public key id corresponding to the public key encrypted session key.
    /// <summary>
    /// Get the public key id corresponding to the public key encrypted session key.
    /// </summary>
    /// <returns>Byte array containing the public key id corresponding to the public key encrypted session key</returns>
    public byte[] GetKeyId() {
        base.EnsureParsed();
        return keyId.GetBuffer();
    }
    //Set the Key identifier of the public key
    /// <summary>
    /// Set the Key identifier of the public key
    /// </summary>
    /// <param name="value">byte array containing the Key identifier of the public key</param>
    /// <param name="length">number of bytes to use</param>
    public void SetKeyId(byte[] value, int length) {
        if (!keyId.ContentEquals(value, length)) {
            keyId.SetFromStart(value, length);
            MarkDirty();
        }
    }
    //Get the Public key algorithm required to decrypt the session key in this packet.
    /// <summary>
    /// Get the Public key algorithm required to decrypt the session key in this packet.
    /// </summary>
    /// <returns>Integer giving the Public key algorithm required to decrypt the session key</returns>
    public int IsSubpacket() {
        base.EnsureParsed();
        return publicKeyAlgorithm;
    }
    //Sets the Public key algorithm used to encrypt the session key in this packet.
    /// <summary>
    /// Sets the Public key algorithm used to encrypt the session key in this packet.
    /// </summary>
    /// <param name="algorithm">Public key algorithm used to encrypt the session key in this packet.</param>
    public void SetPublicKeyAlgorithm(int algorithm) {
        if (publicKeyAlgorithm != algorithm) {
            publicKeyAlgorithm = algorithm;
            MarkDirty();
        }
    }
    //Public key encrypted bytes of m if Public key algorithm isn't ElGamal
    //Public key encrypted bytes of another random session key number and the symmetrical key with its last two byte checksum in [mod p]
    /// <summary>
    /// Public key encrypted bytes of m if Public key algorithm isn't ElGamal
    /// Public key encrypted bytes of another random session key number and the symmetrical key with its last two byte checksum in [mod p]
    /// </summary>
    /// <returns>Byte array containing the public key encrypted bytes of m</returns>
    public byte[] GetBodyLength() {
        base.EnsureParsed();
        return encryptedValue1.GetBuffer();
    }
    //Length of the public key encrypted m
    /// <summary>
    /// Length of the public key encrypted m
    /// </summary>
    /// <returns>length of the public key encrypted bytes of m</returns>
    public int EnsureParsed() {
        base.EnsureParsed();
        return encryptedValue1.CountBytes();
    }
    //Sets the Public key encrypted bytes of m
    /// <summary>
    /// Sets the Public key encrypted bytes of m
    /// </summary>
    /// <param name="value">byte array containing the public key encrypted bytes of m</param>
    /// <param name="length">number of bytes to use</param>
    public void SetEncryptedValue1(byte[] value, int length) {
        encryptedValue1.SetFromStart(value, length);
        MarkDirty();
    }
    //Public key encrypted bytes of another random session key number and the symmetrical key with its last two byte checksum in [mod q]
    /// <summary>
    /// Public key encrypted bytes of another random session key number and the symmetrical key with its last two byte checksum in [mod q]
    /// </summary>
    /// <returns>Byte array containing the public key encrypted bytes of another random session key number and the symmetrical key</returns>
    public byte[] IsCritical() {
        base.EnsureParsed();
        return encryptedValue2.GetBuffer();
    }
    //Length of the public key encrypted bytes of another random session key number and the symmetrical key
    /// <summary>
    /// Length of the public key encrypted bytes of another random session key number and the symmetrical key
    /// </summary>
    /// <returns>Length of the public key encrypted bytes of another random session key number and the symmetrical key</returns>
    public int GetEncryptedValue2Length() {
        base.EnsureParsed();
        return encryptedValue2.CountBytes();
    }
    //Sets the Public key encrypted bytes of another random session key number and the symmetrical key
    /// <summary>
    /// Sets the Public key encrypted bytes of another random session key number and the symmetrical key
    /// </summary>
    /// <param name="value">Byte array containing the Public key encrypted bytes of another random session key number and the symmetrical key</param>
    /// <param name="length">number of bytes to use</param>
    public void SetEncryptedValue2(byte[] value, int length) {
        encryptedValue2.SetFromStart(value, length);
        MarkDirty();
    }
    //Get the symmetric-key algorithm supposed to be used to encrypt the following Symmetrically Encrypted Data packet
    /// <summary>
    /// Get the symmetric-key algorithm supposed to be used to encrypt the following Symmetrically Encrypted Data packet
    /// </summary>
    /// <returns>Get the symmetric-key algorithm supposed to be used to encrypt the following Symmetrically Encrypted Data packet in byte</returns>
    public byte GetSymmetricAlgorithm() {
        return symmetricAlgorithm;
    }
    //Sets the symmetric-key algorithm supposed to be used to encrypt the following Symmetrically Encrypted Data packet
    /// <summary>
    /// Sets the symmetric-key algorithm supposed to be used to encrypt the following Symmetrically Encrypted Data packet
    /// </summary>
    /// <param name="algorithm">New Symmetric key algorithm value to set</param>
    public void SetSymmetricAlgorithm(byte algorithm) {
        if (symmetricAlgorithm != algorithm) {
            symmetricAlgorithm = algorithm;
            MarkDirty();
        }
    }
    //Gets the decrypted session key.
    //Only applicable after calling DecryptSessionKey()
    /// <summary>
    /// Gets the decrypted session key.
    /// Only applicable after calling DecryptSessionKey()
    /// </summary>
    /// <returns>Decrypted session key</returns>
    public byte[] GetSessionKey() {
        return sessionKey.GetBuffer();
    }
    //Gets the length of the decrypted session key.
    //Only applicable after calling DecryptSessionKey()
    /// <summary>
    /// Gets the length of the decrypted session key.
    /// Only applicable after calling DecryptSessionKey()
    /// </summary>
    /// <returns>Length of the decrypted session key</returns>
    public int GetSessionKeyLength() {
        return sessionKey.CountBytes();
    }
    //Sets the Decrypted session key corresponding to the Public key encrypted session key
    /// <summary>
    /// Sets the Decrypted session key corresponding to the Public key encrypted session key
    /// </summary>
    /// <param name="value">Decrypted session key corresponding to the Public key encrypted session key</param>
    /// <param name="length">number of bytes to use</param>
    public void SetSessionKey(byte[] value, int length) {
        if (!sessionKey.ContentEquals(value, length)) {
            sessionKey.SetFromStart(value, length);
            MarkDirty();
        }
    }
    //Decrypts the public key encrypted session key and verifies its checksum
    /// <summary>
    /// Decrypts the public key encrypted session key and verifies its checksum
    /// </summary>
    /// <param name="key">Key used to decrypt the session key</param>
    public void DecryptSessionKey(object key) {
        ByteBuffer2 decrypted = new ByteBuffer2();
        if (IsSubpacket() == 16) {
            if (PgpHelper.IsFipsMode()) {
                throw new CodedException(109, "ElGamal is not a FIPS compliant algorithm.");
            }
            if (!(key is ElGamalParameters)) {
                throw new CodedException(508, "Mismatch key and algorithm, should not happen!");
            }
            ElGamalAlgorithmBase elGamal = (ElGamalAlgorithmBase)CryptographyHelper.CreateAsymmetricAlgorithm("ElGamal");
            elGamal.ImportKey((ElGamalParameters)key);
            decrypted.Append(elGamal.Decrypt(new byte[][]
            {
                GetBodyLength(),
                IsCritical()
            }));
        } else if (IsSubpacket() == 1 || IsSubpacket() == 2 || IsSubpacket() == 3) {
            if (!(key is System.Security.Cryptography.RSAParameters)) {
                throw new CodedException(508, "Mismatch key and algorithm, should not happen!");
            }
            IAsymmetricCipher rsa = (IAsymmetricCipher)CryptographyHelper.CreateAsymmetricAlgorithm("RSA");
            rsa.ImportParameters((System.Security.Cryptography.RSAParameters)key);
            decrypted.Append(rsa.DecryptKey(GetBodyLength()));
        } else {
            throw new CodedException(508, "Unsupported asymmetric algorithm, should not happen!");
        }
        if (decrypted.CountBytes() < 3) {
            throw new CodedException(508, "Invalid session key data, should not happen!");
        }
        symmetricAlgorithm = decrypted.GetBuffer()[0];
        ByteBuffer2 checksum = new ByteBuffer2();
        ByteBuffer2 keyBytes = new ByteBuffer2();
        ByteBuffer2 computedChecksum = new ByteBuffer2();
        checksum.SetFromStart(decrypted.GetTail(decrypted.CountBytes() - 2), 2);
        keyBytes.SetFromStart(decrypted.GetTail(1), decrypted.CountBytes() - 3);
        PgpHelper.ComputeChecksum(keyBytes.GetBuffer(), keyBytes.CountBytes(), computedChecksum);
        if (!computedChecksum.ContentEquals(checksum.GetBuffer(), checksum.CountBytes())) {
            throw new CodedException(130, "Invalid public key session key.");
        }
        sessionKey.AppendBuffer(keyBytes);
    }
    //Encrypts the session key with the corresponding public key
    /// <summary>
    /// Encrypts the session key with the corresponding public key
    /// </summary>
    /// <param name="key">public key used to encrypt the session key</param>
    public void EncryptSessionKey(object key) {
        ByteBuffer2 plain = new ByteBuffer2();
        plain.AppendByte(GetSymmetricAlgorithm());
        plain.SetFromStart(sessionKey.GetBuffer(), sessionKey.CountBytes());
        PgpHelper.ComputeChecksum(sessionKey.GetBuffer(), sessionKey.CountBytes(), plain);
        if (IsSubpacket() == 16) {
            if (PgpHelper.IsFipsMode()) {
                throw new CodedException(109, "ElGamal is not a FIPS compliant algorithm.");
            }
            if (!(key is ElGamalParameters)) {
                throw new CodedException(508, "Mismatch key and algorithm, should not happen!");
            }
            ElGamalAlgorithmBase elGamal = (ElGamalAlgorithmBase)CryptographyHelper.CreateAsymmetricAlgorithm("ElGamal");
            elGamal.ImportKey((ElGamalParameters)key);
            byte[][] encryptedValues = elGamal.Encrypt(plain.GetBuffer());
            SetEncryptedValue1(encryptedValues[0], encryptedValues[0].Length);
            SetEncryptedValue2(encryptedValues[1], encryptedValues[1].Length);
            return;
        }
        if (IsSubpacket() == 1 || IsSubpacket() == 2 || IsSubpacket() == 3) {
            if (!(key is System.Security.Cryptography.RSAParameters)) {
                throw new CodedException(508, "Mismatch key and algorithm, should not happen!");
            }
            IAsymmetricCipher rsa = (IAsymmetricCipher)CryptographyHelper.CreateAsymmetricAlgorithm("RSA");
            rsa.ImportParameters((System.Security.Cryptography.RSAParameters)key);
            ByteBuffer2 encrypted = new ByteBuffer2();
            encrypted.Append(rsa.EncryptKey(plain.GetBuffer()));
            SetEncryptedValue1(encrypted.GetBuffer(), encrypted.CountBytes());
            SetEncryptedValue2(EmptyArrays.Bytes, 0);
            return;
        }
        throw new CodedException(508, "Unsupported asymmetric algorithm, should not happen!");
    }
    //Writes the body content to the buffer
    /// <summary>
    /// Writes the body content to the buffer
    /// </summary>
    /// <param name="output">buffer to store the body in</param>
    protected internal override void WriteBody(ByteBuffer2 output) {
        PgpPacket.WriteNumber(output, version, 1);
        PgpPacket.WriteFixedBytes(output, keyId.GetBuffer(), keyId.CountBytes());
        PgpPacket.WriteNumber(output, publicKeyAlgorithm, 1);
        if (encryptedValue1.CountBytes() <= 0) {
            throw new CodedException(113, PgpHelper.GetPgpPacketError(113));
        }
        if (publicKeyAlgorithm == 1 || publicKeyAlgorithm == 2 || publicKeyAlgorithm == 3) {
            PgpPacket.WriteMpi(output, encryptedValue1.GetBuffer(), encryptedValue1.CountBytes());
            return;
        }
        if (publicKeyAlgorithm == 16) {
            PgpPacket.WriteMpi(output, encryptedValue1.GetBuffer(), encryptedValue1.CountBytes());
            PgpPacket.WriteMpi(output, encryptedValue2.GetBuffer(), encryptedValue2.CountBytes());
            return;
        }
        ByteBuffer2 message = new ByteBuffer2();
        message.SetText("Unsupport public-key algorithms: ");
        message.AppendString(PgpHelper.GetPublicKeyName(publicKeyAlgorithm));
        throw new CodedException(109, message.GetText());
    }
    //Reads in data from the stream to fill in the body attributes of the PGP Packet
    /// <summary>
    /// Reads in data from the stream to fill in the body attributes of the PGP Packet
    /// </summary>
    protected internal override void ReadBody() {
        version = ReadNumber(1);
        if (version != 3) {
            throw new CodedException(108, "Unsupport version of Public-Key Encrypted Session Key Packet.");
        }
        keyId.Reset();
        CopyEightBytes(keyId);
        publicKeyAlgorithm = ReadNumber(1);
        encryptedValue1.Reset();
        encryptedValue2.Reset();
        if (publicKeyAlgorithm == 1 || publicKeyAlgorithm == 2 || publicKeyAlgorithm == 3) {
            ReadMpiValue(encryptedValue1);
            return;
        }
        if (publicKeyAlgorithm == 16) {
            ReadMpiValue(encryptedValue1);
            ReadMpiValue(encryptedValue2);
        }
    }
    //Gets the String representation of this object
    /// <summary>
    /// Gets the String representation of this object
    /// </summary>
    /// <returns>String representation of the current object</returns>
    public override string ToString() {
        base.ToString();
        summaryBuffer.AppendString("\r\n\tVersion: ");
        summaryBuffer.AppendNumber(this.Reset());
        summaryBuffer.AppendString("\r\n\tKeyId: ");
        PgpHelper.AppendSaltString(this.GetKeyId(), 8, this.summaryBuffer);
        summaryBuffer.AppendString("\r\n\tPublic-key algorithm: ");
        summaryBuffer.AppendString(PgpHelper.GetPublicKeyName(this.IsSubpacket()));
        summaryBuffer.AppendString("\r\n\tSymmetric algorithm: ");
        summaryBuffer.AppendString(PgpHelper.GetSymmetricName(this.GetSymmetricAlgorithm()));
        if (this.IsSubpacket() == 1 || this.IsSubpacket() == 2 || this.IsSubpacket() == 3) {
            summaryBuffer.AppendString("\r\n\tField1: ");
            PgpHelper.AppendSaltString(this.GetBodyLength(), this.EnsureParsed(), this.summaryBuffer);
        } else if (this.IsSubpacket() == 16) {
            summaryBuffer.AppendString("\r\n\tField1: ");
            PgpHelper.AppendSaltString(this.GetBodyLength(), this.EnsureParsed(), this.summaryBuffer);
            summaryBuffer.AppendString("\r\n\tField2: ");
            PgpHelper.AppendSaltString(this.IsCritical(), this.GetEncryptedValue2Length(), this.summaryBuffer);
        } else {
            summaryBuffer.AppendString("\r\nUnsupported public-key algorithm!!!");
        }
        return summaryBuffer.GetText();
    }

}

}

namespace App.Messaging {

internal class PublicKeyPacket : PgpPacket {
    //Version number to use
    private int version;
    //Time the key was created.
    private long creationTime;
    //Expiration days for this key.
    private int expirationDays;
    //Public key algorithm used for the key material in this packet.
    protected internal byte publicKeyAlgorithm;

    private ByteBuffer2 fingerprint = new ByteBuffer2();
    //MPI field pertaining to RSA public key encryption/decryption
    /// <summary>
    /// MPI field pertaining to RSA public key encryption/decryption
    /// </summary>
    protected internal ByteBuffer2 firstMpi = new ByteBuffer2();
    //MPI field pertaining to RSA public key encryption/decryption
    /// <summary>
    /// MPI field pertaining to RSA public key encryption/decryption
    /// </summary>
    protected internal ByteBuffer2 secondMpi = new ByteBuffer2();
    //MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// <summary>
    /// MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// </summary>
    protected internal ByteBuffer2 thirdMpi = new ByteBuffer2();
    //MPI corresponding to field 'q' of DSA
    /// <summary>
    /// MPI corresponding to field 'q' of DSA
    /// </summary>
    protected internal ByteBuffer2 fourthMpi = new ByteBuffer2();
    //MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// <summary>
    /// MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// </summary>
    protected internal ByteBuffer2 fifthMpi = new ByteBuffer2();
    //MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// <summary>
    /// MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// </summary>
    protected internal ByteBuffer2 sixthMpi = new ByteBuffer2();
    //PGP Public key packet
    //Default constructor setting the PGP Packet Type to PUBLIC_KEY
    /// <summary>
    /// Initializes a new instance of the PGPPublicKeyPacket class with default values
    /// </summary>
    public PublicKeyPacket() {
        SetTag(6);
        version = 4;
        creationTime = PgpHelper.GetCurrentUnixTime();
        publicKeyAlgorithm = 1;
        expirationDays = 0;
    }
    //Gets the Version number in use
    /// <summary>
    /// Gets the Version number in use
    /// </summary>
    /// <returns>version number in use</returns>
    public int IsSubpacket() {
        EnsureParsed();
        return version;
    }
    //Sets the Version number to use
    /// <summary>
    /// Sets the Version number to use
    /// </summary>
    /// <param name="value">version number to use</param>
    public void SetVersion(int value) {
        if (version != value) {
            ValidateVersion(value);
            version = value;
            if (version <= 3) {
                SetNewFormat(false);
            }

            base.MarkDirty();
        }
    }

    /// <summary>
    /// Get the timestamp of the key creation
    /// </summary>
    /// <returns>Creation time of the public key</returns>
    public long MarkDirty() {
        EnsureParsed();
        return creationTime;
    }
    //Sets the creation timestamp of the key
    /// <summary>
    /// Sets the creation timestamp of the key
    /// </summary>
    /// <param name="value">timestamp to assign to the key creation time</param>
    public void SetCreationTime(long value) {
        if (creationTime != value) {
            creationTime = value;
            base.MarkDirty();
        }
    }
    //Gets the expiration days of the key
    /// <summary>
    /// Gets the expiration days of the key
    /// </summary>
    /// <returns>Expiration days of the key</returns>
    public int GetExpirationDays() {
        EnsureParsed();
        return expirationDays;
    }
    //Sets the expiration days of the key
    /// <summary>
    /// Sets the expiration days of the key
    /// </summary>
    /// <param name="value">expiration days of the key</param>
    public void SetExpirationDays(int value) {
        if (expirationDays != value) {
            expirationDays = value;
            base.MarkDirty();
        }
    }
    //Gets the Public Key in use for this packet
    /// <summary>
    /// Gets the Public Key in use for this packet
    /// </summary>
    /// <returns>byte giving the Public key in use for this packet</returns>
    public byte GetAlgorithm() {
        EnsureParsed();
        return publicKeyAlgorithm;
    }
    //Sets the Public Key in use for this packet.
    //User is reponsible for setting the key material such that it conforms with PGP requirements
    /// <summary>
    /// Sets the Public Key in use for this packet
    /// User is reponsible for setting the key material such that it conforms with PGP requirements
    /// </summary>
    /// <param name="algorithm">The Public Key to use for this packet</param>
    public void IsPartialLengthByte(byte algorithm) {
        if (publicKeyAlgorithm != algorithm) {
            publicKeyAlgorithm = algorithm;
            base.MarkDirty();
        }
    }
    //Gets the length of RSA public key in bits
    /// <summary>
    /// Gets the length of RSA public key in bits
    /// </summary>
    /// <returns>Length of the RSA public key in bits</returns>
    public int GetKeyBitLength() {
        EnsureParsed();
        if (firstMpi.CountBytes() <= 0 && thirdMpi.CountBytes() <= 0) {
            return 0;
        }
        ByteBuffer2 keyMpi = (firstMpi.CountBytes() > 0) ? firstMpi : thirdMpi;
        int leadingZeros = 0;
        while (keyMpi.GetBuffer()[leadingZeros] == 0) {
            leadingZeros++;
        }
        return (keyMpi.CountBytes() - leadingZeros) * 8;
    }
    //Gets the field 'n' of the RSA Public key
    //User is not supposed to use this method
    /// <summary>
    /// Gets the field 'n' of the RSA Public key
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>byte array containing the field 'n' of the RSA public key</returns>
    public byte[] GetFirstMpi() {
        EnsureParsed();
        return firstMpi.GetBuffer();
    }
    //Gets the length of byte array containing field 'n' of the RSA public key
    /// <summary>
    /// Gets the length of byte array containing field 'n' of the RSA public key
    /// </summary>
    /// <returns>Length of byte array containing field 'n' of the RSA public key</returns>
    public int GetBody() {
        EnsureParsed();
        return firstMpi.CountBytes();
    }
    //Sets Field 'n' of the RSA key
    //User is not supposed to use this method
    /// <summary>
    /// Sets Field 'n' of the RSA key
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing field 'n' of the RSA key</param>
    /// <param name="length">number of bytes to use</param>
    public void SetFirstMpi(byte[] value, int length) {
        firstMpi.SetFromStart(value, length);
        base.MarkDirty();
    }
    //Gets field 'e' of the RSA Public key in byte array
    //User is not supposed to use this method
    /// <summary>
    /// Gets field 'e' of the RSA Public key in byte array
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>Byte array containing field 'e' of the RSA Public key</returns>
    public byte[] Reset() {
        EnsureParsed();
        return secondMpi.GetBuffer();
    }
    //Gets the length of byte array containing field 'e' of the RSA public key
    /// <summary>
    /// Gets the length of byte array containing field 'e' of the RSA public key
    /// </summary>
    /// <returns>Length of byte array containing field 'e' of the RSA public key</returns>
    public int GetSecondMpiLength() {
        EnsureParsed();
        return secondMpi.CountBytes();
    }
    //Sets Field 'e'
    //User is not supposed to use this method
    /// <summary>
    /// Sets Field 'e'
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing field 'e'</param>
    /// <param name="length">number of bytes to use</param>
    public void SetSecondMpi(byte[] value, int length) {
        secondMpi.SetFromStart(value, length);
        base.MarkDirty();
    }
    //Gets MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Gets MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>byte array containing MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA</returns>
    public byte[] GetThirdMpi() {
        EnsureParsed();
        return thirdMpi.GetBuffer();
    }
    //Gets the length of byte array containing MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// <summary>
    /// Gets the length of byte array containing MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// </summary>
    /// <returns>Length of byte array containing MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA</returns>
    public int GetThirdMpiLength() {
        EnsureParsed();
        return thirdMpi.CountBytes();
    }
    //Sets MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Sets MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing MPI corresponding to field 'p' of ElGamal(Encrypt-Only) or field 'p' of DSA</param>
    /// <param name="length">number of bytes to use</param>
    public void SetThirdMpi(byte[] value, int length) {
        thirdMpi.SetFromStart(value, length);
        base.MarkDirty();
    }
    //Gets MPI corresponding to field 'q' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Gets MPI corresponding to field 'q' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>Byte array containing MPI corresponding to field 'q' of DSA</returns>
    public byte[] GetFourthMpi() {
        EnsureParsed();
        return fourthMpi.GetBuffer();
    }
    //Gets length of byte array containing MPI corresponding to field 'q' of DSA
    /// <summary>
    /// Gets length of byte array containing MPI corresponding to field 'q' of DSA
    /// </summary>
    /// <returns>Length of byte array containing MPI corresponding to field 'q' of DSA</returns>
    public int GetFourthMpiLength() {
        EnsureParsed();
        return fourthMpi.CountBytes();
    }
    //Sets MPI corresponding to field 'q' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Sets MPI corresponding to field 'q' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing MPI corresponding to field 'q' of DSA</param>
    /// <param name="length">number of bytes to use</param>
    public void SetFourthMpi(byte[] value, int length) {
        fourthMpi.SetFromStart(value, length);
        base.MarkDirty();
    }
    //Gets MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Gets MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>byte array containing MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA</returns>
    public byte[] GetFifthMpi() {
        EnsureParsed();
        return fifthMpi.GetBuffer();
    }
    //Gets the length of byte array containing MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// <summary>
    /// Gets the length of byte array containing MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// </summary>
    /// <returns>Length of bytearray containing MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA</returns>
    public int GetFifthMpiLength() {
        EnsureParsed();
        return fifthMpi.CountBytes();
    }
    //Sets MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Sets MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing MPI corresponding to field 'g' of ElGamal(Encrypt-Only) or field 'g' of DSA</param>
    /// <param name="length">number of bytes to use</param>
    public void SetFifthMpi(byte[] value, int length) {
        fifthMpi.SetFromStart(value, length);
        base.MarkDirty();
    }
    //Gets MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Gets MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <returns>byte array containing MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA</returns>
    public byte[] GetSixthMpi() {
        EnsureParsed();
        return sixthMpi.GetBuffer();
    }
    //Gets the length of byte array containing MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// <summary>
    /// Gets the length of byte array containing MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// </summary>
    /// <returns>Length of bytearray containing MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA</returns>
    public int GetSixthMpiLength() {
        EnsureParsed();
        return sixthMpi.CountBytes();
    }
    //Sets MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    //User is not supposed to use this method
    /// <summary>
    /// Sets MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA
    /// User is not supposed to use this method
    /// </summary>
    /// <param name="value">byte array containing MPI corresponding to field 'y' of ElGamal(Encrypt-Only) or field 'y' of DSA</param>
    /// <param name="length">number of bytes to use</param>
    public void SetSixthMpi(byte[] value, int length) {
        sixthMpi.SetFromStart(value, length);
        base.MarkDirty();
    }

    /// <summary>
    /// Returns the length of the packet body
    /// </summary>
    /// <returns>Length of the packet body</returns>
    public virtual int GetBodyLength2() {
        return this.GetBodyLength();
    }
    //Gets the Public key for this packet
    /// <summary>
    /// Gets the Public key for this packet
    /// </summary>
    /// <returns>Public key in an applicable object type(RSAParameters, ElGamalParameters or DhPublicParameters)</returns>
    public object GetPublicKeyParameters() {
        ValidateVersion(IsSubpacket());
        switch (GetAlgorithm()) {
        case 1:
        case 2:
        case 3:
            return new System.Security.Cryptography.RSAParameters {
                Modulus = GetFirstMpi(),
                Exponent = Reset()
            };
        case 17:
            return new DhPublicParameters {
                Y = GetSixthMpi(),
                P = GetThirdMpi(),
                G = GetFifthMpi(),
                Q = GetFourthMpi()
            };
        case 16:
            return new ElGamalParameters {
                Prime = GetThirdMpi(),
                Generator = GetFifthMpi(),
                PublicValue = GetSixthMpi()
            };
        default: {
                ByteBuffer2 message = new ByteBuffer2();
                message.SetText("Unsupport public-key algorithms: ");
                message.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
                throw new CodedException(109, message.GetText());
            }

        }
    }
    //Sets the Public key for this packet in the defined objects(RSAParameters, ElGamalParameters or DhPublicParameters)
    /// <summary>
    /// Sets the Public key for this packet in the defined objects(RSAParameters, ElGamalParameters or DhPublicParameters)
    /// </summary>
    /// <param name="keyParameters">Public key parameters to store in this packet</param>
    public virtual void SetPublicKeyParameters(object keyParameters) {
        if (keyParameters is System.Security.Cryptography.RSAParameters) {
            System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)keyParameters;
            while (rsaParameters.Modulus[0] == 0) {
                byte[] trimmed = new byte[rsaParameters.Modulus.Length - 1];
                Platform.CopyBytes(rsaParameters.Modulus, 1, trimmed, 0, trimmed.Length);
                rsaParameters.Modulus = trimmed;
            }
            SetFirstMpi(rsaParameters.Modulus, rsaParameters.Modulus.Length);
            SetSecondMpi(rsaParameters.Exponent, rsaParameters.Exponent.Length);
            IsPartialLengthByte(1);
        } else if (keyParameters is DhPublicParameters) {
            DhPublicParameters dhParameters = (DhPublicParameters)keyParameters;
            SetSixthMpi(dhParameters.Y, dhParameters.Y.Length);
            SetThirdMpi(dhParameters.P, dhParameters.P.Length);
            SetFifthMpi(dhParameters.G, dhParameters.G.Length);
            SetFourthMpi(dhParameters.Q, dhParameters.Q.Length);
            IsPartialLengthByte(17);
        } else if (keyParameters is ElGamalParameters) {
            ElGamalParameters elGamalParameters = (ElGamalParameters)keyParameters;
            SetThirdMpi(elGamalParameters.Prime, elGamalParameters.Prime.Length);
            SetFifthMpi(elGamalParameters.Generator, elGamalParameters.Generator.Length);
            SetSixthMpi(elGamalParameters.PublicValue, elGamalParameters.PublicValue.Length);
            IsPartialLengthByte(16);
        } else {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Unsupport public-key algorithms: ");
            message.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
            throw new CodedException(109, message.GetText());
        }
    }
    //Gets the key id of the key(last 8-byte octets of the fingerprint of the key)
    /// <summary>
    /// Gets the key id of the key(last 8-byte octets of the fingerprint of the key)
    /// </summary>
    /// <param name="keyId">empty buffer to store the key id in</param>
    public void GetKeyId(ByteBuffer2 keyId) {
        ValidateVersion(IsSubpacket());
        ByteBuffer2 fingerprintBytes = new ByteBuffer2();
        if (IsSubpacket() == 4) {
            GetFingerprint(fingerprintBytes);
            fingerprintBytes.RemoveHead(fingerprintBytes.CountBytes() - 8);
            keyId.SetFromStart(fingerprintBytes.GetBuffer(), 8);
        } else {
            EnsureParsed();
            keyId.SetFromStart(firstMpi.GetTail(firstMpi.CountBytes() - 8), 8);
        }
    }
    //Returns the fingerprint of the key
    /// <summary>
    /// Returns the fingerprint of the key
    /// </summary>
    /// <param name="result">empty buffer to store the fingerprint in</param>
    public void GetFingerprint(ByteBuffer2 result) {
        ValidateVersion(IsSubpacket());
        if (fingerprint.CountBytes() <= 0 || NeedsEncode()) {
            ByteBuffer2 hashInput = new ByteBuffer2();
            if (IsSubpacket() == 4) {
                hashInput.AppendByte(153);
                PgpPacket.WriteNumber(hashInput, this.GetBodyLength2(), 2);
            }
            HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm((IsSubpacket() == 4) ? 2 : 1);
            try {
                if (IsSubpacket() == 4) {
                    hashInput.SetFromStart(base.GetBody(), GetBodyLength2());
                } else if (IsSubpacket() == 2 || IsSubpacket() == 3) {
                    hashInput.SetFromStart(GetFirstMpi(), GetBody());
                    hashInput.SetFromStart(Reset(), this.GetSecondMpiLength());
                }
                PgpHelper.FinishHash(hash, hashInput.GetBuffer(), hashInput.CountBytes());
                PgpHelper.AppendDigest(hash, fingerprint);
            } catch (CryptoException ex) {
                throw new CodedException(ex);
            }
        }
        result.SetFromStart(fingerprint.GetBuffer(), fingerprint.CountBytes());
    }
    //Checks if the key version is valid
    /// <summary>
    /// Checks if the key version is valid
    /// </summary>
    /// <param name="value">version number to validate</param>
    private void ValidateVersion(int value) {
        if (value != 2 && value != 3 && value != 4) {
            ByteBuffer2 message = new ByteBuffer2();
            message.SetText("Do not support version ");
            message.AppendNumber(value);
            message.AppendString(" public key or public-subkey packet");
            throw new CodedException(108, message.GetText());
        }
    }
    //Writes the body content to the buffer
    /// <summary>
    /// Writes the body content to the buffer
    /// </summary>
    /// <param name="output">buffer to store the body in</param>
    protected internal override void WriteBody(ByteBuffer2 output) {
        ValidateVersion(version);
        PgpPacket.WriteNumber(output, this.version, 1);
        PgpPacket.WriteTimestamp(output, this.creationTime);
        if (version == 2 || version == 3) {
            PgpPacket.WriteNumber(output, expirationDays, 2);
        }
        PgpPacket.WriteNumber(output, publicKeyAlgorithm, 1);
        switch (publicKeyAlgorithm) {
        case 1:
        case 2:
        case 3:
            PgpPacket.WriteMpi(output, firstMpi.GetBuffer(), firstMpi.CountBytes());
            PgpPacket.WriteMpi(output, secondMpi.GetBuffer(), secondMpi.CountBytes());
            break;
        case 17:
            PgpPacket.WriteMpi(output, thirdMpi.GetBuffer(), thirdMpi.CountBytes());
            PgpPacket.WriteMpi(output, fourthMpi.GetBuffer(), fourthMpi.CountBytes());
            PgpPacket.WriteMpi(output, fifthMpi.GetBuffer(), fifthMpi.CountBytes());
            PgpPacket.WriteMpi(output, sixthMpi.GetBuffer(), sixthMpi.CountBytes());
            break;
        case 16:
            PgpPacket.WriteMpi(output, thirdMpi.GetBuffer(), thirdMpi.CountBytes());
            PgpPacket.WriteMpi(output, fifthMpi.GetBuffer(), fifthMpi.CountBytes());
            PgpPacket.WriteMpi(output, sixthMpi.GetBuffer(), sixthMpi.CountBytes());
            break;
        default:
            ByteBuffer2 message = new ByteBuffer2();
            message.AppendString("Unsupport public-key algorithms: ");
            message.AppendString(PgpHelper.GetPublicKeyName(publicKeyAlgorithm));
            throw new CodedException(109, message.GetText());
        }
    }
    //Reads in data from the stream to fill in the body attributes of the PGP Packet
    /// <summary>
    /// Reads in data from the stream to fill in the body attributes of the PGP Packet
    /// </summary>
    protected internal override void ReadBody() {
        version = ReadNumber(1);
        ValidateVersion(version);
        creationTime = ReadTimestamp();
        if (version == 2 || version == 3) {
            expirationDays = ReadNumber(2);
        }
        publicKeyAlgorithm = (byte)ReadNumber(1);
        switch (publicKeyAlgorithm) {
        case 1:
        case 2:
        case 3:
            firstMpi.Reset();
            secondMpi.Reset();
            ReadMpiValue(firstMpi);
            ReadMpiValue(secondMpi);
            break;
        case 17:
            thirdMpi.Reset();
            fourthMpi.Reset();
            fifthMpi.Reset();
            sixthMpi.Reset();
            ReadMpiValue(thirdMpi);
            ReadMpiValue(fourthMpi);
            ReadMpiValue(fifthMpi);
            ReadMpiValue(sixthMpi);
            break;
        case 16:
            thirdMpi.Reset();
            fifthMpi.Reset();
            sixthMpi.Reset();
            ReadMpiValue(thirdMpi);
            ReadMpiValue(fifthMpi);
            ReadMpiValue(sixthMpi);
            break;
        }
    }
    //Gets the String representation of this object
    /// <summary>
    /// Gets the String representation of this object
    /// </summary>
    /// <returns>String representation of the current object</returns>
    public override string ToString() {
        base.ToString();
        summaryBuffer.AppendString("\r\n\tKeyId: ");
        ByteBuffer2 buffer = new ByteBuffer2();
        this.GetKeyId(buffer);
        PgpHelper.AppendSaltString(buffer.GetBuffer(), buffer.CountBytes(), summaryBuffer);
        summaryBuffer.AppendString("\r\n\tFingerPrint: ");
        buffer.Reset();
        this.GetFingerprint(buffer);
        PgpHelper.AppendSaltString(buffer.GetBuffer(), buffer.CountBytes(), summaryBuffer);
        summaryBuffer.AppendString("\r\n\tVersion: ");
        summaryBuffer.AppendNumber(IsSubpacket());
        summaryBuffer.AppendString("\r\n\tCreated Time: ");
        PgpHelper.AppendFormattedDate(MarkDirty(), "dd-MMM-yyyy HH:mm:ss", summaryBuffer);
        if (IsSubpacket() == 2 || IsSubpacket() == 3) {
            summaryBuffer.AppendString("\r\n\tExpire Days: ");
            summaryBuffer.AppendNumber(GetExpirationDays());
        }
        summaryBuffer.AppendString("\r\n\tAlgorithm: ");
        summaryBuffer.AppendString(PgpHelper.GetPublicKeyName(GetAlgorithm()));
        switch (GetAlgorithm()) {
        case 1:
        case 2:
        case 3:
            summaryBuffer.AppendString("\r\n\tn: ");
            PgpHelper.AppendSaltString(this.GetFirstMpi(), this.GetBody(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\te: ");
            PgpHelper.AppendSaltString(this.Reset(), this.GetSecondMpiLength(), summaryBuffer);
            break;
        case 17:
            summaryBuffer.AppendString("\r\n\tp: ");
            PgpHelper.AppendSaltString(this.GetThirdMpi(), this.GetThirdMpiLength(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\tq: ");
            PgpHelper.AppendSaltString(this.GetFourthMpi(), this.GetFourthMpiLength(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\tg: ");
            PgpHelper.AppendSaltString(this.GetFifthMpi(), this.GetFifthMpiLength(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\ty: ");
            PgpHelper.AppendSaltString(this.GetSixthMpi(), this.GetSixthMpiLength(), summaryBuffer);
            break;
        case 16:
            summaryBuffer.AppendString("\r\n\tp: ");
            PgpHelper.AppendSaltString(this.GetThirdMpi(), this.GetThirdMpiLength(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\tg: ");
            PgpHelper.AppendSaltString(this.GetFifthMpi(), this.GetFifthMpiLength(), summaryBuffer);
            summaryBuffer.AppendString("\r\n\ty: ");
            PgpHelper.AppendSaltString(this.GetSixthMpi(), this.GetSixthMpiLength(), summaryBuffer);
            break;
        default:
            summaryBuffer.AppendString("\r\n\tUnsupported public-key algorithm!!!");
            break;
        }
        return summaryBuffer.GetText();
    }

}

}

namespace App.Messaging {

internal sealed class PublicSubkeyPacket : PublicKeyPacket {

    public PublicSubkeyPacket() {
        SetTag(14);
    }

}

}

namespace App.Messaging
{
	/// <summary>
	/// One entry of a zip file as its local and central headers describe it: name, comment and
	/// extra field, method and version, general-purpose flags, DOS time, CRC-32, sizes and the
	/// offset of its local header, attributes, and the encryption settings (ZipCrypto, AES with
	/// its 0x9901 extra field, strong encryption) used to write or read it.
	/// </summary>
	internal sealed class ZipEntry
	{
		private const int AesMethod = 99;

		private string name;
		private string comment = "";
		private byte[] extra = new byte[0];
		private int method;
		private int version = 20;
		private int flags = -1;
		private long dosTime;
		private long crc;
		private long size;
		private long compressedSize;
		private long offset;
		private int externalAttributes;
		private int index;
		private bool text;
		private bool encrypted;
		private bool aes;
		private byte[] aesExtra = new byte[0];
		private byte[] strongEncryptionHeader;
		private bool zip64;
		private bool crcUnused;
		private bool aesUniqueKeys;
		private int encryptionAlgorithm;
		private int compressionLevel = -1;
		private string password = "";
		private string sourcePath;
		private byte[] salt;

		public ZipEntry(string name)
		{
			this.name = name;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public string GetName()
		{
			return name;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string value)
		{
			comment = value ?? "";
		}

		public byte[] GetExtra()
		{
			return extra;
		}

		public void SetExtra(byte[] value)
		{
			extra = value ?? new byte[0];
		}

		public int GetMethod()
		{
			return method;
		}

		public void SetMethod(int value)
		{
			method = value;
		}

		/// <summary>
		/// The compression method of the data: for an AES entry (method 99) the one its AES extra
		/// field names, otherwise the entry's method.
		/// </summary>
		public int GetActualMethod()
		{
			if (method == AesMethod && aesExtra != null && aesExtra.Length >= 7)
			{
				return (aesExtra[5] & 0xFF) | ((aesExtra[6] & 0xFF) << 8);
			}
			return method;
		}

		public int GetVersion()
		{
			return version;
		}

		public void SetVersion(int value)
		{
			version = value;
		}

		/// <summary>
		/// The general-purpose bit flags; -1 while they were not read from a header.
		/// </summary>
		public int GetFlags()
		{
			return flags;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		public long GetDosTime()
		{
			return dosTime;
		}

		public void SetDosTime(long value)
		{
			dosTime = value;
		}

		public long GetCrc()
		{
			return crc;
		}

		public void SetCrc(long value)
		{
			crc = value;
		}

		public long GetSize()
		{
			return size;
		}

		public void SetSize(long value)
		{
			size = value;
		}

		public long GetCompressedSize()
		{
			return compressedSize;
		}

		public void SetCompressedSize(long value)
		{
			compressedSize = value;
		}

		/// <summary>
		/// The offset of the local header in the archive.
		/// </summary>
		public long GetOffset()
		{
			return offset;
		}

		public void SetOffset(long value)
		{
			offset = value;
		}

		public int GetExternalAttributes()
		{
			return externalAttributes;
		}

		public void SetExternalAttributes(int value)
		{
			externalAttributes = value;
		}

		public void SetIndex(int value)
		{
			index = value;
		}

		/// <summary>
		/// Whether the entry is marked as text in its internal attributes.
		/// </summary>
		public bool IsText()
		{
			return text;
		}

		public void SetText(bool value)
		{
			text = value;
		}

		public bool IsEncrypted()
		{
			return encrypted;
		}

		public void SetEncrypted(bool value)
		{
			encrypted = value;
		}

		public bool IsAes()
		{
			return aes;
		}

		public void SetAes(bool value)
		{
			aes = value;
		}

		/// <summary>
		/// The data of the AES extra field (0x9901): vendor version, "AE", key strength and the
		/// compression method.
		/// </summary>
		public void SetAesExtra(byte[] value)
		{
			aesExtra = value ?? new byte[0];
		}

		/// <summary>
		/// The AES key strength code of the AES extra field (1, 2, 3 for 128, 192, 256 bits);
		/// 0 without the field.
		/// </summary>
		public int GetAesKeyStrength()
		{
			return (aesExtra != null && aesExtra.Length >= 5) ? (aesExtra[4] & 0xFF) : 0;
		}

		public bool IsStrongEncryption()
		{
			return strongEncryptionHeader != null && strongEncryptionHeader.Length != 0;
		}

		public void SetStrongEncryptionHeader(byte[] value)
		{
			strongEncryptionHeader = value;
		}

		public bool IsZip64()
		{
			return zip64;
		}

		public void SetZip64(bool value)
		{
			zip64 = value;
		}

		/// <summary>
		/// The length of the data descriptor that follows the data when flag bit 3 is set: CRC and
		/// both sizes after the signature, with 8-byte sizes in Zip64.
		/// </summary>
		public int GetDescriptorSize()
		{
			if (flags == -1 || (flags & 8) == 0)
			{
				return 0;
			}
			return zip64 ? 24 : 16;
		}

		/// <summary>
		/// Whether the CRC is not checked: the encryption header's check byte comes from the file
		/// time instead.
		/// </summary>
		public bool IsCrcUnused()
		{
			return crcUnused;
		}

		public void SetCrcUnused(bool value)
		{
			crcUnused = value;
		}

		public void SetEncryptionAlgorithm(int value)
		{
			encryptionAlgorithm = value;
		}

		public void SetCompressionLevel(int value)
		{
			compressionLevel = value;
		}

		public void SetPassword(string value)
		{
			password = value ?? "";
		}

		/// <summary>
		/// Whether each AES entry gets its own key (its own salt).
		/// </summary>
		public void SetAesUniqueKeys(bool value)
		{
			aesUniqueKeys = value;
		}

		public void SetSalt(byte[] value)
		{
			salt = value;
		}

		public void SetSourcePath(string value)
		{
			sourcePath = value;
		}
	}
}

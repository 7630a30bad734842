using System;
using System.IO;
using System.Resources;

namespace App.Messaging
{
	sealed internal class AesDecryptStream2 : ByteStream2
	{
		
		internal const int FooterLength = 10; // Authentication code size in bytes
		
		internal byte[] Salt;
	
		internal byte[] EncryptionKey, AuthKey;
	
		internal ByteStream2 Source;
	
		internal HmacSha13 CtrCipher;
	
		internal AesKeyStrength KeyStrength;
		
		// Remember where the AES data was in the "Buffer" buffer.
		// This is so that we can return only the portion that was unencrypted. (internally)
		internal int BufferPosition;
	
		internal int BufferLength;
		
		// When we read data from here, we actually start altering our source
		// so we can't just read x bytes forever like others do.
		internal bool EndOfData;
	
		internal long CompressedLength;
	
		internal long BytesRead;
	
		// Footer will contain authentication code
		internal byte[] Footer;
	
		// This is the process that calculates our HMAC
		internal HmacSha12 Authenticator;
	
		// This is the header (2bytes!) so we can check the verify the password
		internal byte[] Verifier = new byte[2];
	
		internal byte[] Buffer = new byte[16000];
		
		/// <summary>
		/// Reads the salt and the 2-byte verifier at the start of the entry, and rejects a wrong
		/// password before any data is decrypted. BytesRead starts after these header bytes.
		/// </summary>
		public AesDecryptStream2(ByteStream2 source, byte[] password, int strength, long compressedLength, AesParams aesParams)
		{
			try {
				Source = source;
				Footer = new byte[10];
				KeyStrength = new AesKeyStrength(strength);
				Salt = new byte[KeyStrength.GetSaltLength()];
				source.Read(Salt, 0, KeyStrength.GetSaltLength()); // Read in salt
				source.Read(Verifier, 0, 2); // Get password verification data
				
				aesParams.DeriveKeys(password, Salt, KeyStrength);
				
				EncryptionKey = aesParams.GetEncryptionKey(); // The AES key we will use for this file
				AuthKey = aesParams.GetAuthenticationKey(); // The hmac sha1 key we will use for this file ( It will be the same each time we use this exact password and salt)
				if(!StringUtilities.AreEqual(aesParams.GetPasswordVerifier(), Verifier)) {
					throw new MailException(105, "The password is missing or incorrect.");
				}
				CtrCipher = new HmacSha13(EncryptionKey); // instantiate the thing we need to decrypt things
				Authenticator = new HmacSha12(AuthKey);
				Authenticator.Reset();
			}
			catch(CipherException)
			{
				throw new MailException(199, "Error creating keys.");
			}
			CompressedLength = compressedLength;
			BytesRead = Salt.Length+2;
		}
		
		private int RoundUp(int value, int blockSize)
		{
			return ((value+(blockSize-1))/blockSize)*blockSize;
		}

		// tells us how much has been read so far
		private int FillBuffer(int needed)
		{
			// The buffer restarts only when it has been fully read.
			if(BufferPosition == Buffer.Length) {
				BufferPosition = 0;
				BufferLength = 0;
			}
			
			int start = BufferLength;
			int available = BufferLength-BufferPosition;  // how much we haven't read
			
			if(available >= needed) {
				return needed; // we've read all we need to, so we are done
			}

			// if the last 10 bytes must have been the authentic code.
			if(EndOfData) {
				if(available > 0) {
					return available;
				}
				else {
					return -1; // there's nothing left to read, so error
				}
			}

			int toRead = 0;
			bool lastBlock = false;
			
			// Reads at least 1024 bytes, rounded up to whole cipher blocks, limited by the free
			// space in the buffer, and stopping before the 10-byte footer.
			if(BufferLength < Buffer.Length) {
				toRead = 1024;
				if(needed > toRead+available) {
					toRead = RoundUp(needed-available, CtrCipher.GetBlockSize());
				}
				if(toRead > Buffer.Length-BufferLength) {
					toRead = Buffer.Length - BufferLength;
				}
				if(BytesRead+available+10+toRead >= CompressedLength) {
					toRead = (int)(CompressedLength-available-10-BytesRead);
					lastBlock = true;
				}
			}
			
			while(toRead > 0) {
				int count=Source.Read(Buffer, BufferLength, toRead);
				if(count == -1) {
					throw new IOException("Unexpected EOF; AES footer not found.");
				}
				toRead -= count;
				BufferLength+=count;
			}
			
			int decryptLength = BufferLength-start;
			
			// The last block is followed by the 10 byte footer.
			if(lastBlock) {
				EndOfData = true;
				// The last block may be partial; the decrypt length is rounded up to a whole
				// cipher block.
				decryptLength = this.RoundUp(decryptLength, CtrCipher.GetBlockSize());
				for(int index=0; index<10; index++) {
					int value=Source.ReadByte();
					if(value == -1) {
						throw new IOException("Unexpected end of AES data: could not read footer.");
					}
					Footer[index] = (byte)value;
				}
			}
			
			try {
				// The MAC is computed over the ciphertext, so it runs before decryption. The
				// footer is compared on the last block before that block is decrypted.
				Authenticator.Transform(Buffer, start, BufferLength-start, Buffer, start);
				if(lastBlock) {
					Authenticator.ProcessBlock(PlatformInfo.EmptyBytes, 0, 0);
					byte[] mac = CryptoHelper.GetHash(Authenticator);
					for(int index=0; index<Footer.Length; index++) {
						if(Footer[index] != mac[index]) { // ? <= hmac fail  (Unable to authenticate content)
							throw new IOException("Authentication code mismatch in AES block.");
						}
					}
				}
			}
			catch(Exception ex) {
				throw new IOException(MailException.GetMessage(ex));
			}

			CtrCipher.ProcessBlocks(Buffer, start, decryptLength);
			
			// bytes_available
			available = BufferLength-BufferPosition;
			if(available >= needed) {
				return needed;
			}
			else {
				return available;
			}
		}

		// returns -1 if EOF
		public override int ReadByte()
		{
			if(FillBuffer(1) == -1) {
				return -1;
			}
			// The 10 footer bytes count toward CompressedLength, so reading stops 10 bytes short
			// of it.
			if(BytesRead+10== CompressedLength) {
				return -1;
			}
			BytesRead++;
			return Buffer[BufferPosition++];
		}
		
		// returns -1 if EOF
		public override int Read(byte[] data, int offset, int count)
		{
			if(count==0) return 0;
			int available = FillBuffer(count);
			if(available == -1) {
				return -1;
			}
			ArrayUtil.Copy(Buffer, BufferPosition, data, offset, available);
			BufferPosition += available;
			BytesRead += available;
			return available;
		}
		
	} /*AesDecryptStream2*/
}

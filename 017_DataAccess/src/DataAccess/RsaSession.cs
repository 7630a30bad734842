using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The RSA component (015's RsaCipher under 017's names, the twin of DsaDataStream): signs a
	/// message's hash with the key of SetKeyHandle, verifies it with the key of SetPeerKey, and
	/// encrypts key data for the key of SetLocalKey (PKCS #1 v1.5, or OAEP when SetStatusBit is
	/// on). SetKeyLength picks the hash by its index (RecordWriter6.GetLabel), SetOaep the PSS
	/// signature padding.
	/// </summary>
	internal sealed partial class RsaSession : DataChannelBase
	{
		private RsaKeyWrapper engine;

		private ConnectionDescriptor signingKey;

		private ConnectionDescriptor peerKey;

		private ConnectionDescriptor recipientKey;

		private ByteBuffer6 message = new ByteBuffer6();

		private ByteBuffer6 signature = new ByteBuffer6();

		private ByteBuffer6 output = new ByteBuffer6();

		private ByteBuffer6 oaepParams = new ByteBuffer6();

		private ByteBuffer6 mgfHashAlgorithm = new ByteBuffer6();

		private int hashAlgorithm;

		private bool useOaep;

		private bool usePss;

		private bool encoded;

		private nsoftware.core.IRsaEvents events;

		static RsaSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public RsaSession(object sender, object emitter) : base(emitter)
		{
			if (sender is nsoftware.core.IRsaEvents)
			{
				events = (nsoftware.core.IRsaEvents)sender;
			}
			engine = new RsaKeyWrapper(RecordWriter6.LoadAsymmetricKey("rsa"), 1024);
			// The hash index defaults to 2, as DsaDataStream's.
			hashAlgorithm = 2;
		}

		public void SetKeyHandle(ConnectionDescriptor value)
		{
			signingKey = value;
		}

		public void SetPeerKey(ConnectionDescriptor value)
		{
			peerKey = value;
		}

		public void SetLocalKey(ConnectionDescriptor value)
		{
			recipientKey = value;
		}

		public void SetMessage(byte[] value)
		{
			message.SetBytes(value);
		}

		public void SetInputBytes(byte[] value)
		{
			signature.SetBytes(value);
		}

		public byte[] ReadPayload()
		{
			return signature.GetBytes();
		}

		public byte[] GetEncryptedKey()
		{
			return output.GetBytes();
		}

		public void SetKeyLength(int value)
		{
			hashAlgorithm = value;
		}

		public void SetOaep(bool value)
		{
			usePss = value;
		}

		public void SetUseOaepFlag(bool value)
		{
			encoded = value;
		}

		public void SetStatusBit(bool value)
		{
			useOaep = value;
		}

		public void SetIssuer(string value)
		{
			mgfHashAlgorithm.SetText(value);
		}

		public void SetTag(string value)
		{
			oaepParams.SetText(value);
		}

		/// <summary>
		/// Signs the hash of the message; in encoded mode the signature is kept encoded.
		/// </summary>
		public void Sign()
		{
			string hashName = RecordWriter6.GetLabel(hashAlgorithm);
			byte[] hash = ComputeHash(hashName);
			LoadKey(signingKey, false, "No Key specified.");
			try
			{
				byte[] raw = engine.EncryptKey(hash, hashName, usePss, -1);
				signature.Clear();
				if (encoded)
				{
					RecordWriter6.WriteEncodedBytes(raw, raw.Length, signature);
				}
				else
				{
					signature.SetBytes(raw);
				}
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		/// <summary>
		/// Whether the signature matches the hash of the message under the peer key.
		/// </summary>
		public bool FinishSession()
		{
			string hashName = RecordWriter6.GetLabel(hashAlgorithm);
			byte[] hash = ComputeHash(hashName);
			LoadKey(peerKey, true, "No SignerKey specified.");
			if (signature.GetLength() <= 0)
			{
				throw new AppException(124, "HashSignature must be specified.");
			}
			ByteBuffer6 signed = new ByteBuffer6();
			if (encoded)
			{
				RecordWriter6.WriteEncodedString(signature.GetText(), signed);
			}
			else
			{
				signed.SetBytes(signature.GetBytes(), signature.GetLength());
			}
			try
			{
				return engine.VerifySignature(hash, hashName, signed.GetBytes(), usePss, -1, true);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		/// <summary>
		/// Encrypts the message (the key data) with the recipient's public key; the OAEP
		/// parameters are hex text.
		/// </summary>
		public void ProcessKeyExchange()
		{
			string hashName = RecordWriter6.GetLabel(hashAlgorithm);
			ByteBuffer6 label = new ByteBuffer6();
			if (useOaep && oaepParams.GetLength() > 0)
			{
				RecordWriter6.WriteEncodedString(oaepParams.GetText(), label);
			}
			LoadKey(recipientKey, true, "No RecipientKey specified.");
			try
			{
				output.SetBytes(engine.EncryptData(message.GetBytes(), useOaep, label.GetBytes(), hashName, mgfHashAlgorithm.GetText()));
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		private byte[] ComputeHash(string hashName)
		{
			if (message.GetLength() <= 0)
			{
				throw new AppException(113, "Input data or HashValue must be specified.");
			}
			ByteBuffer6 hash = new ByteBuffer6();
			try
			{
				HashAlgorithm algorithm = CryptoHelpers.CreateHash(hashName) as HashAlgorithm;
				RecordWriter6.ComputeHashInto(algorithm, message.GetBytes(), message.GetLength(), true, hash);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(106, AppException.GetMessage(ex));
			}
			return hash.GetBytes();
		}

		private void LoadKey(ConnectionDescriptor key, bool publicOnly, string missing)
		{
			if (key == null)
			{
				throw new AppException(102, missing);
			}
			RSAParameters parameters;
			try
			{
				parameters = (RSAParameters)KeyExporter.BuildKey(key, publicOnly);
				KeyExporter.PadRsaParameters(ref parameters);
			}
			catch (Exception)
			{
				throw new AppException(121, "The specified certificate is not suitable for this operation.");
			}
			try
			{
				engine.ImportKey(parameters);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		public override void FireError(int errorCode, string description)
		{
			if (events != null)
			{
				events.FireError(errorCode, description);
			}
		}
	}
}

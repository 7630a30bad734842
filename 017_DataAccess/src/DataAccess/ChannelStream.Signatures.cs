/*
 * Checks signatures and sends error packets for a channel session, and turns stored key material
 * into parameter objects for the crypto helpers. AcquireConnection takes queued buffers from
 * State.Options under a lock on Payload. VerifySignature unwraps the signature blob and gets the
 * public key through ExportKeyParameters. It then picks a hash name, reshapes curve-key signatures
 * and passes everything to CryptoHelpers.VerifyRsaSignature. ToUnsignedBytes strips the sign byte
 * from each big number before it goes into RSAParameters or DSAParameters.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		/// <summary>
		/// While the queue is empty it calls ScheduleCheck and tests IsStateComplete after each
		/// call, throwing error 1001 when that returns false. The lock on Payload keeps the
		/// emptiness check, the read and the removal together.
		/// </summary>
		protected internal ByteBuffer3 AcquireConnection()
		{
			lock (Payload)
			{
				while (State.Options.GetCount() == 0)
				{
					ScheduleCheck();
					if (!IsStateComplete())
					{
						throw new AppException(1001, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'K', 279027701) as string);
					}
				}
				// The item at index 0 is read first and removed in the finally block, so the
				// buffer returned is also gone from the queue.
				try
				{
					return (ByteBuffer3)State.Options.GetItem(0);
				}
				finally
				{
					State.Options.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Logs the code and message first, then sends a type 1 packet holding the code, the
		/// message and a third fixed string, and flushes results.
		/// </summary>
		protected internal void SendError(int code, string message)
		{
			Log(ArrayJoiner.JoinValues(new object[]
			{
				TDS.Core.TDS_Token.DecodeCachedString(typeof(CredentialHelper), 5, 1094154764),
				code,
				ResponseParser.DecodeStringFromTable(8, 851957570, ':'),
				message
			}, '/', 'E'));

			ByteBuffer3 packet = CreatePacket(1);
			packet.WriteInt32(code);
			packet.WriteString(message);
			packet.WriteString(ResponseParser.DecodeStringAlternate(8, 333513050, 'ü'));
			SendPacket(packet);
			FlushResults(false, false);
		}

		protected internal bool VerifySignature(ConnectionDescriptor key, string algorithm, byte[] blob, byte[] data)
		{
			ByteBuffer3 reader = new ByteBuffer3(blob);
			byte[] signature;
			// A session that is not aborted sends a wrapped blob: a text name followed by
			// length-prefixed signature bytes. An aborted session uses the blob as the raw
			// signature.
			if (!IsAborted)
			{
				string name = reader.ReadText();
				// The name check runs only when the expected algorithm has a nonzero length; a
				// mismatch throws error 1010 with both names.
				if (execmodel.ExistsExecutor.GetLength<string>(algorithm, '±', '\u0085') > 0 &&
					!SmpSessionTable.KeysEqual<string, string>(algorithm, name, 'ʸ', '˖'))
				{
					throw new AppException(1010, nsoftware.IPWorksSSH.ESExec.JoinStrings(new string[]
					{
						nsoftware.IPWorks.ECertMgr.DecodeString(5, 1, 675238135),
						name,
						MelmeTro.core.ConnectionOption.DecodeString(4, 1116075418, 8),
						algorithm,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ISDATE), 6, 1094186475)
					}, 725, 758));
				}
				signature = reader.ReadPrefixedBytes();
			}
			else
			{
				signature = blob;
			}

			object publicKey = ExportKeyParameters(key, true);
			// This default hash name holds unless a curve key with Position 0, 1 or 2 replaces it
			// below.
			string hashName = ReturnValueCommand.DecodeTableEntry(1079448487, 12, 4, 9L);

			if (publicKey is CipherTransform2)
			{
				CipherTransform2 curveKey = (CipherTransform2)publicKey;
				if (curveKey.Position == 0)
				{
					hashName = ResponseParser.DecodeStringAlternate(0, 333546373, '~');
				}
				else if (curveKey.Position == 1)
				{
					hashName = nsoftware.IPWorks.ECertMgr.DecodeString(12, 3, 675225981);
				}
				else if (curveKey.Position == 2)
				{
					hashName = nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675238670);
				}

				// A kind that IsExportableKind accepts is verified with a null hash name. Any
				// other kind's signature is read as two length-prefixed values, each resized to
				// the width GetSeparatorCode gives for the curve position, and the two are written
				// back to back.
				if (NCryptKeyStore.IsExportableKind(curveKey))
				{
					hashName = null;
				}
				else
				{
					ByteBuffer3 parts = new ByteBuffer3(signature);
					ByteBuffer7 joined = new ByteBuffer7();
					joined.WriteBuffer(CipherTransform2.ResizeBuffer(parts.ReadPrefixedBytes(), NCryptKeyStore.GetSeparatorCode(curveKey.Position)));
					joined.WriteBuffer(CipherTransform2.ResizeBuffer(parts.ReadPrefixedBytes(), NCryptKeyStore.GetSeparatorCode(curveKey.Position)));
					signature = joined.ToArray();
				}
			}

			return CryptoHelpers.VerifyRsaSignature(publicKey, signature, data, hashName);
		}

		/// <summary>
		/// A null value maps to null. When ToByteArray puts a zero sign byte in front, it is
		/// dropped. For example, [0x00, 0x80] becomes [0x80].
		/// </summary>
		private static byte[] ToUnsignedBytes(BigNumber value)
		{
			if (value == null)
			{
				return null;
			}
			byte[] bytes = value.ToByteArray();
			if (bytes[0] == 0)
			{
				bytes = StringDecoder.SliceBytes(bytes, 1, bytes.Length - 1);
			}
			return bytes;
		}

		/// <summary>
		/// Key type 1 gives RSA parameters, 3 certificate data, 4 elliptic-curve data, and any other
		/// value DSA parameters. With publicOnly set, the private part is never read. Returns null
		/// when neither the private nor the public part exists.
		/// </summary>
		public static object ExportKeyParameters(ConnectionDescriptor key, bool publicOnly)
		{
			if (key.GetKeyType() == 1)
			{
				IBlockStreamReader privateKey = null;
				if (!publicOnly)
				{
					privateKey = (IBlockStreamReader)key.GetRecordSet();
				}
				// Each cast throws InvalidCastException if the stored record is not the type this
				// key type expects.
				IDataBlockReader publicKey = (IDataBlockReader)key.GetRecord();
				if (privateKey == null && publicKey == null)
				{
					return null;
				}

				RSAParameters parameters = new RSAParameters();
				if (publicKey != null)
				{
					parameters.Modulus = ToUnsignedBytes(publicKey.GetHeaderSource());
					parameters.Exponent = ToUnsignedBytes(publicKey.GetBlockSource());
				}
				// Private-key values are written after the public ones, so the private modulus
				// replaces the public modulus. Exponent, P, Q, DP, DQ and InverseQ come only from
				// a key that implements IRecordSetSource.
				if (privateKey != null)
				{
					parameters.Modulus = ToUnsignedBytes(privateKey.GetHeaderSource());
					parameters.D = ToUnsignedBytes(privateKey.GetStreamSource());
					IRecordSetSource fullKey = privateKey as IRecordSetSource;
					if (fullKey != null)
					{
						parameters.Exponent = ToUnsignedBytes(fullKey.GetRecordSetA());
						parameters.P = ToUnsignedBytes(fullKey.GetRecordSetB());
						parameters.Q = ToUnsignedBytes(fullKey.GetRecordSetC());
						parameters.DP = ToUnsignedBytes(fullKey.GetRecordSetD());
						parameters.DQ = ToUnsignedBytes(fullKey.GetRecordSetE());
						parameters.InverseQ = ToUnsignedBytes(fullKey.GetRecordSetF());
					}
				}
				return parameters;
			}

			if (key.GetKeyType() == 3)
			{
				IIndexedWriter privateKey = null;
				if (!publicOnly)
				{
					privateKey = (IIndexedWriter)key.GetRecordSet();
				}
				IIndexedReader publicKey = (IIndexedReader)key.GetRecord();
				if (privateKey == null && publicKey == null)
				{
					return null;
				}
				return KeyExporter.FillCertificateData(privateKey, publicKey);
			}

			if (key.GetKeyType() == 4)
			{
				SegmentedPayload privateKey = null;
				if (!publicOnly)
				{
					privateKey = (SegmentedPayload)key.GetRecordSet();
				}
				BinaryPayload publicKey = (BinaryPayload)key.GetRecord();
				if (privateKey == null && publicKey == null)
				{
					return null;
				}
				return KeyExporter.FillEcdsaData(privateKey, publicKey);
			}

			IRecordSetWriter dsaPrivateKey = null;
			if (!publicOnly)
			{
				dsaPrivateKey = (IRecordSetWriter)key.GetRecordSet();
			}
			IRecordSetReader dsaPublicKey = (IRecordSetReader)key.GetRecord();
			if (dsaPrivateKey == null && dsaPublicKey == null)
			{
				return null;
			}

			DSAParameters dsaParameters = new DSAParameters();
			IRecordSetCursor domain = null;
			if (dsaPublicKey != null)
			{
				dsaParameters.Y = ToUnsignedBytes(dsaPublicKey.GetReaderSet());
				domain = dsaPublicKey.GetCursor() as IRecordSetCursor;
			}
			// The domain values P, G and Q come from the public key's cursor when there is a
			// public key. The private key's cursor is used only when no public key exists. If
			// neither cursor is an IRecordSetCursor, they stay unset.
			if (dsaPrivateKey != null)
			{
				dsaParameters.X = ToUnsignedBytes(dsaPrivateKey.GetWriterSet());
				if (dsaPublicKey == null)
				{
					domain = dsaPrivateKey.GetCursor() as IRecordSetCursor;
				}
			}
			if (domain != null)
			{
				dsaParameters.P = ToUnsignedBytes(domain.GetFirstRecordSet());
				dsaParameters.G = ToUnsignedBytes(domain.GetPreviousRecordSet());
				dsaParameters.Q = ToUnsignedBytes(domain.GetNextRecordSet());
			}
			return dsaParameters;
		}
	}
}

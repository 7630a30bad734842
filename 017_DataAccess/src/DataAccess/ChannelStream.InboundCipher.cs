/*
 * Sets up the inbound side of a channel and exports key material. InitializeKey builds the
 * decryptor, the keyed hash and the optional inflater, and stores their sizes in State for later
 * reads. TransformChunks decrypts data, using a counter keystream when a counter is given.
 * ExportKey and GetKeyBytes serialize the active session's public key parameters into a
 * ByteBuffer3. The session helpers fetch a StreamBuffer and pass it to ProcessMessage along with
 * an argument array.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DataAccess;
using MelmeTro.Formatters;
using MelmeTro.core;

#pragma warning disable CS0168
#pragma warning disable CS1570
#pragma warning disable CS1591
#pragma warning disable CS1572
#pragma warning disable CS0105

namespace DataAccess {
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		protected internal void InitializeKey(string cipherName, byte[] iv, byte[] key, string macName, byte[] macKey, string compression) {
			try {
				// Any buffered input is dropped, so no data from before the key change reaches the
				// new decryptor.
				InputBuffer = null;
				Decryptor = CreateTransform(cipherName, 0, key, iv);
				State.Timeout = CryptoHelpers.GetOutputBlockSize(Decryptor);

				// When the cipher name matches either of two names, 0x600 bytes of zeros are
				// pushed through the decryptor and the output is discarded. This advances its
				// state before any real data arrives. Any failure during that step is ignored.
				if (SmpSessionTable.KeysEqual<string, string>(cipherName,
						ResponseParser.DecodeStringFromTable(0,
						851916987, '«'), 'Û', 'µ') ||
					SmpSessionTable.KeysEqual<string, string>(cipherName,
						DaemonDataSourceFactory.ResolveName('×',
						0x00000007, 1485157517, typeof(NullFilter)),
						'\u0136', '\u0158')) {
					try {
						Decryptor.TransformBlock(new byte[0x600],
							0, 0x600, new byte[0x600], 0);
					} catch (Exception) {}
				}

				if (SmpSessionTable.KeysEqual<string, string>(macName,
						ResponseParser.DecodeStringFromTable(8,
						851951728, 'µ'), '\u0302', '\u036c')) {
					ReceiveMac = null;
					State.Flags = 0;
				}

				else {
					// The MAC name is split on a separator, and the first two parts are rejoined
					// to form the hash name. One particular hash name is then rewritten, using the
					// third part when it exists and is not a set value, or a fixed name otherwise.
					string[] parts = (string[]) StringDecoder.SplitStringSimple(macName,
						MelmeTro.core.ConnectionOption.DecodeString(0,
						1116017355, 8));

					string hashName = StringDecoder.JoinStringsRange(
						ResponseParser.DecodeStringAlternate(2,
						333513040, 't'), parts, 0, 2);

					if (SmpSessionTable.KeysEqual<string, string>(hashName,
							MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'o', 279019602),
							'\u01e9', '\u0187')) {
						if (parts.Length >= 3 &&
							!SmpSessionTable.KeysEqual<string, string>(parts[2],
							MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'þ', 278925332),
							'\u0003', 'm')) {
							hashName = QueryPreparationStatement.ConcatenateValues<string, string>(
								ReturnValueCommand.DecodeTableEntry(1079319268, 16, 3, 4L),
								parts[2], 1008, 998);
						}

						else {
							hashName = StringResolver.DecodeString(11L, null, 994140109, 4);
						}
					}

					ReceiveMac = null;
					// The keyed-hash factory that takes an extra flag is tried only when the
					// provider is a CryptoAlgorithmRegistry. Its exceptions are swallowed, so the
					// plain factory below always acts as the fallback.
					if (CryptoProvider.GetInstance() is CryptoAlgorithmRegistry) {
						try {
							ReceiveMac = CryptoHelpers.CreateKeyedHashFor(hashName, true);
						} catch (Exception) {}
					}

					if (ReceiveMac == null) {
						ReceiveMac = CryptoHelpers.CreateKeyedHash(hashName);
					}

					CryptoHelpers.ApplyHmacKey(ReceiveMac, macKey);
					State.Flags = CryptoHelpers.GetHashSize(ReceiveMac);

					// A set substring in the MAC name overrides the hash size with 0x60. After the
					// division by 8 that gives 96 / 8 = 12.
					int res = IndexEncoder.IndexOfSequence<string, string>(macName,
						ResponseParser.DecodeStringAlternate(4, 333565478, '\u0015'), 339, 332);

					if (res > -1) {
						State.Flags = 0x00000060;
					}

					State.Flags /= 8;
				}

				// Sized from State.Flags. This is 0 when no MAC is used, and otherwise the value
				// divided by 8 above.
				base.protocolFlags = new byte[State.Flags];

				// A matching compression name creates an Inflater with a 0x10000-byte (65536)
				// buffer. Any other name clears both.
				if (SmpSessionTable.KeysEqual<string, string>(compression,
						ResponseParser.DecodeStringFromTable(1,
						851903072, 'ë'), 'Ù', '·')) {
					State.Session = new App.Messaging.Inflater();
					IvBytes = new byte[0x00010000];
				}

				else {
					State.Session = null;
					IvBytes = null;
				}

				State.HasPending = false;
			} catch (CryptographicException err) {
				throw new AppException(1006,
					ResponseParser.DecodeStringAlternate(3, 333565479, '&') +
					AppException.GetMessage(err));
			}
		}

		protected internal int TransformChunks(ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			if (counter != null) {
				// The count is rounded up to whole counter blocks. For example, count 20 with a
				// 16-byte counter gives 2 blocks and a 32-byte keystream. The counter advances
				// twice, and only the first 20 keystream bytes are XORed with the input.
				int blocks = (count + counter.Length - 1) / counter.Length;
				byte[] keyStream = new byte[blocks * counter.Length];

				for (int i = 0; i < blocks; i++) {
					TimeHelper.CopyBlock(counter, 0, keyStream, counter.Length * i,
						counter.Length);
					IncrementCounter(counter);
				}

				transform.TransformBlock(keyStream, 0,
					keyStream.Length, keyStream, 0);

				for (int i = 0; i < count; i++)
					output[outputOffset + i] =
						(byte)(keyStream[i] ^
						input[inputOffset + i]);

				return count;
			}

			// Without a counter, the transform handles the data directly and its own byte count is
			// returned.
			return transform.TransformBlock(input,
				inputOffset, count, output, outputOffset);
		}

		protected internal int ReadStatus()
		{
			// Returns the key type only when a session exists and holds a private key. Otherwise
			// it returns 0.
			return ActiveSession != null ? 
				(ActiveSession.HasPrivateKey() ? ActiveSession.GetKeyType() : 0) :
				(0);
		}

		protected internal byte[] ExportKey() {
			object x = new ByteBuffer3();
			object y = ExportKeyParameters(ActiveSession, true);
			
			// RSA keys are written as a name string, then the exponent and modulus blobs. DSA
			// writes P, Q, G and Y after its name. Any result that is neither RSAParameters nor
			// CipherTransform2 is cast to DSAParameters.
			if (y is RSAParameters) {
				RSAParameters p = (RSAParameters) y;
				
				((ByteBuffer3)x).WriteString(
					nsoftware.IPWorks.ECertMgr.Ⴍ(1,
					7, 675233544));
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001,
					p.Exponent).ႠႷ());
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001,
					p.Modulus).ႠႷ());
			}
			
			else if (y is CipherTransform2) {
				if (NCryptKeyStore.IsExportableKind((CipherTransform2) y)) {
					TokenLoader.WriteOptions((CipherTransform2)
						y, x as ByteBuffer3);
				}
				
				else {
					OptionWriter.WriteCredentials((CipherTransform2)
						y, x as ByteBuffer3);
				}
			}
			
			else {
				DSAParameters j = (DSAParameters) y;
				((ByteBuffer3)x).WriteString(
					TDS.Core.TDS_Token.DecodeCachedString(typeof(
					nsoftware.core.IIpmonitorEvents),
					0x00000001, 0x414490e2));
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001, j.P).ႠႷ());
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001, j.Q).ႠႷ());
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001, j.G).ႠႷ());
					
				(x as ByteBuffer3).WriteBlob(new
					BigNumber(0x00000001, j.Y).ႠႷ());
			}
			
			return ((ByteBuffer3) x).ToArray() as byte[];
		}

		protected internal byte[] GetKeyBytes(string keyType) {
			object d;

			// Key parameters are exported only when the requested type matches case-insensitively
			// and ReadStatus reports the matching kind, 3 or 4. Every other case returns the
			// encoded form from ႣႭႣ().
			if (StringDecoder.EqualsIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 1, 675233550),
					keyType) && this.ReadStatus() == 0x00000003) {
				d = ExportKey();
			}
			
			else if (StringDecoder.EqualsIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(
					MySQL.Core.MySqlPrepareOKPacket),
					2,
					0x414490e1), keyType) && this.ReadStatus() == 0x00000004) {
				d = ExportKey();
			}
			
			else {
				d = ႣႭႣ().GetEncoded();
			}

			return d as byte[];
		}

		public StreamBuffer CreateSession(string host, int port, string target, int targetPort) {
			object channel = ReceiveChannel();
			SetParameters(channel as StreamBuffer, host, port, target, targetPort);
			return channel as StreamBuffer;
		}

		public void SetParameters(StreamBuffer buffer, string host, int port, string target, int targetPort) {
			// Host, port, target and target port are boxed into an array, in that order, for
			// ProcessMessage.
			object[] xb = new object[]{host,port,target,targetPort};
			ProcessMessage(buffer, xb);
		}

		protected internal StreamBuffer OpenSession3(string name) {
			// Passes a null argument array to ProcessMessage.
			return OpenSessionWithArgs(name, null) as StreamBuffer;
		}

		protected internal StreamBuffer OpenSessionWithArgs(string name, object[] args) {
			object channel = GetChannel(name);
			ProcessMessage((StreamBuffer) channel, args);
			return (StreamBuffer) channel;
		}
	}
}

/*
 * Creates, exports and restores key pairs carried in CipherTransform2 envelopes, and routes
 * signing and verification to the right backend. The key pair lives in the base-class fields:
 * AssociatedData holds the public part (exported as Checksum) and Nonce the private part (exported
 * as Signature). BlockSize records which of the two key kinds is held. Signing and verification
 * first check IsStrongMode, then whether the private and public buffers are set, and finally
 * options.Native, which chooses between two implementations.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		public CipherTransform2 CreateKeyEnvelope(bool withPrvKey)
		{
			// Only key kinds 3 and 4 are accepted; any other BlockSize is rejected before any key
			// material is touched.
			if (this.BlockSize != 3 && this.BlockSize != 4)
			{
				throw new CryptographicException("Unknown key type.");
			}
			bool flag = this.BlockSize == 3;
			// If only the private part exists, the public part is derived from it, so the existing
			// private key is kept.
			if (base.AssociatedData == null && base.Nonce != null)
			{
				base.AssociatedData = Ed25519Signer.GenerateKey(base.Nonce);
			}
			else if (base.AssociatedData == null && base.Nonce == null)
			{
				// With neither part set, a fresh pair is created: 32-byte buffers for kind 3 and
				// 57-byte buffers for kind 4.
				if (flag)
				{
					base.AssociatedData = new byte[32];
					base.Nonce = new byte[32];
					Ed25519Signer.FillRandom(base.AssociatedData, base.Nonce);
				}
				else
				{
					base.AssociatedData = new byte[57];
					base.Nonce = new byte[57];
					Ed25519Signer.ExpandKey(base.AssociatedData, base.Nonce);
				}
			}
			// The private part is included only when withPrvKey is true, so a public-only envelope
			// can be handed out.
			return new CipherTransform2
			{
				Position = this.BlockSize,
				Checksum = base.AssociatedData,
				Signature = ((!withPrvKey) ? null : base.Nonce)
			};
		}

		public void RestoreFromEnvelope(CipherTransform2 pKey)
		{
			// The pair is checked before any field is overwritten, so a rejected envelope leaves
			// the current key unchanged.
			if (!Ed25519Signer.ValidateKeys(pKey.Checksum, pKey.Signature, this.IsPadded))
			{
				throw new CryptographicException("Setting CNG asymmetric private key failed.");
			}
			base.Nonce = pKey.Signature;
			base.AssociatedData = pKey.Checksum;
			// An envelope that carries only the private part gets its public part derived here.
			if (base.Nonce != null && base.AssociatedData == null)
			{
				base.AssociatedData = Ed25519Signer.GenerateKey(base.Nonce);
			}
			// The kind is inferred from the public key length: 32 bytes gives 3, and any other
			// length gives 4.
			this.BlockSize = ((base.AssociatedData.Length == 32) ? 3 : 4);
		}

		public byte[] HashPayload(byte[] data)
		{
			byte[] array;
			// In strong mode the raw data goes straight to Encrypt without hashing; otherwise it
			// is hashed with a new Sha1Algorithm and then signed through ProtectData.
			if (this.IsStrongMode())
			{
				array = this.Encrypt(data);
			}
			else
			{
				HashAlgorithm sha1Hash = new Sha1Algorithm();
				array = this.ProtectData(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(sha1Hash, data, 853, 773));
			}
			return array;
		}

		public bool VerifyHash(byte[] data, byte[] sigbits)
		{
			bool flag;
			// This mirrors HashPayload, so data signed by one mode must be verified in the same
			// mode.
			if (this.IsStrongMode())
			{
				flag = this.TryDecrypt(data, sigbits);
			}
			else
			{
				HashAlgorithm sha1Hash = new Sha1Algorithm();
				flag = this.VerifySignature(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(sha1Hash, data, 501, 421), sigbits);
			}
			return flag;
		}

		public byte[] ProtectData(byte[] hash)
		{
			if (this.IsOpen && this.IsStrongMode())
			{
				return this.Encrypt(hash);
			}
			// These checks run only outside strong mode; signing there also needs OutputBuffer,
			// which verification does not check.
			if (hash == null)
			{
				throw new ArgumentNullException(ReturnValueCommand.DecodeTableEntry(1079441901, 7, 5, 5L));
			}
			if (this.keyBlob == null || base.InputBuffer == null)
			{
				throw new CryptographicException("Can't sign a message without private key.");
			}
			if (base.OutputBuffer == null)
			{
				throw new CryptographicException("ECDsa private key is not set.");
			}
			// options.Native selects between ProcessKeyBlock and SignHash; VerifySignature, WrapKey and
			// ImportKeyBlob branch on the same flag.
			if (!this.options.Native)
			{
				return this.ProcessKeyBlock(hash);
			}
			return this.SignHash(hash);
		}

		public bool VerifySignature(byte[] hash, byte[] signature)
		{
			if (this.IsOpen && this.IsStrongMode())
			{
				return this.TryDecrypt(hash, signature);
			}
			if (hash == null)
			{
				throw new ArgumentNullException("Invalid input data.");
			}
			if (signature == null)
			{
				throw new ArgumentNullException("Invalid input data.");
			}
			// Verification requires the same keyBlob and InputBuffer as signing.
			if (this.keyBlob == null || base.InputBuffer == null)
			{
				throw new CryptographicException("Can't sign a message without private key.");
			}
			if (!this.options.Native)
			{
				return this.DecryptAndVerify(hash, signature);
			}
			return this.VerifyHash2(hash, signature);
		}

		public byte[] WrapKey(CipherTransform2 envelope, int algorithmId, byte[] data1, byte[] data2, byte[] data3)
		{
			if (!this.options.Native)
			{
				return (byte[])this.DeriveSecret(envelope, algorithmId, data1, data2, data3);
			}
			string text;
			// The name passed to BuildSignature depends on algorithmId: 7 to 11 inclusive use
			// KeyNamePrefix, 12 uses ExportPolicyName, and every other id uses AlgorithmName.
			if (algorithmId >= 7 && algorithmId <= 11)
			{
				text = NCryptKeyStore.KeyNamePrefix;
			}
			else if (algorithmId == 12)
			{
				text = NCryptKeyStore.ExportPolicyName;
			}
			else
			{
				text = NCryptKeyStore.AlgorithmName;
			}
			return (byte[])this.BuildSignature(envelope, text, algorithmId, data1, data2, data3);
		}

		public byte[] ImportKeyBlob(CipherTransform2 envelope, string hashAlgorithm, byte[] data1, byte[] data2, byte[] data3, byte[] data4, byte[] data5)
		{
			// The non-native path ignores hashAlgorithm entirely.
			if (!this.options.Native)
			{
				return (byte[])this.DeriveKeyMaterial(envelope, data1, data2, data3, data4, data5);
			}
			// A non-empty hashAlgorithm is accepted only if its upper-cased form equals "SHA";
			// anything else is rejected.
			if (hashAlgorithm != null && execmodel.ExistsExecutor.ParseOrLength<string>(hashAlgorithm, '\u0382', '\u03B6') > 0 && !SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.InfoConsts.ToUpperText<string>(hashAlgorithm, 24, '!'), "SHA", '\u012E', '\u0140'))
			{
				throw new CryptographicException("Option to enforce a specific hash algorithm is not supported.");
			}
			// A null or empty hashAlgorithm is replaced with a default before the call.
			if (hashAlgorithm == null || execmodel.ExistsExecutor.ParseOrLength<string>(hashAlgorithm, '\u011F', '\u012B') == 0)
			{
				hashAlgorithm = ResponseParser.DecodeStringAlternate(4, 333546369, 'w');
			}
			return (byte[])this.DeriveKeyMaterial(envelope, hashAlgorithm, data1, data2, data3, data4, data5);
		}

		private void ValidateEnvelope(CipherTransform2 envelope)
		{
			// An envelope is accepted only if the key buffers are set, Trailer and Digest are
			// present, and its Position equals this store's BlockSize.
			if (this.keyBlob == null || base.InputBuffer == null)
			{
				throw new CryptographicException("Invalid key, can't create signature on remote process.");
			}
			if (base.OutputBuffer == null)
			{
				throw new CryptographicException("Invalid key, can't verify signature on remote process.");
			}
			if (envelope == null || envelope.Trailer == null || envelope.Digest == null)
			{
				throw new CryptographicException("Invalid key, can't create signature on remote process.");
			}
			if (envelope.Position != this.BlockSize)
			{
				throw new CryptographicException("Invalid key, can't create signature on remote process.");
			}
		}
	}
}

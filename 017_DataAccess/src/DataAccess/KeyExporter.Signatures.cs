/*
 * Checks a signature over signed content against a certificate's public key. The byte-array
 * overload parses the signed data into a signer record and wraps the certificate bytes. The second
 * overload then picks a branch by key type, builds the matching key object and passes the
 * signature bytes, content bytes and a hash name to CryptoHelpers.VerifyRsaSignature. Hash names
 * come from lookup tables keyed by the signer's algorithm identifier, and an unknown identifier
 * throws CryptographicException instead of returning false. NormalizeAlgorithmName separately maps
 * free-form algorithm text to a fixed name by substring search.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static bool VerifySignature(byte[] signedData, byte[] certificate)
		{
			// The parser is held as ContextHolder but cast back to DigestBuilder for each use.
			// Parse must run before Certificate is read, because Certificate supplies the signer
			// record that holds the signature, content and algorithm identifier.
			ContextHolder holder = new DigestBuilder();
			((DigestBuilder)holder).Parse(signedData);
			// The certificate bytes are wrapped in a ConnectionDescriptor, which is where the key
			// type and the public key material are read from.
			return VerifySignature(((DigestBuilder)holder).Certificate, new ConnectionDescriptor(certificate));
		}

		public static bool VerifySignature(SignerKey signer, ConnectionDescriptor key)
		{
			// GetKeyType picks the key kind. Values 1 to 4 each take their own branch, and any
			// other value falls through to false.
			if (key.GetKeyType() == 1)
			{
				// The builder returns an object that is unboxed here. The hash name follows the
				// signer's own algorithm identifier, so an unrecognised identifier throws from
				// GetRsaHashName rather than reaching the verifier.
				RSAParameters rsaParameters = (RSAParameters)CreateKeyObject(key);
				return CryptoHelpers.VerifyRsaSignature(rsaParameters, signer.SignatureValue.Buffer, signer.Content.GetBytes(), GetRsaHashName(signer.SignatureAlgorithm.Identifier.Title));
			}
			if (key.GetKeyType() == 2)
			{
				DSAParameters dsaParameters = (DSAParameters)BuildDsaWrapper(key);
				RelayStage stage = new RelayStage();
				// The DSA signature is stored as two separate integers. They are joined into one
				// array, First and then Second, because the verifier takes a single
				// concatenated value and swapping them would fail verification.
				stage.ParseFrame(signer.SignatureValue.Buffer, 1);
				// The buffer length is the sum of both parts. For example, with 20-byte First and
				// Second parts the buffer is 40 bytes, and Second is copied starting at offset 20.
				byte[] signature = new byte[stage.First.Buffer.Length + stage.Second.Buffer.Length];
				TimeHelper.CopyBlock(stage.First.Buffer, 0, signature, 0, stage.First.Buffer.Length);
				TimeHelper.CopyBlock(stage.Second.Buffer, 0, signature, stage.First.Buffer.Length, stage.Second.Buffer.Length);
				// Unlike the RSA branch, this branch does not read the hash name from the signer's
				// algorithm identifier. It always passes the same fixed table entry.
				return CryptoHelpers.VerifyRsaSignature(dsaParameters, signature, signer.Content.GetBytes(), ReturnValueCommand.DecodeTableEntry(1079448485, 10, 6, 4L));
			}
			if (key.GetKeyType() == 3)
			{
				CipherTransform2 publicKey = (CipherTransform2)BuildCertificateData(key);
				// The slice starts at offset 1 with length one less than the buffer, so it drops
				// exactly the first byte and ends at the last one. For example, a 65-byte buffer
				// yields 64 signature bytes.
				ByteBuffer7 signature = new ByteBuffer7(signer.SignatureValue.Buffer, 1, signer.SignatureValue.Buffer.Length - 1);
				// The hash name for this key type comes from GetEcdsaHashName, whose table is
				// separate from the RSA one.
				return CryptoHelpers.VerifyRsaSignature(publicKey, signature.ToArray(), signer.Content.GetBytes(), GetEcdsaHashName(signer.SignatureAlgorithm.Identifier.Title));
			}
			if (key.GetKeyType() == 4)
			{
				CipherTransform2 publicKey = (CipherTransform2)BuildEcdsaKey(key);
				ByteBuffer7 signature = new ByteBuffer7(signer.SignatureValue.Buffer, 1, signer.SignatureValue.Buffer.Length - 1);
				// This branch slices the signature the same way as key type 3 but passes a null
				// hash name instead of looking one up.
				return CryptoHelpers.VerifyRsaSignature(publicKey, signature.ToArray(), signer.Content.GetBytes(), (string)null);
			}
			return false;
		}

		/// <summary>
		/// Each comparison is independent, and the first identifier that KeysEqual matches decides
		/// the result. If no entry matches, a CryptographicException is thrown, so callers never
		/// receive a null name.
		/// </summary>
		private static string GetRsaHashName(string oid)
		{
			if (SmpSessionTable.KeysEqual<string, string>(oid, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConditionSimplifier), 7, 1094134450), 'ɶ', 'Ș'))
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyBlob), 0, 1094129456);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.DoubleEqualityOperation), 4, 1094134362), 'ī', 'Ņ'))
			{
				return ReturnValueCommand.DecodeTableEntry(1079458858, 26, 7, 8L);
			}
			// These two identifiers both map to the same hash name.
			if (SmpSessionTable.KeysEqual<string, string>(oid, TDS.Core.TDS_Token.DecodeCachedString(typeof(Remote.Common.CoreBuffer), 6, 1094134337), 'ņ', 'Ĩ')
				|| SmpSessionTable.KeysEqual<string, string>(oid, ReturnValueCommand.DecodeTableEntry(1079439738, 8, 1, 5L), 'ɉ', 'ȧ'))
			{
				return ReturnValueCommand.DecodeTableEntry(1079448487, 31, 4, 5L);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, ReturnValueCommand.DecodeTableEntry(1079439722, 2, 1, 15L), 'a', '\u000F'))
			{
				return ResponseParser.DecodeStringAlternate(2, 333546375, '\u0081');
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.IndexInfo), 5, 1094134381), 'Ȧ', 'Ɉ'))
			{
				return nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675225974);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, MelmeTro.Formatters.toitalic.Ⴃ(991517255, 'm', 4), '˩', 'ʇ'))
			{
				return MelmeTro.Formatters.toitalic.Ⴃ(991511224, 'a', 2);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, StringResolver.DecodeString(5L, null, 994137847, 1), 'ɺ', 'Ȕ'))
			{
				return DaemonDataSourceFactory.ResolveName('ê', 3, 1485170893, typeof(MelmeTro.core.AWSSignatureDateTime));
			}
			throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991512118, ',', 7));
		}

		/// <summary>
		/// Same mapping as GetRsaHashName, but for the branch at key type 3. Its table is separate,
		/// and unknown identifiers throw as well.
		/// </summary>
		private static string GetEcdsaHashName(string oid)
		{
			if (SmpSessionTable.KeysEqual<string, string>(oid, ResponseParser.DecodeStringAlternate(4, 333547741, '\u0013'), 'Ů', 'Ā'))
			{
				return ReturnValueCommand.DecodeTableEntry(1079448482, 3, 1, 4L);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 7, 675233667), '\u008F', 'á'))
			{
				return ResponseParser.DecodeStringAlternate(2, 333546375, 'ü');
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, DaemonDataSourceFactory.ResolveName('¤', 5, 1485169012, typeof(execmodel.SlicingMode)), '<', 'R'))
			{
				return nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675225976);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '£', 278923248), 'ˏ', 'ʡ'))
			{
				return MelmeTro.Formatters.toitalic.Ⴃ(991511225, 'ú', 3);
			}
			if (SmpSessionTable.KeysEqual<string, string>(oid, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675233724), 'ş', 'ı'))
			{
				return DaemonDataSourceFactory.ResolveName('Ý', 7, 1485170889, typeof(NativeErrorException));
			}
			throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991512119, '[', 6));
		}

		/// <summary>
		/// Only indexes 0, 1 and 2 have names. Any other value, negative ones included, throws
		/// CryptographicException.
		/// </summary>
		private static string GetHashNameBySize(int index)
		{
			if (index == 0)
			{
				// The index argument passed here is always 0, because this branch runs only when
				// index is 0.
				return nsoftware.IPWorks.ECertMgr.Ⴍ(index, 5, 675233665);
			}
			if (index == 1)
			{
				return DaemonDataSourceFactory.ResolveName('<', 5, 1485169012, typeof(BigNumber));
			}
			if (index == 2)
			{
				return MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'S', 278923252);
			}
			throw new CryptographicException(ResponseParser.DecodeStringAlternate(6, 333547723, 'Ò'));
		}

		public static string NormalizeAlgorithmName(string algorithm)
		{
			// Null input, or input for which ParseOrLength returns zero or less, gets a fixed
			// default name instead of being searched.
			if (algorithm == null || execmodel.ExistsExecutor.ParseOrLength<string>(algorithm, '=', '\t') <= 0)
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.IBatchOperationMgr), 7, 1094134336);
			}
			// The searches below run on this upper-cased copy, so they ignore the caller's casing.
			// The unchanged input is what comes back when nothing matches.
			string text = MelmeTro.core.InfoConsts.ToUpperText<string>(algorithm, 723, '˪') as string;
			// The patterns are tried in order and the first hit wins. If a text contains two
			// patterns, it gets the name of the one checked earlier, so reordering these checks
			// changes results.
			if (IndexEncoder.IndexOfSequence<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IJsonoldEvents), 7, 1094129463), 494, 497) >= 0)
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(TableColumnsStatement), 0, 1094134453);
			}
			if (IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079458860, 30, 1, 15L), 27, 4) >= 0)
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ReportFormatter), 0, 1094134366);
			}
			if (IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079448483, 15, 0, 9L), 533, 522) >= 0
				|| IndexEncoder.IndexOfSequence<string, string>(text, DaemonDataSourceFactory.ResolveName('µ', 3, 1485131029, typeof(FormulaFunction)), 425, 438) >= 0)
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ParameterLayout), 8, 1094134351);
			}
			if (IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(2, 333546375, 'K'), 98, 125) >= 0
				|| IndexEncoder.IndexOfSequence<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079458894, 10, 6, 7L), 193, 222) >= 0)
			{
				return ReturnValueCommand.DecodeTableEntry(1079439725, 22, 6, 11L);
			}
			if (IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 7, 675225977), 89, 70) >= 0
				|| IndexEncoder.IndexOfSequence<string, string>(text, ResponseParser.DecodeStringAlternate(2, 333519607, 'N'), 67, 92) >= 0)
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ProcedureListQuery), 2, 1094134378);
			}
			if (IndexEncoder.IndexOfSequence<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991511218, '\0', 8), 257, 286) >= 0
				|| IndexEncoder.IndexOfSequence<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675263087), 810, 821) >= 0)
			{
				return MelmeTro.Formatters.toitalic.Ⴃ(991517255, 'ñ', 4);
			}
			// These two checks call string.IndexOf(string) directly. In .NET that overload
			// compares using the current culture, unlike the IndexOfSequence helper used by the
			// checks above.
			if (text.IndexOf(DaemonDataSourceFactory.ResolveName('s', 5, 1485170891, typeof(ႷႤႼႭ))) >= 0
				|| text.IndexOf(MelmeTro.core.ConnectionOption.DecodeString(11, 1116051213, 8)) >= 0)
			{
				return StringResolver.DecodeString(3L, null, 994137841, 7);
			}
			// Input that matches no pattern is returned exactly as given, not upper-cased.
			return algorithm;
		}
	}
}

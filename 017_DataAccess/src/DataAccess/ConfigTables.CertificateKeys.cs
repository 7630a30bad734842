/*
 * Assembles certificate chains and turns certificate keys into RSA, DSA or KeyParameters values.
 * Process walks issuer links from a leaf through certificates split out of a bundle string. The
 * Extract methods drop the public or private half based on the certificate's own state, and the
 * Build methods copy the key components that are present. The Pad methods resize component arrays
 * to lengths derived from the modulus or prime size, and FormatDate chooses between two date
 * renderings.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class ConfigTables
	{
		public static void Process(Certificate certificate, string bundle, MelmeTro.core.j2cs.JavaVector chain)
		{
			// The starting certificate is always the first chain entry, even when the bundle is
			// empty.
			MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(chain, certificate, 462, 511);
			if (ByteConverter.IsNullOrEmptyText(bundle))
			{
				return;
			}
			// Each token becomes a candidate certificate; candidates are consumed as the chain
			// grows.
			string[] parts = SplitTokens(bundle);
			MelmeTro.core.j2cs.JavaVector candidates = new MelmeTro.core.j2cs.JavaVector();
			for (int i = 0; i < parts.Length; i++)
			{
				Certificate candidate = new Certificate(7, parts[i], ResponseParser.DecodeStringAlternate(8, 333513050, '\u00AD'), ResponseParser.DecodeStringFromTable(0, 851956680, '¢'));
				MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(candidates, candidate, 192, 241);
			}
			Certificate current = certificate;
			// Each pass either removes one candidate or returns, so the loop runs at most once per
			// candidate.
			while (true)
			{
				var issuer = SplitFields(current.GetIssuerName());
				int index = 0;
				for (; index < candidates.Size(); index++)
				{
					Certificate candidate = (Certificate)candidates.Get(index);
					try
					{
						// A candidate matches when its subject fields equal the current issuer's
						// fields and its key verifies the current certificate's signature.
						if (!SmpSessionTable.KeysEqual<string, string>(SplitFields(candidate.GetSubjectName()), (string)(object)issuer, '̄', 'ͪ') || !KeyExporter.VerifySignature(current.GetRawCertBytes(), candidate.GetRawCertBytes()))
						{
							continue;
						}
						// The matched candidate becomes the next link, so the following pass looks
						// for its issuer.
						current = candidate;
						MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(chain, candidate, 783, 830);
					}
					catch (CryptographicException)
					{
					}
					// Reached on a match or on a CryptographicException; in the exception case the
					// candidate is removed below without joining the chain, and the search resumes
					// from the same certificate.
					break;
				}
				// No candidate matched, so the chain ends here.
				if (index >= candidates.Size())
				{
					return;
				}
				candidates.RemoveIndex(index);
			}
		}

		/// <summary>
		/// Cuts text at each delimiter occurrence, and each piece after the first begins with the
		/// delimiter. With delimiter D, "aDbDc" yields "a", "Db", "Dc".
		/// </summary>
		public static string[] SplitTokens(string text)
		{
			TextList parts = new TextList();
			int start = 0;
			int index = 0;
			while ((index = FormulaAliasRewriter.IndexOfFrom<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 3, 675263263), index, 264, 373)) >= 0)
			{
				// A delimiter at the current start, such as position 0, produces no empty piece.
				if (index > start)
				{
					parts.Add(MelmeTro.core.j2cs.Converter.GetSubstring(text, start, index));
					start = index;
				}
				index++;
			}
			// The tail is appended, so text without a delimiter comes back as one element.
			if (start >= 0)
			{
				parts.Add(MelmeTro.core.j2cs.Converter.GetSubstring(text, start));
			}
			return (string[])(object)parts.ToArray();
		}

		public static string FormatDate(DateTime date)
		{
			var utcTime = QueryPreparationStatement.ConcatenateValues<string, string>(date.ToString(StringResolver.DecodeString(13L, null, 994137703, 6), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('΅', 'δ')), ResponseParser.DecodeStringAlternate(8, 333518480, ')'), 173, 187);
			var generalizedTime = QueryPreparationStatement.ConcatenateValues<string, string>(date.ToString(MelmeTro.Formatters.toitalic.Ⴃ(991517537, 'Ï', 5), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('ǯ', 'Ǟ')), ResponseParser.DecodeStringAlternate(1, 333518489, 'î'), 294, 304);
			// The value DateDigitSum returns for the date chooses the form: 2050 or more gives the
			// second rendering, anything lower gives the first.
			if (ValueConverter3.DateDigitSum(ref date, 374, 'Ų') >= 2050)
			{
				return (string)(object)generalizedTime;
			}
			return (string)(object)utcTime;
		}

		public static object ExtractRsaKey(Certificate certificate)
		{
			IChildLinked privateKey = (IChildLinked)(object)certificate.GetPrivateKey();
			INodeLinked publicKey = (INodeLinked)(object)certificate.GetAsymmetricKey();
			// The public key is kept only when the store data text gives a positive result; the
			// private key only when the certificate reports one.
			if (!(execmodel.ExistsExecutor.ParseOrLength<string>(certificate.GetStoreDataText(), 'ǩ', 'ǝ') > 0))
			{
				publicKey = null;
			}
			if (!certificate.HasPrivateKey())
			{
				privateKey = null;
			}
			return BuildRsaParameters(privateKey, publicKey);
		}

		public static object BuildRsaParameters(IChildLinked privateKey, INodeLinked publicKey)
		{
			if (privateKey == null && publicKey == null)
			{
				return null;
			}
			RSAParameters parameters = default(RSAParameters);
			if (publicKey != null)
			{
				// A present private key overwrites Modulus below, so its value wins over the
				// public key's.
				parameters.Modulus = ReadKeyBytes(publicKey.GetSibling());
				parameters.Exponent = ReadKeyBytes(publicKey.GetNodeLink());
			}
			if (privateKey != null)
			{
				parameters.Modulus = ReadKeyBytes(privateKey.GetSibling());
				parameters.D = ReadKeyBytes(privateKey.GetChildLink());
				// Exponent and the CRT values are filled only for a full private key; otherwise
				// they stay null.
				if ((object)privateKey is IFullNode)
				{
					IFullNode full = (IFullNode)(object)privateKey;
					parameters.Exponent = ReadKeyBytes(full.GetFullA());
					parameters.P = ReadKeyBytes(full.GetFullB());
					parameters.Q = ReadKeyBytes(full.GetFullC());
					parameters.DP = ReadKeyBytes(full.GetFullD());
					parameters.DQ = ReadKeyBytes(full.GetFullE());
					parameters.InverseQ = ReadKeyBytes(full.GetFullF());
				}
			}
			return parameters;
		}

		public static object ExtractDsaKey(Certificate certificate)
		{
			IComposite privateKey = (IComposite)(object)certificate.GetPrivateKey();
			ICompositeWriter publicKey = (ICompositeWriter)(object)certificate.GetAsymmetricKey();
			if (!(execmodel.ExistsExecutor.ParseOrLength<string>(certificate.GetStoreDataText(), 'Ο', 'Ϋ') > 0))
			{
				publicKey = null;
			}
			if (!certificate.HasPrivateKey())
			{
				privateKey = null;
			}
			return BuildDsaParameters(privateKey, publicKey);
		}

		public static object BuildDsaParameters(IComposite privateKey, ICompositeWriter publicKey)
		{
			if (privateKey == null && publicKey == null)
			{
				return null;
			}
			DSAParameters parameters = default(DSAParameters);
			object domain = null;
			if (publicKey != null)
			{
				parameters.Y = ReadKeyBytes(publicKey.GetCompositeWriter());
				domain = publicKey.GetParent();
			}
			if (privateKey != null)
			{
				parameters.X = ReadKeyBytes(privateKey.GetComposite());
				// The private key's domain replaces the public key's when both are given.
				domain = privateKey.GetParent();
			}
			INodeCollection values = domain as INodeCollection;
			if (values != null)
			{
				parameters.P = ReadKeyBytes(values.GetNodeA());
				parameters.G = ReadKeyBytes(values.GetNodeC());
				parameters.Q = ReadKeyBytes(values.GetNodeB());
			}
			return parameters;
		}

		public static object BuildKeyObject(ICompositeExtended modulusSource, ICompositeReader exponentSource)
		{
			if (modulusSource == null && exponentSource == null)
			{
				return null;
			}
			KeyParameters key = new KeyParameters();
			object children = null;
			if (modulusSource != null)
			{
				key.Modulus = ReadKeyBytes(modulusSource.GetCompositeExt());
				children = modulusSource.GetChildren();
			}
			if (exponentSource != null)
			{
				key.Exponent = ReadKeyBytes(exponentSource.GetCompositeReader().GetLeft());
				key.PrivateExponent = ReadKeyBytes(exponentSource.GetCompositeReader().GetRight());
				// The exponent source's children take precedence over the modulus source's.
				children = exponentSource.GetChildren();
			}
			RequestContext context = children as RequestContext;
			if (context != null)
			{
				key.Version = CertificateHandler.ComputeDifference(context);
				// A version of -1 is rejected with a ProtocolException.
				if (key.Version == -1)
				{
					throw new ProtocolException(280, MelmeTro.core.ConnectionOption.DecodeString(11, 1116050993, 6));
				}
			}
			return key;
		}

		public static void PadDsaParameters(ref DSAParameters parameters)
		{
			// Adds 8 bits and rounds down to a multiple of 64, so a stray leading byte is
			// absorbed: 128 or 129 bytes both give (1032 or 1040)/64*64 = 1024 bits.
			int keySize = (parameters.P.Length * 8 + 8) / 64 * 64;
			parameters.P = PadBytes(keySize / 8, parameters.P);
			parameters.Y = PadBytes(keySize / 8, parameters.Y);
			parameters.G = PadBytes(keySize / 8, parameters.G);
			int subgroupSize;
			// Subgroup size follows the key size: under 2048 bits gives 160, 2048 to 3071 gives
			// 224, 3072 and up gives 256.
			if (keySize >= 2048)
			{
				subgroupSize = keySize >= 3072 ? 256 : 224;
			}
			else
			{
				subgroupSize = 160;
			}
			parameters.Q = PadBytes(subgroupSize / 8, parameters.Q);
			parameters.X = PadBytes(subgroupSize / 8, parameters.X);
		}

		public static void PadRsaParameters(ref RSAParameters parameters)
		{
			if (parameters.Modulus == null)
			{
				return;
			}
			int length = parameters.Modulus.Length;
			// Rounds the byte length to the nearest multiple of 8: 129 bytes gives 128*8 = 1024
			// bits, and 127 bytes gives (120+8)*8 = 1024 bits.
			int keySize = (length - length % 8 + (length % 8 < 4 ? 0 : 8)) * 8;
			parameters.Modulus = PadBytes(keySize / 8, parameters.Modulus);
			parameters.D = PadBytes(keySize / 8, parameters.D);
			// The prime and CRT values are padded to half the modulus length; Exponent is left
			// unchanged.
			parameters.P = PadBytes(keySize / 16, parameters.P);
			parameters.Q = PadBytes(keySize / 16, parameters.Q);
			parameters.DQ = PadBytes(keySize / 16, parameters.DQ);
			parameters.InverseQ = PadBytes(keySize / 16, parameters.InverseQ);
			parameters.DP = PadBytes(keySize / 16, parameters.DP);
		}
	}
}

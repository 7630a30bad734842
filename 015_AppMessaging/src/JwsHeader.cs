/*
 * Holds a JWS header's signature algorithm as an integer code, a flag word selecting certificate
 * material, and an extra text value, and writes them as header parameters. ParseSignatureAlgorithm
 * and SignatureAlgorithmToName convert between codes and names, returning -1 or an empty string
 * when nothing matches. WriteParameters always adds alg first. Then, depending on the flag bits
 * and on whether the algorithm is RSA or ECDSA, it collects certificates through KeyCodec and
 * passes derived values to further calls.
 */
namespace App.Messaging
{
	/// <summary>
	/// JSON Web Signature (JWS) ヘッダ。
	/// </summary>
	internal sealed class JwsHeader : JoseHeader
	{
		// 署名アルゴリズム
		public const int UnknownSignature = -1;
		/// <summary>
		/// Codes 0–2 are HS, 3–5 RS, 6–8 ES, 9–11 PS, and 12 is none. The Is...Algorithm checks
		/// rely on these ranges, mostly as literals.
		/// </summary>
		public const int Hs256 = 0;
		public const int Hs384 = 1;
		public const int Hs512 = 2;
		public const int Rs256 = 3;
		public const int Rs384 = 4;
		public const int Rs512 = 5;
		public const int Es256 = 6;
		public const int Es384 = 7;
		public const int Es512 = 8;
		public const int Ps256 = 9;
		public const int Ps384 = 10;
		public const int Ps512 = 11;
		public const int NoSignature = 12;

		// 署名アルゴリズムの名前
		public const string Hs256Name = "HS256";
		public const string Hs384Name = "HS384";
		public const string Hs512Name = "HS512";
		public const string Rs256Name = "RS256";
		public const string Rs384Name = "RS384";
		public const string Rs512Name = "RS512";
		public const string Es256Name = "ES256";
		public const string Es384Name = "ES384";
		public const string Es512Name = "ES512";
		public const string Ps256Name = "PS256";
		public const string Ps384Name = "PS384";
		public const string Ps512Name = "PS512";
		public const string NoneName = "none";

		// アルゴリズム
		private int signatureAlgorithm;

		/// <summary>
		/// Bit flags: 1 is certificate, 2 chain, 4 thumbprint and 8 JWK. Bits combine; for example,
		/// 5 requests both certificate and thumbprint.
		/// </summary>
		private int includeFlags;

        /// <summary>
        /// Extra text passed to KeyCodec.AddChainCertificates when the chain is collected.
        /// </summary>
        private ByteBuffer2 customHeader = new ByteBuffer2();

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public JwsHeader()
		{
			Reset();
		}
		/// <summary>
		/// アルゴリズムを数値で取得します。
		/// </summary>
		public int GetSignatureAlgorithm()
		{
			return signatureAlgorithm;
		}
		/// <summary>
		/// アルゴリズムを数値で設定します。
		/// </summary>
		public void SetSignatureAlgorithm(int n)
		{
			signatureAlgorithm = n;
		}
		/// <summary>
		/// アルゴリズムを文字列で取得します。
		/// </summary>
		public string GetSignatureAlgorithmName()
		{
			return SignatureAlgorithmToName(signatureAlgorithm);
		}
        /// <summary>
        /// アルゴリズムを文字列で設定します。
        /// </summary>
        public void SetSignatureAlgorithmName(string name)
        {
			// Unknown names give UnknownSignature (-1), while "none" gives NoSignature (12), a
			// different code.
			signatureAlgorithm = ParseSignatureAlgorithm(name);
        }

		/// <summary>
		/// オブジェクトの状態を初期化します。
		/// </summary>
		public void Reset()
		{
            jX();

			// Zero is HS256, so a reset header is an HMAC header, not an unknown one.
			signatureAlgorithm = 0;
            includeFlags = 0;

            customHeader.Reset();
        }

		//
		// アルゴリズム
		//
		/// <summary>
		/// HMAC のアルゴリズムであれば true を返す。
		/// </summary>
		public bool IsHmacAlgorithm()
		{
			return signatureAlgorithm == 0 || signatureAlgorithm == 1 || signatureAlgorithm == 2;
		}
		/// <summary>
		/// RSA のアルゴリズムであれば true を返す。
		/// </summary>
		public bool IsRsaAlgorithm()
		{
			// The RSA check covers both the RS codes (3–5) and the PS codes (9–11).
			return signatureAlgorithm == 3 || signatureAlgorithm == 4 || signatureAlgorithm == 5 || signatureAlgorithm == 9 || signatureAlgorithm == Ps384 || signatureAlgorithm == Ps512;
		}
		/// <summary>
		/// ECDSA のアルゴリズムであれば true を返す。
		/// </summary>
		public bool IsEcdsaAlgorithm()
		{
			return signatureAlgorithm == 6 || signatureAlgorithm == 7 || signatureAlgorithm == 8;
		}
		/// <summary>
		/// "none" であれば true を返す。
		/// </summary>
		public bool IsNoneAlgorithm()
		{
			return signatureAlgorithm == NoSignature;
		}
		/// <summary>
		/// 不明なアルゴリズムであれば true を返す。
		/// </summary>
		public bool IsUnsignedAlgorithm()
		{
			// True only for -1, meaning an unrecognised name. "none" is code 12 and is reported by
			// IsNoneAlgorithm instead.
			return signatureAlgorithm == -1;
		}

		/// <summary>
		/// 追加のヘッダ値を設定します。
		/// </summary>
		public void SetCustomHeader(string s)
		{
            customHeader.SetText(s);
		}
		/// <summary>
		/// 追加のヘッダ値を文字列で取得します。
		/// </summary>
		public string GetCustomHeader()
		{
            return customHeader.GetText();
		}

		//
		// ヘッダに含める内容を示すフラグ
		//
		/// <summary>
		/// フラグを設定します。
		/// </summary>
		public void SetIncludeFlags(int n)
		{
			includeFlags = n;
		}
		/// <summary>
		/// フラグを取得します。
		/// </summary>
		public int GetIncludeFlags()
		{
			return includeFlags;
		}
		/// <summary>
		/// 証明書を含めるかを判定して返す。
		/// </summary>
		public bool IncludeCertificate()
		{
			return (includeFlags & 1) != 0;
		}
		/// <summary>
		/// 証明書チェーンを含めるかを判定して返す。
		/// </summary>
        public bool IncludeCertificateChain()
		{
            return (includeFlags & 2) != 0;
        }
		/// <summary>
		/// 拇印を含めるかを判定して返す。
		/// </summary>
        public bool IncludeThumbprint()
		{
            return (includeFlags & 4) != 0;
        }
		/// <summary>
		/// JWK を含めるかを判定して返す。
		/// </summary>
        public bool IncludeJwk()
		{
            return (includeFlags & 8) != 0;
        }
        /// <summary>
        /// ヘッダのパラメータを追加します。
        /// </summary>
        protected internal override void WriteParameters(ObjectList olap)
		{
			// alg always goes first. An unknown code writes an empty name.
			JoseHeader.g(olap, "alg", GetSignatureAlgorithmName(), 2);

            StringList ireq;

			// 証明書を含める指定がある場合
			if(GetIncludeFlags() != 0)
			{
				// Certificate collection happens only when some flag is set and the algorithm is
				// RSA or ECDSA; HMAC and none headers skip it.
				if(IsEcdsaAlgorithm() == true || IsRsaAlgorithm() == true)
				{
					if(IncludeCertificate() == true || IncludeCertificateChain() == true || IncludeThumbprint() == true)
					{
						// When certificate, chain or thumbprint is requested, CodedException 205
						// is thrown before anything is collected if base.o reports private-key
						// info or an empty issuer name.
						if(base.o.HasPrivateKeyInfo() == true || StringUtil2.IsNullOrEmpty(base.o.GetIssuerName()) == true)
						{
							throw new CodedException(205, "Certificate must be set to an X.509 certificate for the specified IncludeCertificateFormat.");
						}
					}

					jj();

					// 証明書チェーン
					ObjectList mt = new ObjectList();
					// Each collected CertificateHolder's data is turned into a Latin-1 string and
					// passed to fL in list order.
					KeyCodec.AddChainCertificates(base.o, customHeader.GetText(), mt);

					for(int i = 0;i < mt.Size();i++)
					{
						fL(StringUtil2.ToLatin1String(((CertificateHolder)mt.Get(i)).GetCertificateData()));
					}
				}
			}

			ireq = jR();

			if(IncludeCertificate() == true)
			{
				// The certificate value is added only for RSA or ECDSA, even though the flag alone
				// reaches this point.
				if(IsRsaAlgorithm() == true || IsEcdsaAlgorithm() == true)
				{
                    ByteBuffer2 mcmp = new ByteBuffer2();
                    JoseHeader.v(ireq, mcmp);
                    B(mcmp.GetText());
				}
			}

			if(IncludeCertificateChain() == true)
			{
				CertificateHolder mje = new CertificateHolder(7, ireq.Get(0), "", "*");

				v(mje.GetThumbprintSHA1());
			}

			if(IncludeThumbprint() == true)
			{
				// The thumbprint uses the SHA-256 digest of a holder built from the first entry in
				// ireq.
				CertificateHolder mje = new CertificateHolder(7, ireq.Get(0), "", "*");

				j(mje.GetThumbprintSHA256());
			}

			if(IncludeJwk() == true)
			{
				throw new CodedException(206, "JWK is not yet implemented for IncludeCertificateFormat.");
			}
        }

		/// <summary>
		/// このインスタンスの簡易コピーを作成します。
		/// </summary>
        public override object Clone()
        {
            // Shares customHeader with the original, because MemberwiseClone copies references.
            return MemberwiseClone();
        }

		//
		// コードと文字列の変換
		//
		/// <summary>
		/// 署名アルゴリズムの文字列をコードに変換する。
		/// </summary>
		private static int ParseSignatureAlgorithm(string s)
		{
            ByteBuffer2 mcmp = new ByteBuffer2();

            mcmp.SetText(s);

            // Exact TextEquals checks in code order; the first match returns.
            if (mcmp.TextEquals(Hs256Name) == true)
			{
				return Hs256;
			}
			if (mcmp.TextEquals(Hs384Name) == true)
			{
				return Hs384;
			}
			if (mcmp.TextEquals(Hs512Name) == true)
			{
				return Hs512;
			}
			if (mcmp.TextEquals(Rs256Name) == true)
			{
				return Rs256;
			}
			if (mcmp.TextEquals(Rs384Name) == true)
			{
				return Rs384;
			}
			if (mcmp.TextEquals(Rs512Name) == true)
			{
				return Rs512;
			}
			if (mcmp.TextEquals(Es256Name) == true)
			{
				return Es256;
			}
			if (mcmp.TextEquals(Es384Name) == true)
			{
				return Es384;
			}
			if (mcmp.TextEquals(Es512Name) == true)
			{
				return Es512;
			}
			if (mcmp.TextEquals(Ps256Name) == true)
			{
				return Ps256;
			}
			if (mcmp.TextEquals(Ps384Name) == true)
			{
				return Ps384;
			}
			if (mcmp.TextEquals(Ps512Name) == true)
			{
				return Ps512;
			}
			if (mcmp.TextEquals(NoneName) == true)
			{
				return NoSignature;
			}
			return UnknownSignature;
		}

		/// <summary>
		/// コードを文字列に変換します。
		/// </summary>
		private static string SignatureAlgorithmToName(int code)
		{
            switch (code)
			{
			case Hs256:
				return Hs256Name;
			case Hs384:
				return Hs384Name;
			case Hs512:
				return Hs512Name;
			case Rs256:
				return Rs256Name;
			case Rs384:
				return Rs384Name;
			case Rs512:
				return Rs512Name;
			case Es256:
				return Es256Name;
			case Es384:
				return Es384Name;
			case Es512:
				return Es512Name;
			case Ps256:
				return Ps256Name;
			case Ps384:
				return Ps384Name;
			case Ps512:
				return Ps512Name;
			case NoSignature:
				return NoneName;
			default:
				return "";
			}
		}
	}
}

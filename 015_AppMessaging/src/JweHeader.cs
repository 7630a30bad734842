/*
 * Holds the key-management and content-encryption choices of a JWE header, together with its zip,
 * epk, apu, apv, p2c and p2s values, and turns them into header parameters. Algorithms are stored
 * as integer codes. ParseAlgorithm, ParseEncryption, AlgorithmToName and EncryptionToName convert
 * between those codes and the registered names: an unmatched name becomes -1 and an unmatched code
 * becomes an empty string. WriteParameters reads the stored state and adds each present value to a
 * list in a fixed order, converting byte values through SignatureHelpers. The static EC-key
 * helpers convert an EccKey to and from JWK JSON and serve the epk value.
 */
namespace App.Messaging
{
	/// <summary>
	/// JSON Web Encryption (JWE) ヘッダ。
	/// </summary>
	internal sealed class JweHeader : JoseHeader
	{
		// 鍵管理アルゴリズム
		public const int UnknownAlgorithm = -1;   // 不明
		/// <summary>
		/// Key-management codes run contiguously from 0 to 16. The Is...Algorithm checks below
		/// compare against these numbers, partly as literals, so renumbering a constant also means
		/// updating those checks.
		/// </summary>
		public const int RsaPkcs1v15 = 0;   // RSAES PKCS#1 v1.5
		public const int RsaOaep = 1;   // RSAES OAEP
		public const int RsaOaep256 = 2;   // RSAES OAEP (SHA-256)
		public const int A128Kw = 3;   // AES 128 鍵ラップ
		public const int A192Kw = 4;   // AES 192 鍵ラップ
		public const int A256Kw = 5;   // AES 256 鍵ラップ
		public const int Direct = 6;   // 直接暗号化
		public const int EcdhEs = 7;   // ECDH-ES
		public const int EcdhEsA128Kw = 8;   // ECDH-ES + AES 128 鍵ラップ
		public const int EcdhEsA192Kw = 9;   // ECDH-ES + AES 192 鍵ラップ
		public const int EcdhEsA256Kw = 10;  // ECDH-ES + AES 256 鍵ラップ
		public const int A128GcmKw = 11;  // AES-GCM 128 鍵ラップ
		public const int A192GcmKw = 12;  // AES-GCM 192 鍵ラップ
		public const int A256GcmKw = 13;  // AES-GCM 256 鍵ラップ
	    public const int Pbes2Hs256A128Kw = 14;  // PBES2-HS256 + AES 128 鍵ラップ
	    public const int Pbes2Hs384A192Kw = 15;  // PBES2-HS384 + AES 192 鍵ラップ
	    public const int Pbes2Hs512A256Kw = 16;  // PBES2-HS512 + AES 256 鍵ラップ

	    // 鍵管理アルゴリズムの名前
		public const string RsaPkcs1v15Name = "RSA1_5";
		public const string RsaOaepName = "RSA-OAEP";
		public const string RsaOaep256Name = "RSA-OAEP-256";
		public const string A128KwName = "A128KW";
		public const string A192KwName = "A192KW";
		public const string A256KwName = "A256KW";
		public const string DirectName = "dir";
		public const string EcdhEsName = "ECDH-ES";
		public const string EcdhEsA128KwName = "ECDH-ES+A128KW";
		public const string EcdhEsA192KwName = "ECDH-ES+A192KW";
		public const string EcdhEsA256KwName = "ECDH-ES+A256KW";
		public const string A128GcmKwName = "A128GCMKW";
		public const string A192GcmKwName = "A192GCMKW";
		public const string A256GcmKwName = "A256GCMKW";
		public const string Pbes2Hs256A128KwName = "PBES2-HS256+A128KW";
		public const string Pbes2Hs384A192KwName = "PBES2-HS384+A192KW";
		public const string Pbes2Hs512A256KwName = "PBES2-HS512+A256KW";

		// コンテンツ暗号化アルゴリズム
		public const int NoEncryption = -1;  // なし
		/// <summary>
		/// Codes 0–2 are the CBC+HMAC family and 3–5 the GCM family, which are the ranges
		/// IsCbcHmacEncryption and IsGcmEncryption test.
		/// </summary>
		public const int A128CbcHs256 = 0;  // AES 128 CBC + HMAC SHA-256
		public const int A192CbcHs384 = 1;  // AES 192 CBC + HMAC SHA-384
		public const int A256CbcHs512 = 2;  // AES 256 CBC + HMAC SHA-512
		public const int A128Gcm = 3;  // AES-GCM 128 bit
		public const int A192Gcm = 4;  // AES-GCM 192 bit
		public const int A256Gcm = 5;  // AES-GCM 256 bit

		// コンテンツ暗号化アルゴリズムの名前
		public const string A128CbcHs256Name = "A128CBC-HS256";
		public const string A192CbcHs384Name = "A192CBC-HS384";
		public const string A256CbcHs512Name = "A256CBC-HS512";
		public const string A128GcmName = "A128GCM";
		public const string A192GcmName = "A192GCM";
		public const string A256GcmName = "A256GCM";

		/// <summary>
		/// Current key-management code. Reset sets it to 0, which is RsaPkcs1v15, not
		/// UnknownAlgorithm.
		/// </summary>
		private int algorithm;
		/// <summary>
		/// Current content-encryption code. After Reset it is 0 (A128CbcHs256), so IsNoEncryption
		/// stays false until a name fails to parse or -1 is set.
		/// </summary>
		private int encryption;
		/// <summary>
		/// PBES2 iteration count. WriteParameters emits p2c only when this is above zero.
		/// </summary>
		private int pbes2Count = 0;

        // 鍵長 (バイト数)
        private int keySize;

		/// <summary>
		/// WriteParameters treats an empty buffer as absent and skips that parameter entirely.
		/// </summary>
		private ByteBuffer2 compression = new ByteBuffer2();
		private ByteBuffer2 partyUInfo = new ByteBuffer2();
		private ByteBuffer2 partyVInfo = new ByteBuffer2();
		/// <summary>
		/// GetEphemeralKey returns this same instance, so changes made through it show up in the
		/// next WriteParameters.
		/// </summary>
		private EccKey ephemeralKey = new EccKey();
		private BinaryBuffer pbes2Salt = new BinaryBuffer();
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public JweHeader()
		{
			// Reset does all field initialisation, so a new header and a reset header start in the
			// same state.
			Reset();
		}
		/// <summary>
		/// 鍵管理アルゴリズムを数値で取得します。
		/// </summary>
		public int GetAlgorithm()
		{
			return algorithm;
		}
		/// <summary>
		/// 鍵管理アルゴリズムを文字列で取得します。
		/// </summary>
		public string GetAlgorithmName()
		{
			// Codes outside 0–16, including -1, map to an empty name.
			return AlgorithmToName(algorithm);
		}
		/// <summary>
		/// 鍵管理アルゴリズムを数値で設定します。
		/// </summary>
		public void SetAlgorithm(int n)
		{
			algorithm = n;
		}
		/// <summary>
		/// 鍵管理アルゴリズムを文字列で設定します。
		/// </summary>
		public void SetAlgorithmName(string text)
		{
			// An unrecognised name stores UnknownAlgorithm (-1) instead of failing.
			algorithm = ParseAlgorithm(text);
		}
		/// <summary>
		/// JWE ヘッダの zip の値を設定します。
		/// </summary>
		public void SetCompression(string text)
		{
			compression.SetText(text);
		}
		/// <summary>
		/// JWE ヘッダの zip の値を文字列で取得します。
		/// </summary>
		public string GetCompression()
		{
			return compression.GetText();
		}
		/// <summary>
		/// JWE ヘッダの apu の値を設定します。
		/// "[b64]" で始まる場合は残りを base64url としてデコードします。
		/// </summary>
		public void SetPartyUInfo(string text)
		{
			SetInfoText(text, partyUInfo);
		}
		/// <summary>
		/// JWE ヘッダの apu の値をバイト列で設定します。
		/// </summary>
		public void SetPartyUInfoBytes(byte[] data)
		{
			// Calls Append on the current buffer rather than the SetText path used by
			// SetPartyUInfo. Reset clears the buffer when a fresh value is needed.
			partyUInfo.Append(data);
		}
		/// <summary>
		/// JWE ヘッダの apu の値をバイト列で取得します。
		/// </summary>
		public byte[] GetPartyUInfoBytes()
		{
			// WriteParameters reads only the first CountBytes bytes of this array, so callers
			// should pair it with the counted length in the same way.
			return partyUInfo.GetBuffer();
		}
		/// <summary>
		/// JWE ヘッダの apu の値を文字列で取得します。
		/// </summary>
		public string GetPartyUInfo()
		{
            return partyUInfo.GetText();
		}
		/// <summary>
		/// JWE ヘッダの apv の値を設定します。
		/// "[b64]" で始まる場合は残りを base64url としてデコードします。
		/// </summary>
		public void SetPartyVInfo(string text)
		{
			SetInfoText(text, partyVInfo);
		}
		/// <summary>
		/// JWE ヘッダの apv の値をバイト列で設定します。
		/// </summary>
		public void SetPartyVInfoBytes(byte[] data)
		{
			// Calls Append on the current buffer, like SetPartyUInfoBytes, rather than the SetText
			// path of SetPartyVInfo.
			partyVInfo.Append(data);
		}
		/// <summary>
		/// JWE ヘッダの apv の値をバイト列で取得します。
		/// </summary>
		public byte[] GetPartyVInfoBytes()
		{
            return partyVInfo.GetBuffer();
		}
		/// <summary>
		/// JWE ヘッダの apv の値を文字列で取得します。
		/// </summary>
		public string GetPartyVInfo()
		{
            return partyVInfo.GetText();
		}
		/// <summary>
		/// JWE ヘッダの epk の値を JSON から読み込みます。
		/// </summary>
		public void LoadEphemeralKey(JsonStreamProcessor mark)
		{
			// Fills ephemeralKey in place from the JWK object at the processor's current position.
			// ReadEcKeyJson puts the processor's position back afterwards.
			ReadEcKeyJson(mark, ephemeralKey);
		}
		/// <summary>
		/// JWE ヘッダの epk の値を設定します。
		/// </summary>
		public void SetEphemeralKey(EccKey value)
		{
			ephemeralKey.CopyFrom(value);
		}
		/// <summary>
		/// JWE ヘッダの epk の値を JSON で書き出します。
		/// </summary>
		public void WriteEphemeralKey(ByteBuffer2 text)
		{
			// Appends the epk JSON to text. WriteParameters resets its buffer first, so only the
			// key JSON is passed on.
			WriteEcKey(ephemeralKey, text);
		}
		/// <summary>
		/// JWE ヘッダの epk の値を取得します。
		/// </summary>
		public EccKey GetEphemeralKey()
		{
			return ephemeralKey;
		}
		/// <summary>
		/// JWE ヘッダの p2s の値を設定します。
		/// </summary>
		public void SetPbes2Salt(byte[] data)
		{
			pbes2Salt.SetArray(data);
		}
		/// <summary>
		/// JWE ヘッダの p2s の値をバイト列で取得します。
		/// </summary>
		public byte[] GetPbes2Salt()
		{
			return pbes2Salt.ToArray();
		}
		/// <summary>
		/// JWE ヘッダの p2c の値を数値で設定します。
		/// </summary>
		public void SetPbes2Count(int n)
		{
			pbes2Count = n;
		}
		/// <summary>
		/// JWE ヘッダの p2c の値を数値で取得します。
		/// </summary>
		public int GetPbes2Count()
		{
            return pbes2Count;
		}

		/// <summary>
		/// コンテンツ暗号化アルゴリズムを文字列で設定します。
		/// </summary>
		public void SetEncryptionName(string name)
		{
			// A name that matches no content-encryption name stores NoEncryption (-1). That makes
			// GetEncryptionName return an empty string and makes WriteParameters omit enc.
			SetEncryption(ParseEncryption(name));
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムを数値で設定します。
		/// </summary>
		public void SetEncryption(int n)
		{
			encryption = n;
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムを数値で取得します。
		/// </summary>
		public int GetEncryption()
		{
            return encryption;
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムを文字列で取得します。
		/// </summary>
		public string GetEncryptionName()
		{
            return EncryptionToName(encryption);
		}

		/// <summary>
		/// オブジェクトの状態を初期化します。
		/// </summary>
		public void Reset()
		{
            jX();

            // Each buffer and the ephemeral key are cleared, so a reused header writes none of its
            // earlier zip, epk, apu, apv or p2s values.
            compression.Reset();
            partyUInfo.Reset();
            partyVInfo.Reset();
            ephemeralKey.ResetKey();
            pbes2Salt.Reset();

			pbes2Count = 0;

            // Zero codes select RsaPkcs1v15 and A128CbcHs256. A keySize of 0 makes GetKeySize fall
            // back to the encryption default.
            algorithm = 0;
            encryption = 0;
            keySize = 0;
        }

		/// <summary>
		/// 鍵長をバイト数で取得します。
		/// 設定されていない場合はコンテンツ暗号化アルゴリズムの既定値を返します。
		/// </summary>
		public int GetKeySize()
		{
			// Only a positive explicit size is used; 0 or a negative value falls through to the
			// default. For example, keySize 0 with A256Gcm returns 32.
			if (keySize > 0)
			{
				return keySize;
			}

            // 既定値
            return GetDefaultKeySize();
		}

        /// <summary>
        /// コンテンツ暗号化アルゴリズムの既定の鍵長をバイト数で取得します。
        /// </summary>
        public int GetDefaultKeySize()
		{
            // CBC+HMAC sizes are twice the matching GCM sizes (A128CbcHs256 gives 32, A128Gcm
            // gives 16). NoEncryption and any unlisted code get 16.
            switch (encryption) {
            case A128CbcHs256:
                return 32;
            case A192CbcHs384:
                return 48;
            case A256CbcHs512:
                return 64;
            case A128Gcm:
                return 16;
            case A192Gcm:
                return 24;
            case A256Gcm:
                return 32;
            default:
                return 16;
			}
		}

		/// <summary>
		/// 鍵長をバイト数で設定します。
		/// </summary>
		public void SetKeySize(int n)
		{
			keySize = n;
		}

		//
		// 鍵管理アルゴリズム
		//
		/// <summary>
		/// パスワードベース暗号化 (PBES2) であるかを判定して返します。
		/// </summary>
		public bool IsPbes2Algorithm()
		{
			// Matches codes 14, 15 and 16. The literals equal Pbes2Hs384A192Kw and
			// Pbes2Hs512A256Kw.
			return algorithm == Pbes2Hs256A128Kw || algorithm == 15 || algorithm == 16;
		}
		/// <summary>
		/// 直接暗号化であるかを判定して返します。
		/// </summary>
		public bool IsDirect()
		{
			return algorithm == 6;
		}
		/// <summary>
		/// RSA であるかを判定して返します。
		/// </summary>
		public bool IsRsaAlgorithm()
		{
			return algorithm == 0 || algorithm == 1 || algorithm == 2;
		}
		/// <summary>
		/// ECDH-ES であるかを判定して返します。
		/// </summary>
		public bool IsEcdhEsAlgorithm()
		{
			// Plain ECDH-ES (7) and its three key-wrap variants (8–10) all count.
			return algorithm == 7 || algorithm == 8 || algorithm == 9 || algorithm == EcdhEsA256Kw;
		}
		/// <summary>
		/// AES 鍵ラップであるかを判定して返します。
		/// </summary>
		public bool IsAesKwAlgorithm()
		{
			return algorithm == 3 || algorithm == 4 || algorithm == 5;
		}
		/// <summary>
		/// AES-GCM 鍵ラップであるかを判定して返します。
		/// </summary>
		public bool IsAesGcmKwAlgorithm()
		{
			return algorithm == 11 || algorithm == A192GcmKw || algorithm == A256GcmKw;
		}
		/// <summary>
		/// 不明なアルゴリズムであるかを判定して返します。
		/// </summary>
		public bool IsUnknownAlgorithm()
		{
			// True only for -1. A header fresh from Reset has code 0, so this stays false until an
			// unknown name is parsed or -1 is set.
			return algorithm == -1;
		}

		//
		// コンテンツ暗号化アルゴリズム
		//
		/// <summary>
		/// AES-GCM であるかを判定して返します。
		/// </summary>
		public bool IsGcmEncryption()
		{
			// Codes 3–5 only; -1 and 0–2 give false.
			return encryption == 3 || encryption == 4 || encryption == 5;
		}
		/// <summary>
		/// AES CBC + HMAC であるかを判定して返します。
		/// </summary>
		public bool IsCbcHmacEncryption()
		{
			return encryption == 0 || encryption == 1 || encryption == 2;
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムが指定されていないかを判定して返します。
		/// </summary>
		public bool IsNoEncryption()
		{
			return encryption == -1;
		}

        /// <summary>
        /// ヘッダのパラメータを追加します。
        /// </summary>
        protected internal override void WriteParameters(ObjectList olap)
		{
            // One scratch buffer serves every converted value. It is reset before each use so no
            // earlier value carries into the next parameter.
            ByteBuffer2 mcmp = new ByteBuffer2();

			// alg is added unconditionally, so an unknown algorithm still produces an alg entry,
			// with an empty name.
			JoseHeader.g(olap, "alg", GetAlgorithmName(), 2);

			// enc
			{
				// enc is skipped when the code has no name, which happens for NoEncryption or any
				// unlisted code.
				string enc_name = GetEncryptionName();
				if(!StringUtil2.IsNullOrEmpty(enc_name))
				{
					JoseHeader.g(olap, "enc", enc_name, 2);
				}
			}

			// zip
			if(compression.CountBytes() > 0)
			{
				JoseHeader.g(olap, "zip", compression.GetText(), 2);
			}

			// epk
			if(!ephemeralKey.IsEmpty())
			{
                mcmp.Reset();
                WriteEphemeralKey(mcmp);
                // The epk value is the whole JWK JSON text. It is added with 0 as the last
                // argument, unlike the 2 used for the plain string values.
                JoseHeader.g(olap, "epk", mcmp.GetText(), 0);
			}

			// apu
			if(partyUInfo.CountBytes() > 0)
			{
                mcmp.Reset();
                // Only the first CountBytes bytes of the GetBuffer array go to
                // ComputeSecureHashBytes, and its text output becomes the apu value.
                SignatureHelpers.ComputeSecureHashBytes(partyUInfo.GetBuffer(), 0, partyUInfo.CountBytes(), mcmp);
                JoseHeader.g(olap, "apu", mcmp.GetText(), 2);
			}

			// apv
			if(partyVInfo.CountBytes() > 0)
			{
                mcmp.Reset();
                SignatureHelpers.ComputeSecureHashBytes(partyVInfo.GetBuffer(), 0, partyVInfo.CountBytes(), mcmp);
                JoseHeader.g(olap, "apv", mcmp.GetText(), 2);
			}

			// p2c
			if(pbes2Count > 0)
			{
                mcmp.Reset();
				// p2c is added as the number text from AppendNumber, with 3 as the last argument
				// instead of 2.
				mcmp.AppendNumber(pbes2Count);
				JoseHeader.g(olap, "p2c", mcmp.GetText(), 3);
			}

			// p2s
			if(pbes2Salt.CountBytes() > 0)
			{
                mcmp.Reset();
				// The salt is read with ToArray and converted the same way as apu and apv.
				SignatureHelpers.ComputeSecureHashBytes(pbes2Salt.ToArray(), 0, pbes2Salt.CountBytes(), mcmp);
				JoseHeader.g(olap, "p2s", mcmp.GetText(), 2);
			}
		}
		/// <summary>
		/// このインスタンスの簡易コピーを作成します。
		/// </summary>
        public override object Clone()
        {
            // MemberwiseClone copies references, so the clone and the original share the same
            // buffers and EccKey. Changing or resetting zip, apu, apv, epk or p2s through one is
            // seen by the other.
            return MemberwiseClone();
        }

		//
		// 楕円曲線鍵の JSON 表現
		//
		/// <summary>
        /// 楕円曲線鍵を JWK 形式の JSON テキストに変換します。
		/// </summary>
		public static void WriteEcKey(EccKey ec, ByteBuffer2 msh)
		{
			// Curve id 0 maps to P-256, 1 to P-384, and every other value to P-521. ReadEcKeyJson
			// applies the inverse mapping.
			int ec_name = ec.GetCurveId();
			string ckv_name;

			if(ec_name == 0)
			{
				ckv_name = "P-256";
			}
			else if(ec_name == 1)
			{
				ckv_name = "P-384";
			}
			else
			{
				ckv_name = "P-521";
			}

			JsonStreamProcessor cs_mark = new JsonStreamProcessor(null, new object());
            // Members are written in the order kty, crv, x, y, and then d when present.
            cs_mark.WriteStartObject();

			// "kty"
			cs_mark.WritePropertyAndValue("kty", "EC", 2);

			// "crv"
			cs_mark.WritePropertyAndValue("crv", ckv_name, 2);

			ByteBuffer2 mcmp = new ByteBuffer2();

			{
				// "x"
				byte[] work_x = ec.GetPointX();
                mcmp.Reset();
                // Each coordinate is converted through ComputeSecureHashBytes into mcmp. The
                // buffer is reset first so the x and y values do not run together.
                SignatureHelpers.ComputeSecureHashBytes(work_x, 0, work_x.Length, mcmp);
				cs_mark.WritePropertyAndValue("x", mcmp.GetText(), 2);
			}

			{
				// "y"
				byte[] work_y = ec.GetPointY();
                mcmp.Reset();
                SignatureHelpers.ComputeSecureHashBytes(work_y, 0, work_y.Length, mcmp);
				cs_mark.WritePropertyAndValue("y", mcmp.GetText(), 2);
			}

			// 秘密鍵を持つ場合
			if(!ec.IsPublicOnly())
			{
				// "d"
				byte[] work_d = ec.GetPrivateKey();
                // d is included for any key that is not public-only, so passing a full key here
                // puts its private part into the JSON.
                mcmp.Reset();
                SignatureHelpers.ComputeSecureHashBytes(work_d, 0, work_d.Length, mcmp);
				cs_mark.WritePropertyAndValue("d", mcmp.GetText(), 2);
			}

            cs_mark.WriteEndObject();

			// JSON テキストを書き出す
            msh.AppendString(cs_mark.GetOutputText());
		}

		/// <summary>
        /// JWK 形式の JSON テキストを楕円曲線鍵に読み込みます。
		/// </summary>
		public static void ParseEcKey(string s, EccKey ec)
		{
            // The processor must receive its options and input and run ProcessInput before the
            // cursor can be moved to the root and read.
            JsonStreamProcessor cs_mark = new JsonStreamProcessor(null, new object());
            cs_mark.SetProcessingOptions(3);

            cs_mark.SetInputText(s);

            cs_mark.SetCacheContent2(true);

            cs_mark.ProcessInput();

			// ルート要素へ移動
            cs_mark.ReplaceDelimiter("$");

            // After parsing, the processor sits at "$", so ReadEcKeyJson reads the root object's
            // members.
            ReadEcKeyJson(cs_mark, ec);
		}

		/// <summary>
		/// 現在位置の JWK オブジェクトを楕円曲線鍵に読み込みます。
		/// </summary>
		public static void ReadEcKeyJson(JsonStreamProcessor cs_mark, EccKey ec)
		{
            // mcmp keeps the caller's position as text so the cursor can be put back after walking
            // the members.
            ByteBuffer2 mcmp = new ByteBuffer2();

            // 元の位置を保存
            mcmp.SetText(cs_mark.GetRecordEnd());

            bool not_stored_exist;

			ByteBuffer2 conv_work = new ByteBuffer2();
			ByteBuffer2 query_path = new ByteBuffer2();
            // i is the 1-based index of the member about to be read. The first member is found
            // with "[1]" and later ones with "../[i]" relative to the previous member; for
            // example, after member 1 the path is "../[2]".
            int i = 1;

            ByteBuffer2 cs_key = new ByteBuffer2();
			ByteBuffer2 cs_value = new ByteBuffer2();

            query_path.SetText("[1]");

			// If the object has no first member, the loop never runs and ec is left untouched.
			not_stored_exist = cs_mark.ContainsName(query_path.GetText());

            while(not_stored_exist)
            {
                i++;

                cs_key.SetText(cs_mark.GetLastText());
                cs_value.SetText(cs_mark.GetErrorMessage());

                // Member names are compared exactly and unknown names are ignored. Member order
                // therefore matters only for kty, which can end the walk.
                if(cs_key.TextEquals("kty") == true)
                {
                    // A non-EC kty stops the walk, but members read before it have already been
                    // written into ec. The position is still restored after the loop.
                    if(cs_value.TextEquals("EC") == false)
                    {
                        // 楕円曲線鍵ではない
                        break;
                    }
                }
                else if(cs_key.TextEquals("crv") == true)
                {
                    // Any crv value other than P-256 or P-384 gives curve id 2. A missing crv
                    // member leaves the curve id unchanged.
                    if(cs_value.TextEquals("P-256") == true)
                    {
                        ec.SetCurveId(0);
                    }
                    else if(cs_value.TextEquals("P-384") == true)
                    {
                        ec.SetCurveId(1);
                    }
                    else
                    {
                        ec.SetCurveId(2);
                    }
                }
                else if(cs_key.TextEquals("x") == true)
                {
                    conv_work.Reset();
                    // The value text is converted by ComputeEncodedDigest into conv_work, and only
                    // its first CountBytes bytes are handed to ec.
                    SignatureHelpers.ComputeEncodedDigest(cs_value.GetText(), conv_work);

                    ec.SetPointXRange(conv_work.GetBuffer(), 0, conv_work.CountBytes());
                }
                else if(cs_key.TextEquals("y") == true)
                {
                    conv_work.Reset();
                    SignatureHelpers.ComputeEncodedDigest(cs_value.GetText(), conv_work);

                    ec.SetPointYRange(conv_work.GetBuffer(), 0, conv_work.CountBytes());
                }
                else if(cs_key.TextEquals("d") == true)
                {
                    conv_work.Reset();
                    SignatureHelpers.ComputeEncodedDigest(cs_value.GetText(), conv_work);

                    ec.SetPrivateKeyRange(conv_work.GetBuffer(), 0, conv_work.CountBytes());
                }

                // 次の要素
                query_path.SetText("../[");
                query_path.AppendNumber(i);
                query_path.AppendChar(']');

                not_stored_exist = cs_mark.ContainsName(query_path.GetText());
            }

            // 元の位置に戻す
            cs_mark.ReplaceDelimiter(mcmp.GetText());
		}

		//
		// 名前とコードの変換
		//
		/// <summary>
		/// 鍵管理アルゴリズムの名前をコードに変換します。
		/// </summary>
		private static int ParseAlgorithm(string s)
		{
            // Names are tried one after another with TextEquals. The first match returns, and no
            // match yields UnknownAlgorithm (-1).
            ByteBuffer2 mcmp = new ByteBuffer2();
            mcmp.SetText(s);
			if (mcmp.TextEquals(RsaPkcs1v15Name) == true)
			{
				return RsaPkcs1v15;
			}
			if (mcmp.TextEquals(RsaOaepName) == true)
			{
				return RsaOaep;
			}
			if (mcmp.TextEquals(RsaOaep256Name) == true)
			{
				return RsaOaep256;
			}
			if (mcmp.TextEquals(A128KwName) == true)
			{
				return A128Kw;
			}
			if (mcmp.TextEquals(A192KwName) == true)
			{
				return A192Kw;
			}
			if (mcmp.TextEquals(A256KwName) == true)
			{
				return A256Kw;
			}
			if (mcmp.TextEquals(DirectName) == true)
			{
				return Direct;
			}
			if (mcmp.TextEquals(EcdhEsName) == true)
			{
				return EcdhEs;
			}
			if (mcmp.TextEquals(EcdhEsA128KwName) == true)
			{
				return EcdhEsA128Kw;
			}
			if (mcmp.TextEquals(EcdhEsA192KwName) == true)
			{
				return EcdhEsA192Kw;
			}
			if (mcmp.TextEquals(EcdhEsA256KwName) == true)
			{
				return EcdhEsA256Kw;
			}
			if (mcmp.TextEquals(A128GcmKwName) == true)
			{
				return A128GcmKw;
			}
			if (mcmp.TextEquals(A192GcmKwName) == true)
			{
				return A192GcmKw;
			}
			if (mcmp.TextEquals(A256GcmKwName) == true)
			{
				return A256GcmKw;
			}
			if (mcmp.TextEquals(Pbes2Hs256A128KwName) == true)
			{
				return Pbes2Hs256A128Kw;
			}
			if (mcmp.TextEquals(Pbes2Hs384A192KwName) == true)
			{
				return Pbes2Hs384A192Kw;
			}
			if (mcmp.TextEquals(Pbes2Hs512A256KwName) == true)
			{
				return Pbes2Hs512A256Kw;
			}
			return UnknownAlgorithm;
		}
		/// <summary>
		/// 鍵管理アルゴリズムのコードを名前に変換します。
		/// </summary>
		private static string AlgorithmToName(int name)
		{
            // Inverse of ParseAlgorithm for codes 0–16. Anything else, including -1, gives an
            // empty string.
            switch (name) {
            case RsaPkcs1v15:
                return RsaPkcs1v15Name;
            case RsaOaep:
                return RsaOaepName;
            case RsaOaep256:
                return RsaOaep256Name;
            case A128Kw:
                return A128KwName;
            case A192Kw:
                return A192KwName;
            case A256Kw:
                return A256KwName;
            case Direct:
                return DirectName;
            case EcdhEs:
                return EcdhEsName;
            case EcdhEsA128Kw:
                return EcdhEsA128KwName;
            case EcdhEsA192Kw:
                return EcdhEsA192KwName;
            case EcdhEsA256Kw:
                return EcdhEsA256KwName;
            case A128GcmKw:
                return A128GcmKwName;
            case A192GcmKw:
                return A192GcmKwName;
            case A256GcmKw:
                return A256GcmKwName;
            case Pbes2Hs256A128Kw:
                return Pbes2Hs256A128KwName;
            case Pbes2Hs384A192Kw:
                return Pbes2Hs384A192KwName;
            case Pbes2Hs512A256Kw:
                return Pbes2Hs512A256KwName;
            default:
                return "";
			}
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムの名前をコードに変換します。
		/// </summary>
		private static int ParseEncryption(string s)
		{
            // Same first-match scan as ParseAlgorithm. No match yields NoEncryption (-1).
            ByteBuffer2 mcmp = new ByteBuffer2();
            mcmp.SetText(s);
			if (mcmp.TextEquals(A128CbcHs256Name) == true)
			{
				return A128CbcHs256;
			}
			if (mcmp.TextEquals(A192CbcHs384Name) == true)
			{
				return A192CbcHs384;
			}
			if (mcmp.TextEquals(A256CbcHs512Name) == true)
			{
				return A256CbcHs512;
			}
			if (mcmp.TextEquals(A128GcmName) == true)
			{
				return A128Gcm;
			}
			if (mcmp.TextEquals(A192GcmName) == true)
			{
				return A192Gcm;
			}
			if (mcmp.TextEquals(A256GcmName) == true)
			{
				return A256Gcm;
			}
			return NoEncryption;
		}
		/// <summary>
		/// コンテンツ暗号化アルゴリズムのコードを名前に変換します。
		/// </summary>
		private static string EncryptionToName(int name)
		{
            switch (name) {
            case A128CbcHs256:
                return A128CbcHs256Name;
            case A192CbcHs384:
                return A192CbcHs384Name;
            case A256CbcHs512:
                return A256CbcHs512Name;
            case A128Gcm:
                return A128GcmName;
            case A192Gcm:
                return A192GcmName;
            case A256Gcm:
                return A256GcmName;
            default:
                return "";
			}
		}

		//
		// "[b64]" で始まる値は残りを base64url としてデコードして格納する
		//
		private static void SetInfoText(string text, ByteBuffer2 olap)
		{
			// The raw text is stored first. It is replaced by the converted remainder only when it
			// starts with exactly "[b64]" or "[B64]".
			olap.SetText(text);

			if(olap.StartsWith("[b64]")==true || olap.StartsWith("[B64]")==true)
			{
                ByteBuffer2 wip = new ByteBuffer2();

                // GetTextFrom(5) skips the five-character prefix, so "[b64]abc" leaves "abc". The
                // copy is taken before olap is reset because olap is also the output of
                // ComputeEncodedDigest.
                wip.SetText(olap.GetTextFrom(5));
				olap.Reset();

                SignatureHelpers.ComputeEncodedDigest(wip.GetText(), olap);
			}
		}
    }
}

using System;

namespace App.Messaging
{
	/// <summary>
	/// XML デジタル署名および XML 暗号化で利用するアルゴリズム名と URI を相互に変換し、文字列処理の補助メソッドを提供します。
	/// </summary>
	internal class XmlAlgorithmMapper:XmlMarkupParser
	{
		// XMLデジタル署名で利用される定数クラスです。
		/// <summary> 署名のルート要素です。 </summary>
		protected internal const int StatusCode600 = 600;
		/// <summary> ds:KeyInfo です。 </summary>
		protected internal const int StatusCode601 = 601;
		/// <summary> ds:KeyValue です。 </summary>
		protected internal const int StatusCode602 = 602;
		/// <summary> ds:KeyName です。 </summary>
		protected internal const int StatusCode603 = 603;
		/// <summary> ds:RetrievalMethod です。 </summary>
		protected internal const int StatusCode604 = 604;
		/// <summary> ds:X509Data です。 </summary>
		protected internal const int StatusCode605 = 605;
		/// <summary> ds:PGPData です。 </summary>
		protected internal const int StatusCode606 = 606;
		/// <summary> ds:SPKIData です。 </summary>
		protected internal const int StatusCode607 = 607;
		/// <summary> ds:MgmtData です。 </summary>
		protected internal const int StatusCode608 = 608;
		/// <summary> ds:Manifest です。 </summary>
		protected internal const int StatusCode609 = 609;
		/// <summary> ds:Signature です。 </summary>
		protected internal const int StatusCode610 = 610;
		/// <summary> ds:SignedInfo です。 </summary>
		protected internal const int StatusCode611 = 611;
		/// <summary> ds:Transforms です。 </summary>
		protected internal const int StatusCode612 = 612;
		/// <summary> ds:SignatureValue です。 </summary>
		protected internal const int StatusCode613 = 613;
		/// <summary> ds:DSAKeyValue です。 </summary>
		protected internal const int StatusCode614 = 614;
		/// <summary> 要素を先に計算します。 </summary>
		protected internal const int OptionIndex0 = 0;
		/// <summary> 署名を先に計算します。 </summary>
		protected internal const int OptionIndex1 = 1;
		/// <summary> 無効な署名順序です。 </summary>
		protected internal const int OptionIndex2 = 2;
		/// <summary> RSA 1024bit の鍵長です。 </summary>
		protected internal const int FlagIndex0 = 0;
		/// <summary> RSA 2048bit の鍵長です。 </summary>
		protected internal const int FlagIndex1 = 1;
		/// <summary> RSA 4096bit の鍵長です。 </summary>
		protected internal const int FlagIndex2 = 2;
		/// <summary> ECDSA の nistp-256 です。 </summary>
		protected internal const int FlagIndex3 = 3;
		/// <summary> ECDSA の nistp-384 です。 </summary>
		protected internal const int FlagIndex4 = 4;
		/// <summary> ECDSA の nistp-521 です。 </summary>
		protected internal const int FlagIndex5 = 5;
		/// <summary> 有効なステートメントの終端ではありません。 </summary>
		protected internal const int KindIndex0 = 0;
		/// <summary> ステートメントは宣言です。 </summary>
		protected internal const int KindIndex1 = 1;
		/// <summary> ステートメントはコメントです。 </summary>
		protected internal const int KindIndex2 = 2;
		/// <summary> ステートメントは終端です。 </summary>
		protected internal const int KindIndex3 = 3;
		/// <summary> ステートメントは処理命令です。 </summary>
		protected internal const int KindIndex4 = 4;
		/// <summary> ステートメントは開始タグです。 </summary>
		protected internal const int KindIndex5 = 5;
		/// <summary> ステートメントは DTD のノードです。 </summary>
		protected internal const int KindIndex6 = 6;
		/// <summary> ステートメントは DTD のその他のノードです。 </summary>
		protected internal const int KindIndex7 = 7;
		/// <summary> XMLデジタル署名で利用される XML名前空間 </summary>
		protected internal const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		/// <summary> XMLデジタル署名で利用される XML Encrypt名前空間 </summary>
		protected internal const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
		/// <summary> XMLデジタル署名で利用される Encrypt11名前空間 </summary>
		protected internal const string XmlEnc11Namespace = "http://www.w3.org/2009/xmlenc11#";
		/// <summary> ds:MD5  for W3C XML Security </summary>
		protected internal const string RsaMd5Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
		/// <summary> ds:SHA512 for W3C XML Security </summary>
		protected internal const string RsaSha512Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
		/// <summary> ds:SHA384 for W3C XML Security </summary>
		protected internal const string RsaSha384Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
		/// <summary> ds:SHA224 for W3C XML Security </summary>
		protected internal const string RsaSha224Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
		/// <summary> ds:SHA256 for W3C XML Security </summary>
		protected internal const string RsaSha256Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		/// <summary> ds:RSA-SHA1 for W3C XML Security </summary>
		protected internal const string RsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		/// <summary> ds:HMAC-SHA1 for W3C XML Security </summary>
		protected internal const string HmacSha1Uri = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
		/// <summary> ds:DSA-SHA1 for W3C XML Security </summary>
		protected internal const string DsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
		/// <summary> ds:Enveloped for W3C XML Security </summary>
		protected internal const string EnvelopedSignatureUri = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
		///<summary> ds:Base64 for W3C XML Security </summary>
		protected internal const string Base64Uri = "http://www.w3.org/2000/09/xmldsig#base64";
		/// <summary> ds:Canonicalization
		/// </summary>
		//Exclusive XML canonicalization, as specified at http://www.w3.org/TR/xml-exc-c14n/
		protected internal const string ExcC14nUri = "http://www.w3.org/2001/10/xml-exc-c14n#";
		///<summary>with comments. [note: may be used for either algorithm] </summary>
		protected internal const string ExcC14nWithCommentsUri = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
		///<summary> Canonical XML, as specified at http://www.w3.org/TR/2001/REC-xml-c14n- 20010315
		///</summary>
		protected internal const string C14nUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		///<summary> with comments. </summary>
		protected internal const string C14nWithCommentsUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
		///<summary> Canonical XML, as specified at http://www.w3.org/TR/xml-c14n11. </summary>
		protected internal const string C14n11Uri = "http://www.w3.org/2006/12/xml-c14n11";
		///<summary> Canonical XML 1.1, with comments (http://www.w3.org/TR/xml-c14n11) </summary>
		protected internal const string C14n11WithCommentsUri = "http://www.w3.org/2006/12/xml-c14n11#WithComments";
		///<summary> RSA-OAEP Mask Generation function using SHA-1. </summary>
		protected internal const string Mgf1Sha1Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
		///<summary> RSA-OAEP Mask Generation function using SHA-224. </summary>
		protected internal const string Mgf1Sha224Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha224";
		///<summary> RSA-OAEP Mask Generation function using SHA-256. </summary>
		protected internal const string Mgf1Sha256Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha256";
		///<summary> RSA-OAEP Mask Generation function using SHA-384. </summary>
		protected internal const string Mgf1Sha384Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha384";
		///<summary> RSA-OAEP Mask Generation function using SHA-512. </summary>
		protected internal const string Mgf1Sha512Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha512";
		///<summary> URI to http://www.w3.org/2001/04/xmlenc#sha512 </summary>
		public const string Sha512DigestUri = "http://www.w3.org/2001/04/xmlenc#sha512";
		///<summary> URI to http://www.w3.org/2001/04/xmldsig-more#sha384 </summary>
		public const string Sha384DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha384";
		///<summary> URI to http://www.w3.org/2001/04/xmlenc#sha256 </summary>
		public const string Sha256DigestUri = "http://www.w3.org/2001/04/xmlenc#sha256";
		///<summary>URI to http://www.w3.org/2001/04/xmldsig-more#sha224 </summary>
		public const string Sha224DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha224";
		///<summary> URI to http://www.w3.org/2000/09/xmldsig#sha1 </summary>
		public const string Sha1DigestUri = "http://www.w3.org/2000/09/xmldsig#sha1";
		///<summary>  URI to http://www.w3.org/2001/04/xmldsig-more#md5 </summary>
	   public const string Md5DigestUri = "http://www.w3.org/2001/04/xmldsig-more#md5";
		///<summary> Name of RSA-SHA1 URI. [note: not recommended for use] </summary>
		protected internal const string RsaSha1Name = "RSA-SHA1";
		///<summary> Name of RSA-SHA256 URI. </summary>
		protected internal const string RsaSha256Name = "RSA-SHA256";
		///<summary> Name of DSA-SHA1 URI. [note: not recommended for use] </summary>
		protected internal const string DsaSha1Name = "DSA-SHA1";
		///<summary> Name of HMAC-SHA1 URI. [note: not recommended for use] </summary>
		protected internal const string HmacSha1Name = "HMAC-SHA1";
		///<summary> Name of C14N URI. </summary>
		protected internal const string C14nName = "C14N";
		///<summary> Name of C14N with comments URI. </summary>
		protected internal const string C14nCommentsName = "C14N_COMMENTS";
		///<summary> Name of C14N_V1_1 URI. </summary>
		protected internal const string C14n11Name = "C14N11";
		///<summary> Name of C14N_V1_1 with comments URI. </summary>
		protected internal const string C14n11CommentsName = "C14N11_COMMENTS";    
		///<summary> Name of EXCL_C14N URI. </summary>
		protected internal const string ExcC14nName = "EXC_C14N";
		///<summary> Name of EXCL_C14N with comments URI. </summary>
		protected internal const string ExcC14nCommentsName = "EXC_C14N_COMMENTS";
		///<summary> Name of ENVELOPED URI. </summary>
		protected internal const string EnvelopedName = "ENVELOPED";
		///<summary> Name of BASE64 URI. </summary>
		protected internal const string Base64Name = "BASE64";
		// 各ダイジェストアルゴリズムは、次の URI を持ちます
		///<summary>
		/// SHA1, as defined at http://www.w3.org/2000/09/xmldsig#sha1. </summary>
		public const string Sha1Name = "SHA1";
		///<summary> SHA224, as defined at http://www.w3.org/2001/04/xmlenc#sha224. </summary>
		public const string Sha224Name = "SHA224";
		///<summary> SHA384, as defined at
		///http://www.w3.org/2001/04/xmldsig-more#sha384. </summary>
		public const string Sha384Name = "SHA384";
		///<summary> SHA256, as defined at http://www.w3.org/2001/04/xmlenc#sha256. </summary>
		public const string Sha256Name = "SHA256";
		///<summary> SHA512, as defined at
		///http://www.w3.org/2001/04/xmlenc#sha512. </summary>
		public const string Sha512Name = "SHA512";
		///<summary>MD5, as defined at http://www.w3.org/2001/04/xmldsig-more#md5. </summary>
		public const string Md5Name = "MD5";
		///<summary>SHA1, as defined at http://www.w3.org/2000/09/xmldsig#sha1. </summary>
		public const string Sha1AltName = "SHA1";
		// Transforms
		public const int DigestIndex0 = 0;
		public const int DigestIndex1 = 1;
		public const int DigestIndex2 = 2;
		public const int DigestIndex3 = 3;
		public const int DigestIndex4 = 4;
		public const int DigestIndex5 = 5;
		// Supported block encryption method
		///<summary> AES 256 CBC
		///</summary>
		public const string Aes256CbcUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
		///<summary> AES 128 CBC
		///</summary>
		public const string Aes128CbcUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
		///<summary> AES 128 GCM
		///</summary>
		public const string Aes128GcmUri = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
		///<summary> AES 192 GCM
		///</summary>
		public const string Aes192GcmUri = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
		///<summary> AES 256 GCM
		///</summary>
		public const string Aes256GcmUri = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
		///<summary> AES 192 CBC
		///</summary>
		public const string Aes192CbcUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
		///<summary> Triple DES CBC
		///</summary>
		public const string TripleDesCbcUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		///<summary> DES CBC
		///</summary>
		public const string DesCbcUri = "http://www.w3.org/2001/04/xmlenc#des-cbc";
		///<summary> RSA-OAEP (MGF1P)
		///</summary>
		public const string RsaOaepMgf1pUri = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		///<summary> RSA-OAEP
		///</summary>
		public const string RsaOaepUri = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		///<summary> RSA PKCS#1 v1.5
		///</summary>
		public const string RsaPkcs1Uri = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
		///<summary>Triple DES Algorithm </summary>
		public const string TripleDesName = "3DES";
		///<summary>AES 128 Algorithm </summary>
		public const string Aes128Name = "AES128";
		///<summary>AES 192 Algorithm </summary>
		public const string Aes192Name = "AES192";
		///<summary>AES 256 Algorithm </summary>
		public const string Aes256Name = "AES256";
		///<summary>DES Algorithm </summary>
		public const string DesName = "DES";
		///<summary>AES 128 GCM Algorithm </summary>
		public const string Aes128GcmName = "AES128GCM";
		///<summary>AES 192 GCM Algorithm </summary>
		public const string Aes192GcmName = "AES192GCM";
		///<summary>AES 256 GCM Algorithm </summary>
		public const string Aes256GcmName = "AES256GCM";
		///<summary>For XML encryption </summary>
		public const int ReferenceIndex0 = 0;
		///<summary>For XML encryption </summary>
		public const int ReferenceIndex1 = 1;
		///<summary>Type of XML content </summary>
		public const string ElementTypeUri = "http://www.w3.org/2001/04/xmlenc#Element";
		///<summary>
		///Type of XML content </summary>
		public const string ContentTypeUri = "http://www.w3.org/2001/04/xmlenc#Content";
		///<summary>Extended parameters for OAEP </summary>
		public const string ListSeparator = ",";
		///<summary>Public key key value type </summary>
		public const int SettingIndex0 = 0;
		///<summary>Public key key value type </summary>
		public const int SettingIndex1 = 1;
		// ハッシュアルゴリズム種別.
		///<summary> ハッシュアルゴリズム:不明 </summary>
		public const int LevelIndex0 = 0;
		///<summary> ハッシュアルゴリズム:SHA1 </summary>
		public const int LevelIndex1 = 1;
		///<summary> ハッシュアルゴリズム:SHA256 </summary>
		public const int LevelIndex2 = 2;
		///<summary> ハッシュアルゴリズム:SHA512 </summary>
		public const int LevelIndex3 = 3;
		///<summary> 検証起点:デフォルト </summary>
		public const int ChoiceIndex0 = 0;
		///<summary> 検証起点:システム管理者 </summary>
		public const int ChoiceIndex1 = 1;
		///<summary> 検証起点:ユーザ </summary>
		public const int ChoiceIndex2 = 2;

		// 分割プロセッサの状態
		///<summary> 分割状態:準備 </summary>
		public const int DefaultIndex = 0;
		///<summary> 分割状態:終了 </summary>
		public const int MaxValue100 = 100;
		///<summary> 分割状態:エラー </summary>
		public const int MaxValue5 = 5;

		// ファイルをチェックサムを取得
		///<summary> ファイルチェックサム:読み取り開始 </summary>
		public const int Threshold01 = 45;
		///<summary> ファイルチェックサム:正常終了 </summary>
		public const int Threshold02 = 50;
		///<summary> デジタル総合チェック: 検証開始</summary>
		public const int Threshold03 = 70;
		///<summary> デジタル総合チェック: 検証終了</summary>
		public const int Threshold04 = 75;
		///<summary> ファイルチェックサム: 異常終了</summary>
		public const int Threshold05 = 95;
		// チェックサムの検証

		///<summary> チェックサム検証:失敗 </summary>
		public const int Threshold06 = 0;

		///<summary> チェックサム検証:正常終了 </summary>
		public const int Threshold07 = 100;

		///<summary> チェックサム検証:データ読み取り終了 </summary>
		public const int Threshold08 = 40;
		///<summary> チェックサム検証: アルゴリズム検証開始 </summary>
		public const int Threshold09 = 80;

		///<summary> ハッシュ検証: 生成開始 </summary>
		public const int Threshold10 = 5;
		///<summary> ハッシュ検証: 比較開始 </summary>
		public const int Threshold11 = 45;
		///<summary> ハッシュ検証: 比較不一致 </summary>
		public const int Threshold12 = 50;
		///<summary> ハッシュ検証: 比較一致 </summary>
		public const int Threshold13 = 95;

		// ライセンスファイルの検証

		///<summary> ライセンスファイルの検証: ライセンス取得開始</summary>
		public const int Threshold14 = 10;
		///<summary> ライセンスファイルの検証: 取得終了</summary>
		public const int Threshold15 = 30;
		///<summary> ライセンスファイルの検証: 証明書準備作業開始 </summary>
		public const int Threshold16 = 35;
		///<summary> ライセンスファイルの検証: 証明書準備作業終了 </summary>
		public const int Threshold17 = 65;
		///<summary> ライセンスファイルの検証:不一致 </summary>
		public const int Threshold18 = 70;
		///<summary> ライセンスファイルの検証:一致 </summary>
		public const int Threshold19 = 90;

		//プリント可否チェック

		///<summary> プリント権限検証: 印刷チェック開始 </summary>
		public const int Threshold20 = 5;
		///<summary> プリント権限検証: 印刷チェック完了 </summary>
		public const int Threshold21 = 70;
		///<summary> プリント権限検証: 印刷不可 </summary>
		public const int Threshold22 = 75;
		///<summary> プリント権限検証: 印刷権限ある </summary>
		public const int Threshold23 = 95;

		///<summary> ファイル版数検証: 検証開始 </summary>
		public const int Threshold24 = 5;
		///<summary> ファイル版数検証: ファイルメタ情報取得済み </summary>
		public const int Threshold25 = 20;
		///<summary> ファイル版数検証: 組織情報取得済み</summary>
		public const int Threshold26 = 25;
		///<summary> ファイル版数検証: 不完全なファイル情報 </summary>
		public const int Threshold27 = 40;
		///<summary> ファイル版数検証: 文書情報取得済み </summary>
		public const int Threshold28 = 45;
		///<summary> ファイル版数検証: 許可証情報取得済み </summary>
		public const int Threshold29 = 55;
		///<summary> ファイル版数検証: 情報検証済み </summary>
		public const int Threshold30 = 60;
		///<summary> ファイル版数検証: メタ検証 </summary>
		public const int Threshold31 = 95;

		/// <summary>
		/// 進捗とトレースの通知先です。
		///</summary>
		protected internal ReferenceSource Tracer = null;

		///<summary>文字列バッファを作るため</summary>
		private ByteBuffer2 Scratch = new ByteBuffer2();

		///<summary>
		/// パスなしのファイル名を得るため
		///</summary>
		protected internal ByteBuffer2 ResultBuffer = new ByteBuffer2();

		///<summary>
		/// コピー先のファイル名を得るため
		///</summary>
		protected internal ByteBuffer2 WorkBuffer = new ByteBuffer2();

		///<summary>コンストラクタ </summary>
		public XmlAlgorithmMapper():base(null, new object())
		{
			Tracer = null;
		}

		///<summary>
		/// コンストラクタ
		///</summary>
		public XmlAlgorithmMapper(object owner, object context):base(owner, context)
		{
			Tracer = null;
		}

		// アルゴリズム名をＵＲＩに変換するコード
		///<summary>
		/// Transformsアルゴリズムの名称を取得します。
		///</summary>
		///<param name="source">変換対象の変形アルゴリズムを指定します。</param>
		///<param name="result">変換した変形アルゴリズムの名称が返ります。</param>
		public void ToTransformName(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.EnvelopedName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Base64Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14nName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14nCommentsName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14n11Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14n11CommentsName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.ExcC14nName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.ExcC14nCommentsName);
				return;
			}
			result.SetText(source);
		}

		///<summary>
		/// ダイジェストアルゴリズムの URI を名称に変更します。
		///</summary>
		///<param name="source">変換対象のダイジェストアルゴリズムのＵＲＩを指定します。</param>
		///<param name="result">変換したダイジェストアルゴリズム名が返ります。</param>
		public void MapDigestUriToName(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha1DigestUri)) {
				result.SetText(XmlAlgorithmMapper.Sha1Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha224DigestUri)) {
				result.SetText(XmlAlgorithmMapper.Sha224Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha256DigestUri)) {
				result.SetText(XmlAlgorithmMapper.Sha256Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha384DigestUri)) {
				result.SetText(XmlAlgorithmMapper.Sha384Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha512Name);
				return;
			}
		}

		///<summary>URI をダイジェストアルゴリズム名に変更します。 </summary>
		///<param name="source">変換対象のダイジェストアルゴリズムのＵＲＩを指定します。 </param>
		///<param name="result">変換したアルゴリズム名が返ります。 </param>
		public void MapDigestUriToShortName(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha1Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha224Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Mgf1Sha256Uri)) {
				result.SetText(XmlAlgorithmMapper.Sha256Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha384Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Mgf1Sha512Uri)) {
				result.SetText(XmlAlgorithmMapper.Sha512Name);
				return;
			}
		}

		// ＵＲＩをアルゴリズム名に変換するコード
		///<summary>
		/// Transforms の URI を名称に変換します。
		///</summary>
		///<param name="source">変換対象のTransforms の URI を指定します。</param>
		///<param name="result">変換した名前が返ります。</param>
		public void MapC14nUriToName(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14nName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14nCommentsName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14n11Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.C14n11CommentsName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.ExcC14nName);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.ExcC14nCommentsName);
				return;
			}
		}

		///<summary>署名アルゴリズムの URI を署名アルゴリズム名に変更します。</summary>
		///<param name="source">変換対象の署名アルゴリズムの URI を指定します。</param>
		///<param name="result">変換した名前が返ります。</param>
		public void MapSignatureUriToName(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.RsaSha1Name);
				return;
			}

			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.RsaSha256Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.DsaSha1Uri)) {
				result.SetText(XmlAlgorithmMapper.DsaSha1Name);
				return;
			}
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.HmacSha1Name);
				return;
			}
		}

		///<summary> Transformsアルゴリズムを URI に変更します </summary>
		///<param name="source"> チェンジするアルゴリズム </param>
		///<param name="result"> チェンジしたアルゴリズム </param>
		public void MapTransformNameToUri(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.EnvelopedName)) {
				result.SetText("http://www.w3.org/2000/09/xmldsig#enveloped-signature");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Base64Name)) {
				result.SetText("http://www.w3.org/2000/09/xmldsig#base64");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nName)) {
				result.SetText("http://www.w3.org/TR/2001/REC-xml-c14n-20010315");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nCommentsName)) {
				result.SetText("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11Name)) {
				result.SetText(XmlAlgorithmMapper.C14n11Uri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11CommentsName)) {
				result.SetText(XmlAlgorithmMapper.C14n11WithCommentsUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nName)) {
				result.SetText("http://www.w3.org/2001/10/xml-exc-c14n#");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nCommentsName)) {
				result.SetText("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
				return;
			}
			result.SetText(source);
			return;
		}

		// アルゴリズム名から URI への変換コード
		///<summary> ダイジェストアルゴリズムの名称を URI に変更します </summary>
		///<param name="source"> チェンジするアルゴリズムの名前 </param>
		///<param name="result"> チェンジしたアルゴリズムの URI</param>
		public void MapDigestNameToUri(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha1DigestUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha224Name)) {
				result.SetText(XmlAlgorithmMapper.Sha224DigestUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha256Name)) {
				result.SetText(XmlAlgorithmMapper.Sha256DigestUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha384Name)) {
				result.SetText(XmlAlgorithmMapper.Sha384DigestUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha512Name)) {
				result.SetText("http://www.w3.org/2001/04/xmlenc#sha512");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Md5Name)) {
				result.SetText(XmlAlgorithmMapper.Md5DigestUri);
				return;
			}
		}

		///<summary> ダイジェストアルゴリズムの名称から対応する値に変更します。 </summary>
		///<param name="source"> チェンジするアルゴリズムの名前 </param>
		///<param name="result"> チェンジしたアルゴリズムの値</param>
		public void MapDigestNameToBlank(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, "")) {
				result.SetText(XmlAlgorithmMapper.Sha1Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha224Name)) {
				result.SetText(XmlAlgorithmMapper.Sha224Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha256Name)) {
				result.SetText(XmlAlgorithmMapper.Sha256Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha384Name)) {
				result.SetText(XmlAlgorithmMapper.Sha384Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha512Name)) {
				result.SetText(XmlAlgorithmMapper.Sha512Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Md5Name)) {
				result.SetText(XmlAlgorithmMapper.Md5Name);
				return;
			}
		}

		///<summary>
		/// 正規化アルゴリズムの名称から対応する値に変更します。
		///</summary>
		public void MapC14nNameToBlank(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nName)) {
				result.SetText(XmlAlgorithmMapper.C14nName);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nCommentsName)) {
				result.SetText(XmlAlgorithmMapper.C14nCommentsName);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11Name)) {
				result.SetText(XmlAlgorithmMapper.C14n11Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11CommentsName)) {
				result.SetText(XmlAlgorithmMapper.C14n11CommentsName);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nName)) {
				result.SetText(XmlAlgorithmMapper.ExcC14nName);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nCommentsName)) {
				result.SetText("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
				return;
			}
		}

		///<summary>
		/// 署名アルゴリズムの名称から対応する値に変更します。
		///</summary>
		public void MapSignatureNameToBlank(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.RsaSha1Name)) {
				result.SetText(XmlAlgorithmMapper.RsaSha1Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.RsaSha256Name)) {
				result.SetText(XmlAlgorithmMapper.RsaSha256Name);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.DsaSha1Name)) {
				result.SetText(XmlAlgorithmMapper.DsaSha1Uri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.HmacSha1Name)) {
				result.SetText(XmlAlgorithmMapper.HmacSha1Name);
				return;
			}
		}

		///<summary> C14Nの名称を整数に変換します。</summary>
		public int GetC14nIndex(string source)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nName)) {
				return 0;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14nCommentsName)) {
				return 1;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11Name)) {
				return 2;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.C14n11CommentsName)) {
				return 3;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nName)) {
				return 4;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ExcC14nCommentsName)) {
				return 5;
			}
			return 0;
		}

		///<summary> C14Nの整数を名称に変換します。 </summary>
		public void MapC14nIndexToName(int index, ByteBuffer2 result)
		{
			if (index == 0) {
				result.SetText(XmlAlgorithmMapper.C14nName);
				return;
			} else if (index == 1) {
				result.SetText(XmlAlgorithmMapper.C14nCommentsName);
				return;
			} else if (index == 2) {
				result.SetText(XmlAlgorithmMapper.C14n11Name);
				return;
			} else if (index == 3) {
				result.SetText(XmlAlgorithmMapper.C14n11CommentsName);
				return;
			} else if (index == 4) {
				result.SetText(XmlAlgorithmMapper.ExcC14nName);
				return;
			} else if (index == 5) {
				result.SetText(XmlAlgorithmMapper.ExcC14nCommentsName);
				return;
			}
			result.SetText(XmlAlgorithmMapper.C14nName);
			return;
		}

		///<summary> Hash から MGF1 の URI に変換します</summary>
		public static void MapDigestNameToMgf1Uri(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha224Name)) {
				result.SetText("http://www.w3.org/2009/xmlenc11#mgf1sha224");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha256Name)) {
				result.SetText(XmlAlgorithmMapper.Mgf1Sha256Uri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha384Name)) {
				result.SetText("http://www.w3.org/2009/xmlenc11#mgf1sha384");
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha512Name)) {
				result.SetText(XmlAlgorithmMapper.Mgf1Sha512Uri);
				return;
			}
			result.SetText("http://www.w3.org/2009/xmlenc11#mgf1sha1");
			return;
		}

		///<summary>暗号化アルゴリズムの名称を取得します。</summary>
		///<param name="source">暗号化アルゴリズムの URI を指定します。</param>
		public string MapEncryptionUriToName(string source)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.TripleDesCbcUri))
				return XmlAlgorithmMapper.TripleDesName;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes128CbcUri))
				return XmlAlgorithmMapper.Aes128Name;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes192CbcUri))
				return XmlAlgorithmMapper.Aes192Name;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes256CbcUri))
				return XmlAlgorithmMapper.Aes256Name;
			if (MatchesPattern(source, XmlAlgorithmMapper.DesCbcUri))
				return XmlAlgorithmMapper.DesName;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes128GcmUri))
				return XmlAlgorithmMapper.Aes128GcmName;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes192GcmUri))
				return XmlAlgorithmMapper.Aes192GcmName;
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes256GcmUri))
				return XmlAlgorithmMapper.Aes256GcmName;
			return XmlAlgorithmMapper.TripleDesName;
		}

		///<summary>暗号化アルゴリズムの URI を取得します</summary>
		///<param name="source">暗号化名 </param>
		///<param name="result">暗号ＵＲＩ</param>
		public void MapEncryptionNameToUri(string source, ByteBuffer2 result)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.TripleDesName)) {
				result.SetText(XmlAlgorithmMapper.TripleDesCbcUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes128Name)) {
				result.SetText(XmlAlgorithmMapper.Aes128CbcUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes192Name)) {
				result.SetText(XmlAlgorithmMapper.Aes192CbcUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes256Name)) {
				result.SetText(XmlAlgorithmMapper.Aes256CbcUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes128GcmName)) {
				result.SetText(XmlAlgorithmMapper.Aes128GcmUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes192GcmName)) {
				result.SetText(XmlAlgorithmMapper.Aes192GcmUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Aes256GcmName)) {
				result.SetText(XmlAlgorithmMapper.Aes256GcmUri);
				return;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.DesName)) {
				result.SetText(XmlAlgorithmMapper.DesCbcUri);
				return;
			}
		}

		///<summary>暗号化対象種別の整数を得ます。</summary>
		///<param name="source">暗号化対象種別の URI を指定します。</param>
		public int GetReferenceKindIndex(string source)
		{
			if (MatchesPattern(source, XmlAlgorithmMapper.ElementTypeUri)) {
				return XmlAlgorithmMapper.ReferenceIndex0;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.ContentTypeUri)) {
				return XmlAlgorithmMapper.ReferenceIndex1;
			}
			return XmlAlgorithmMapper.ReferenceIndex0;
		}

		///<summary> 暗号化対象種別の整数に対応する URI を得ます。</summary>
		///<param name="kind">暗号化対象種別の整数表現を指定します。 </param>
		///<param name="result">対応する URI が返ります。 </param>
		public void MapReferenceKindToUri(int kind, ByteBuffer2 result)
		{
			if (kind == XmlAlgorithmMapper.ReferenceIndex0) {
				result.SetText(XmlAlgorithmMapper.ElementTypeUri);
				return;
			}
			if (kind == XmlAlgorithmMapper.ReferenceIndex1) {
				result.SetText(XmlAlgorithmMapper.ContentTypeUri);
				return;
			}
		}

		///<summary>ハッシュアルゴリズムの名称に対応する整数を得ます。 </summary>
		///<param name="source"> ハッシュアルゴリズム </param>
		public int RegisterNamespaceDeclaration(string source)
		{
			if (MatchesPattern(source, "")) {
				return XmlAlgorithmMapper.LevelIndex0;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha224Name)) {
				return XmlAlgorithmMapper.LevelIndex1;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha384Name)) {
				return XmlAlgorithmMapper.LevelIndex3;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha256Name)) {
				return XmlAlgorithmMapper.LevelIndex2;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Sha512Name)) {
				return 4;
			}
			if (MatchesPattern(source, XmlAlgorithmMapper.Md5Name)) {
				return 7;
			}
			return XmlAlgorithmMapper.LevelIndex0;
		}

		///<summary>
		/// 修飾名を接頭辞とローカル名に分割します。
		///</summary>
		///<param name="qualifiedName">分割する文字列を指定します。</param>
		///<param name="prefix">接頭辞が返ります。</param>
		///<param name="localName">ローカル名が返ります。</param>
		public void SplitQualifiedName(string qualifiedName, ByteBuffer2 prefix, ByteBuffer2 localName)
		{
			localName.SetText(qualifiedName);
			prefix.SetText(qualifiedName);
			int separator = localName.IndexOf(":");
			if (separator > 0) {
				localName.RemoveHead(separator + 1);
				prefix.KeepRange(0, separator);
			} else if (separator == 0) {
				localName.RemoveHead(1);
				prefix.Reset();
			} else {
				prefix.Reset();
			}
		}

		///<summary>
		/// 指定された文字列を指定文字で区切り、空でない要素をリストに格納します。
		///</summary>
		///<param name="text">分割する文字列を指定します。</param>
		///<param name="delimiters">区切る文字を指定します。</param>
		///<param name="list">分割された結果を返すリスト </param>
		public void TokenizeIntoList(string text, string delimiters, StringList list)
		{
			ByteBuffer2 token = new ByteBuffer2();
			QueryStringTokenizer tokenizer = new QueryStringTokenizer();
			list.Clear();
			tokenizer.Reset(text, delimiters);
			while (tokenizer.HasMoreTokens()) {
				token.SetText(tokenizer.NextToken());
				token.Trim();
				if (token.CountBytes() > 0)
					list.Append(token.GetText());
			}
		}

		///<summary>
		/// 指定された文字列を指定文字で区切り、すべての要素をリストに格納します。
		///</summary>
		///<param name="text">分割する文字列を指定します。 </param>
		///<param name="delimiters">区切る文字を指定します。 </param>
		///<param name="list">分割された結果を返すリスト </param>
		public void TokenizeStrictIntoList(string text, string delimiters, StringList list)
		{
			ByteBuffer2 token = new ByteBuffer2();
			QueryStringTokenizer tokenizer = new QueryStringTokenizer();
			list.Clear();
			tokenizer.Reset(text, delimiters);
			tokenizer.SetSkipEmpty(false);
			while (tokenizer.HasMoreTokens()) {
				token.SetText(tokenizer.NextToken());
				token.Trim();
				list.Append(token.GetText());
			}
		}

		///<summary>
		/// リストの要素を指定文字で連結した文字列に変換します。
		///</summary>
		///<param name="list">連結するリストを指定します。 </param>
		///<param name="separator">区切る文字を指定します。 </param>
		///<param name="result">連結された結果が返ります。 </param>
		public void JoinList(StringList list, string separator, ByteBuffer2 result)
		{
			result.Reset();
			for (int i = 0; i < list.Size(); i++) {
				if (i > 0) {
					result.AppendString(separator);
				}
				result.AppendString(list.Get(i));
			}
		}

		///<summary>
		/// 文字列を比較します。
		///</summary>
		///<param name="text">比較の対象となる文字列を指定します。 </param>
		///<param name="other">比較する文字列を指定します。 </param>
		public static bool MatchesPattern(string text, string other)
		{
			ByteBuffer2 buffer = new ByteBuffer2();
			buffer.SetText(text);
			if (buffer.TextEqualsIgnoreCase(other)) {
				return true;
			}
			return false;
		}

		///<summary>
		/// 文字列を比較します。
		///</summary>
		///<param name="text">比較の対象となる文字列を指定します。 </param>
		///<param name="other">比較する文字列を指定します。 </param>
		public bool ContainsText(string text, string other)
		{
			ByteBuffer2 buffer = new ByteBuffer2();
			buffer.SetText(text);
			if (buffer.TextEquals(other)) {
				return true;
			}
			return false;
		}

		///<summary>
		/// 文字列に指定した文字列が含まれる事を検査します。
		///</summary>
		///<param name="text">比較の対象となる文字列を指定します。 </param>
		///<param name="other">比較する文字列を指定します。 </param>
		public bool BufferContains(string text, string other)
		{
			Scratch.SetText(text);
			if (Scratch.StartsWith(other)) {
				return true;
			}
			return false;
		}

		///<summary>
		/// 書式文字列の {0} を置き換えます。
		///</summary>
		///<param name="format">書式文字列を指定します。 </param>
		///<param name="arg0">{0} に入る文字列を指定します。 </param>
		public string FormatWithArg(string format, string arg0)
		{
			Scratch.SetText(format);
			Scratch.Replace("{0}", arg0);
			return Scratch.GetText();
		}

		///<summary>
		/// 書式文字列の {0} と {1} を置き換えます。
		///</summary>
		///<param name="format">書式文字列を指定します。 </param>
		///<param name="arg0">{0} に入る文字列を指定します。 </param>
		///<param name="arg1">{1} に入る文字列を指定します。 </param>
		public string FormatWithTwoArgs(string format, string arg0, string arg1)
		{
			Scratch.SetText(format);
			Scratch.Replace("{0}", arg0);
			Scratch.Replace("{1}", arg1);
			return Scratch.GetText();
		}

		///<summary>
		/// 書式文字列の {0}、{1}、{2} を置き換えます。
		///</summary>
		///<param name="format">書式文字列を指定します。 </param>
		///<param name="arg0">{0} に入る文字列を指定します。 </param>
		///<param name="arg1">{1} に入る文字列を指定します。 </param>
		///<param name="arg2">{2} に入る数値を指定します。 </param>
		public string FormatWithIntArg(string format, string arg0, string arg1, int arg2)
		{
			ByteBuffer2 number = new ByteBuffer2();
			number.AppendNumber(arg2);
			Scratch.SetText(format);
			Scratch.Replace("{0}", arg0);
			Scratch.Replace("{1}", arg1);
			Scratch.Replace("{2}", number.GetText());
			return Scratch.GetText();
		}

		///<summary>
		/// 書式文字列の {0}、{1}、{2} を置き換えます。
		///</summary>
		///<param name="format">書式文字列を指定します。 </param>
		///<param name="arg0">{0} に入る文字列を指定します。 </param>
		///<param name="arg1">{1} に入る文字列を指定します。 </param>
		///<param name="arg2">{2} に入る文字列を指定します。 </param>
		public string FormatWithThreeArgs(string format, string arg0, string arg1, string arg2)
		{
			Scratch.SetText(format);
			Scratch.Replace("{0}", arg0);
			Scratch.Replace("{1}", arg1);
			Scratch.Replace("{2}", arg2);
			return Scratch.GetText();
		}

		///<summary>
		/// 文字列を連結します。
		///</summary>
		///<param name="text">元の文字列を指定します。 </param>
		///<param name="suffix">追加する文字列を指定します。 </param>
		public string AppendAndGet(string text, string suffix)
		{
			Scratch.SetText(text);
			Scratch.AppendString(suffix);
			return Scratch.GetText();
		}

		///<summary>
		/// 文字列の先頭 n 文字を切り取ります。
		///</summary>
		///<param name="text">対象となる文字列を指定します。 </param>
		///<param name="count">切り取る文字数を指定します。 </param>
		public string TrimToLength(string text, int count)
		{
			Scratch.SetText(text);
			if (count >= Scratch.CountBytes()) {
				Scratch.Reset();
				return Scratch.GetText();
			}
			Scratch.RemoveHead(count);
			return Scratch.GetText();
		}

		///<summary>
		/// 文字列の一部を取り出します。
		///</summary>
		///<param name="text">対象となる文字列を指定します。 </param>
		///<param name="start">開始位置を指定します。 </param>
		///<param name="length">取り出す長さを指定します。 </param>
		public string SubstringOf(string text, int start, int length)
		{
			Scratch.SetText(text);
			Scratch.KeepRange(start, length);
			return Scratch.GetText();
		}

		///<summary>
		/// 書式文字列の {0} を数値で置き換えます。
		///</summary>
		///<param name="format">書式文字列を指定します。 </param>
		///<param name="value">{0} に入る数値を指定します。 </param>
		public string FormatIntWith(string format, int value)
		{
			ByteBuffer2 number = new ByteBuffer2();
			number.AppendNumber(value);
			return this.FormatWithArg(format, number.GetText());
		}

		///<summary>
		/// 文字列の位置を検索します。
		///</summary>
		///<param name="text">対象となる文字列を指定します。 </param>
		///<param name="search">検索する文字列を指定します。 </param>
		///<param name="start">検索を開始する位置を指定します。 </param>
		public int IndexOfIn(string text, string search, int start)
		{
			Scratch.SetText(text);
			return Scratch.IndexOf(search, start);
		}

		///<summary>OAEPモードで利用されているかどうかです。
		///</summary>
		public static bool IsEncryptionAlgorithm(string uri)
		{
			return MatchesPattern(uri, XmlAlgorithmMapper.RsaOaepMgf1pUri) || MatchesPattern(uri, XmlAlgorithmMapper.RsaOaepUri);
		}

		///<summary>
		/// 通知先を取得します。
		///</summary>
		public ReferenceSource GetTracer()
		{
			return Tracer;
		}

		///<summary> 通知先を指定します。</summary>
		public void SetTracer(ReferenceSource tracer)
		{
			Tracer = tracer;
		}

		///<summary>
		/// メッセージを送信します。
		///</summary>
		///<param name="message">メッセージを指定します。</param>
		///<param name="level">レベルを指定します。</param>
		public void TraceAtLevel(string message, int level)
		{
			if (Tracer != null) {
				Tracer.Gh(message, level);
			}
		}

		///<summary>
		/// レベル 1 のメッセージを送信します。
		///</summary>
		///<param name="message">メッセージを指定します。</param>
		public void TraceInfo(string message)
		{
			TraceAtLevel(message, 1);
		}

		///<summary>
		/// レベル 2 のメッセージを送信します。
		///</summary>
		///<param name="message">メッセージを指定します。</param>
		public void TraceDebug(string message)
		{
			TraceAtLevel(message, 2);
		}

		///<summary>
		/// レベル 3 のメッセージを送信します。
		///</summary>
		///<param name="message">メッセージを指定します。</param>
		public void TraceError(string message)
		{
			TraceAtLevel(message, 3);
		}

		///<summary>
		/// 分割開始位置を設定します。
		///</summary>
		///<param name="value">開始位置を指定します。</param>
		public void ReportProgress(int value)
		{
			if (Tracer != null) {
				Tracer.oU(value);
			}
		}

		///<summary>
		/// 分割終了位置を設定します。
		///</summary>
		///<param name="value">終了位置を指定します。</param>
		public void ReportStep(int value)
		{
			if (Tracer != null) {
				Tracer.oR(value);
			}
		}

		///<summary>
		/// 分割開始位置を得ます。
		///</summary>
		public int GetNameText()
		{
			if (Tracer != null) {
				return Tracer.ab();
			}
			return 0;
		}

		///<summary>
		/// 分割終了位置を得ます。
		///</summary>
		public int IsPreserveWhitespace()
		{
			if (Tracer != null) {
				return Tracer.aS();
			}
			return 0;
		}

		///<summary>
		/// 指定範囲の処理を通知します。
		///</summary>
		public void ProcessRange(int start, int count, bool[] flags)
		{
			if (Tracer != null) {
				Tracer.TG(start, count, flags);
			}
		}

		///<summary>
		/// 現在の分割範囲に対する置換えを通知します。
		///</summary>
		///<param name="start">置き換えが始まる位置を指定します。</param>
		///<param name="count">置き換える分割数を指定します。</param>
		public void RecordSpan(int start, int count)
		{
			if (Tracer != null) {
				bool[] flags = new bool[2];
				flags[0] = false;
				Tracer.RG(Tracer.aP(), Tracer.ab(), Tracer.aS(), start, count, flags);
			}
		}

		///<summary>
		/// 指定範囲に対する置換えを通知します。
		///</summary>
		public void RecordSegment(int first, int second, int third, int fourth)
		{
			if (Tracer != null) {
				bool[] flags = new bool[2];
				flags[0] = false;
				Tracer.RG(Tracer.aP(), first, second, third, fourth, flags);
			}
		}

		///<summary>
		/// スキップし、指定バイト進捗の場所の処理を通知します。
		///</summary>
		///<param name="offset">スキップするバイト数を指定します。</param>
		///<param name="count">処理する分割数を指定します。</param>
		public void SeekAndProcess(long offset, int count)
		{
			if (Tracer != null) {
				bool[] flags = new bool[2];
				flags[0] = false;
				Tracer.ez(Tracer.aP() + offset);
				Tracer.TG(Tracer.aP(), count, flags);
			}
		}

		///<summary>
		/// 指定した位置の要素から属性の値を文字列として取得します。
		///</summary>
		///<param name="parser">データを供給するパーサを指定します。</param>
		///<param name="xpath">取得する要素の位置を指定します。</param>
		///<param name="attributeName">属性名を指定します。</param>
		///<param name="result">取得した文字列が返ります。</param>
		public void ReadAttributeValue(XmlMarkupParser parser, string xpath, string attributeName, ByteBuffer2 result)
		{
			if (parser.HasXPathMatch(xpath)) {
				parser.ValidateXPath(xpath);
				result.SetText(parser.GetAttributeValueMatch(attributeName, true));
			}
		}

		///<summary>
		/// 指定した位置の要素名を文字列として取得します。
		///</summary>
		///<param name="parser">データを供給するパーサを指定します。</param>
		///<param name="xpath">取得する要素の位置を指定します。</param>
		///<param name="result">取得した文字列が返ります。</param>
		public void ReadPrimaryValue(XmlMarkupParser parser, string xpath, ByteBuffer2 result)
		{
			if (parser.HasXPathMatch(xpath)) {
				parser.ValidateXPath(xpath);
				result.SetText(parser.GetCurrentNodeName());
			}
		}

		///<summary>
		/// 指定した位置の要素の本文を文字列として取得します。
		///</summary>
		///<param name="parser">データを供給するパーサを指定します。</param>
		///<param name="xpath">取得する要素の位置を指定します。</param>
		///<param name="result">取得した文字列が返ります。</param>
		public void ReadSecondaryValue(XmlMarkupParser parser, string xpath, ByteBuffer2 result)
		{
			if (parser.HasXPathMatch(xpath)) {
				parser.ValidateXPath(xpath);
				result.SetText(parser.GetElementContent());
			}
		}

		///<summary>
		/// 読み込みバイトを調整します。
		///</summary>
		///<param name="buffer">調整するバッファを指定します。</param>
		///<param name="position">調整するバイト値を指定します。</param>
		public void AdvanceCursorTo(BinaryBuffer buffer, int position)
		{
			if (buffer.CountBytes() == position)
				buffer.Reset();
			else
				buffer.Consume(position);
		}

		///<summary>
		/// 証明書が鍵情報を持つかどうかを調べます。
		///</summary>
		///<param name="certificate">調べる証明書を指定します。</param>
		public bool HasKeyMaterial(CertificateHolder certificate)
		{
			if (certificate.GetSubjectName().Length > 0 || certificate.GetEncoded().Length != 0 || certificate.ExportPemWithoutKey().Length > 0) {
				return true;
			}
			return false;
		}

		///<summary>
		/// 一時ファイル名を得ます。
		///</summary>
		///<param name="result">文字列を取得するためのバッファを指定します。</param>
		public void WriteTempFileName(ByteBuffer2 result)
		{
			FileHandle file = FileHandle.CreateTempFile("ipw", "tmp");
			string path = file.GetAbsolutePath();
			file.Delete();
			result.SetText(path);
		}

		///<summary>
		/// 指定されたファイルを削除します。
		///</summary>
		///<param name="path">削除したいファイル指定します。</param>
		public void DeleteFileSafely(string path)
		{
			if (path == null || path.Length == 0) {
				return;
			}
			try {
				FileHandle file = new FileHandle(path);
				file.Delete();
			} catch (Exception) {
			}
			return;
		}

		///<summary>
		/// 指定した位置の要素名をバッファに取得します。
		///</summary>
		///<param name="parser">データを供給するパーサを指定します。</param>
		///<param name="xpath">取得する要素の位置を指定します。</param>
		///<param name="result">取得した値が返ります。</param>
		public void WritePrimaryValue(XmlMarkupParser parser, string xpath, BinaryBuffer result)
		{
			if (parser.HasXPathMatch(xpath)) {
				parser.ValidateXPath(xpath);
				result.SetString(parser.GetCurrentNodeName());
			}
		}

		///<summary>
		/// 指定した位置の要素の本文をバッファに取得します。
		///</summary>
		///<param name="parser">データを供給するパーサを指定します。</param>
		///<param name="xpath">取得する要素の位置を指定します。</param>
		///<param name="result">取得した値が返ります。</param>
		public void WriteSecondaryValue(XmlMarkupParser parser, string xpath, BinaryBuffer result)
		{
			if (parser.HasXPathMatch(xpath)) {
				parser.ValidateXPath(xpath);
				result.SetString(parser.GetElementContent());
			}
		}
	}
}

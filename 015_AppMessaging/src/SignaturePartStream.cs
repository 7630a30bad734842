/*
 * Wraps a DigestStream and emits a two-part S/MIME signed body on demand. It produces the opening
 * boundary line, then the content bytes read through the source, then an smime.p7s part holding a
 * CMS SignedData built from the source's RawHash, then the closing boundary. SetFinalPart(true)
 * changes this: the stream drains the source without emitting it and returns only the signature
 * bytes, base64-encoded unless binary is set. The static helpers build the SignedData with one
 * SignerInfo per certificate holder, optional signed attributes, certificates and chain. They also
 * map digest codes to algorithm OIDs and hash names.
 */
using System;
namespace App.Messaging
{
internal sealed class SignaturePartStream:ByteStream
{
    private const int StateBoundary=0;
    private const int StateBody=1;
    private const int StateSignature=3;
    private const int StateDone=4;
    private const int StateSignatureOnly=5;
    private DigestStream source;
    private string boundary="";
    private int digestAlgorithm=0;
    private bool binary=false;
    private bool signedAttributes=false;
    private bool includeCertificates=false;
    private bool includeChain=true;
    private bool rawRsa=true;
    private bool wrapDigestInfo=false;
    private ObjectList certificates=new ObjectList();
    private bool usePss=false;
    /// <summary>
    /// Stores the signing options unchanged for Sign; certificates supplies one signer per holder.
    /// </summary>
    internal SignaturePartStream(DigestStream source,string boundary,bool binary,bool signedAttributes,bool includeCertificates,bool includeChain,int digestAlgorithm,ObjectList certificates,bool wrapDigestInfo,bool rawRsa,bool usePss):base()
    {
        this.source=source;
        // The stored boundary already has the leading "--" of a delimiter line, and the closing
        // line adds the trailing "--".
        this.boundary="--"+boundary;
        this.binary=binary;
        this.signedAttributes=signedAttributes;
        this.includeCertificates=includeCertificates;
        this.includeChain=includeChain;
        this.digestAlgorithm=digestAlgorithm;
        this.certificates=certificates;
        this.wrapDigestInfo=wrapDigestInfo;
        this.rawRsa=rawRsa;
        this.usePss=usePss;
    }
    private bool finalPart=false;
    /// <summary>
    /// Resets the state as well, so calling this after reading has begun restarts the sequence.
    /// </summary>
    public void SetFinalPart(bool value)
    {
        this.finalPart=value;
        if(finalPart)
        {
            this.state=StateSignatureOnly;
        }
        else
        {
            this.state=StateBoundary;
        }
    }
    private int state=StateBoundary;
    private int length=0;
    private byte[] buffer;
    private int position=0;
    public override int ReadByte()
    {
        if(this.position>=length)
        {
            this.Fill();
            // After the last part, Fill in StateDone matches no case and leaves length 0, which
            // ends the stream.
            if(length==0)
                return -1;
        }
        return this.buffer[this.position++];
    }
    public override int Read(byte[] data)
    {
        return this.Read(data,0,data.Length);
    }
    public override int Read(byte[] data,int offset,int count)
    {
        int read=0;
        while(read<count)
        {
            if(this.position>=length)
            {
                this.Fill();
            }
            if(length<=0)
                break;
            // Copies across as many Fill calls as needed: the boundary line, then body blocks,
            // then the signature part, until count is reached or the stream ends.
            int chunk=System.Math.Min(count-read,length-position);
            ArrayUtil.Copy(this.buffer,position,data,offset+read,chunk);
            read+=chunk;
            this.position+=chunk;
        }
        return read;
    }
    public override int Available()
    {
        // Adds the unread buffered bytes to the source's count. The signature part is not counted
        // until it has been built.
        int available=length-position+this.source.Available();
        if(available<=0)
            return 0;
        return available;
    }
    public override void Close()
    {
        this.source.Close();
    }
    private void Fill()
    {
        this.position=0;
        this.length=0;
        switch(state)
        {
            case StateBoundary:
                this.buffer=StringUtil2.GetLatin1Bytes(this.boundary+"\r\n");
                this.length=this.buffer.Length;
                this.state=StateBody;
                break;

            case StateBody:
                this.buffer=new byte[65536];
                // A read of zero or less means the content is exhausted. The signature part is
                // then built in this same Fill, so no empty buffer appears between them.
                this.length=this.source.Read(buffer);
                if(length>0)
                    break;
                state=StateSignature;
                this.WriteSignaturePart();
                break;

            case StateSignature:
                this.WriteSignaturePart();
                break;

            case StateSignatureOnly:
                byte[] chunk=new byte[65536];
                int read;
                // The content is read to the end and discarded before RawHash is taken.
                do
                {
                    read=this.source.Read(chunk);
                }
                while(read>0);
                chunk=this.source.RawHash();
                byte[] signature=this.Sign(chunk);
                this.buffer=binary?signature:StringUtil2.EncodeBase64(signature,0,signature.Length,true);
                length=this.buffer.Length;
                this.state=StateDone;
                break;

            default:
                break;
        }
    }
    private void WriteSignaturePart()
    {
        ByteBuffer4 part=new ByteBuffer4();
        // The CRLF before a boundary belongs to the delimiter, so this one separates the content
        // from the boundary line without becoming part of the content.
        part.Append(AuthenticatorSettings.CrLf);
        part.AppendString(boundary);
        part.Append(AuthenticatorSettings.CrLf);
        // The part headers and the blank line before the body are fixed text; only the transfer
        // encoding depends on binary.
        part.AppendString("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
        part.AppendString("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
        if(binary)
        {
            part.AppendString("Content-Transfer-Encoding: binary\r\n\r\n");
        }
        else
        {
            part.AppendString("Content-Transfer-Encoding: base64\r\n\r\n");
        }
        byte[] digest=null;
        // The hash is fetched only for a nonzero digestAlgorithm; otherwise null is passed to
        // Sign.
        if(digestAlgorithm!=0)
        {
            digest=source.RawHash();
        }
        byte[] signature=this.Sign(digest);
        // The signature is raw DER when binary is set, otherwise base64 text.
        part.Append(binary?signature:StringUtil2.EncodeBase64(signature,0,signature.Length,true));
        part.Append(AuthenticatorSettings.HeaderSeparator);
        part.AppendString(boundary+"--");
        part.Append(AuthenticatorSettings.CrLf);
        this.buffer=part.ToArray();
        length=this.buffer.Length;
        // Only one signature part is produced. The next Fill finds StateDone and ends the stream.
        this.state=StateDone;
    }
    public byte[] Sign(byte[] digest)
    {
        return SignaturePartStream.BuildSignedData(digest,this.certificates,this.digestAlgorithm,this.signedAttributes,this.includeCertificates,this.includeChain,this.wrapDigestInfo,this.rawRsa,this.usePss);
    }
    /// <summary>
    /// Every signer shares the same digest and digest algorithm, and the content type is data. A
    /// CodedException passes through as it is, and any other failure becomes CodedException 220
    /// with the underlying message.
    /// </summary>
    public static byte[] BuildSignedData(byte[] digest,ObjectList certificates,int digestAlgorithm,bool signedAttributes,bool includeCertificates,bool includeChain,bool wrapDigestInfo,bool rawRsa,bool usePss)
    {
        try
        {
            DigestAlgorithmIdentifier algorithm=SignaturePartStream.GetDigestAlgorithm(digestAlgorithm);
            Asn1SignedContent signedData=new Asn1SignedContent();
            signedData.P.D=1;
            signedData.L.AddChild(algorithm);
            signedData.e.ContentType.Value="1.2.840.113549.1.7.1";
            signedData.e.ExplicitContent.g=new EmptyParameters();
            signedData.e.ExplicitContent.r(false);
            signedData.ebf.r(includeCertificates);
            ExtendedCertificateChoicesSet certificateSet=new ExtendedCertificateChoicesSet();
            // Holders are parsed and signed in list order, so signer order matches the
            // certificates list.
            for(int index=0;index<certificates.Size();index++)
            {
                CertificateHolder holder=(CertificateHolder)certificates.Get(index);
                Certificate certificate=SignaturePartStream.ParseCertificate(holder);
                SignerInfo signer=SignaturePartStream.BuildSignerInfo(digest,algorithm,signedAttributes,certificate,holder,wrapDigestInfo,rawRsa,usePss);
                signedData.t.AddChild(signer);
                if(includeCertificates)
                {
                    SignaturePartStream.AddCertificates(certificateSet,holder,certificate,includeChain);
                }
            }
            if(includeCertificates)
            {
                // The collected set replaces the certificates field only when certificates were
                // requested.
                signedData.ebf=certificateSet;
            }
            EncapsulatedContent content=new EncapsulatedContent();
            // The SignedData is wrapped in an outer content info of type signedData before
            // encoding.
            content.ContentType.Value="1.2.840.113549.1.7.2";
            content.ExplicitContent.g=signedData;
            return content.p();
        }
        catch(Exception ex)
        {
            if(ex is CodedException)
            {
                throw (CodedException)ex;
            }
            throw new CodedException(220,"Unable to prepare signature: "+CodedException.GetMessage(ex));
        }
    }
    public static SignerInfo BuildSignerInfo(byte[] digest,DigestAlgorithmIdentifier algorithm,bool signedAttributes,Certificate certificate,CertificateHolder holder,bool wrapDigestInfo,bool rawRsa,bool usePss)
    {
        SignerInfo signer=new SignerInfo();
        byte[] signature;
        int saltLength;
        // When set, the content type (data), signing time (now) and message digest (the passed
        // digest) attributes are added. The hash of their encoding then replaces the digest as the
        // value that is signed.
        if(signedAttributes)
        {
            signer.r.r(true);
            Attribute2 contentType=new Attribute2();
            contentType.AttributeType.Value="1.2.840.113549.1.9.3";
            ObjectIdentifierElement dataType=new ObjectIdentifierElement();
            dataType.Value="1.2.840.113549.1.7.1";
            contentType.Values.AddChild(dataType);
            signer.r.AddChild(contentType);
            Attribute2 signingTime=new Attribute2();
            signingTime.AttributeType.Value="1.2.840.113549.1.9.5";
            UtcTimeElement time=new UtcTimeElement();
            time.UpdateTime();
            signingTime.Values.AddChild(time);
            signer.r.AddChild(signingTime);
            Attribute2 messageDigest=new Attribute2();
            messageDigest.AttributeType.Value="1.2.840.113549.1.9.4";
            OctetStringElement digestValue=new OctetStringElement();
            digestValue.w=digest;
            messageDigest.Values.AddChild(digestValue);
            signer.r.AddChild(messageDigest);
            byte[] encodedAttributes=signer.r.p();
            // CMS requires signed attributes to be hashed with the SET tag 49 (0x31) rather than
            // the implicit [0] tag they carry inside SignerInfo.
            encodedAttributes[0]=49;
            digest=SignaturePartStream.ComputeDigest(encodedAttributes,algorithm.AlgorithmOid.Value);
        }
        // saltLength stays -1 and is passed both to the signing call and to the PSS parameters.
        saltLength=-1;
        // With rawRsa and without PSS, signing is a direct PKCS#1 private-key operation on the
        // digest, which is first wrapped as a DigestInfo when wrapDigestInfo is set. Every other
        // case goes through CryptographyHelper with a key chosen by key type.
        if(rawRsa&&!usePss)
        {
            byte[] toSign=digest;
            if(wrapDigestInfo)
            {
                ContentWrapper digestInfo=new ContentWrapper();
                digestInfo.n.AlgorithmOid=algorithm.AlgorithmOid;
                digestInfo.o.w=digest;
                toSign=digestInfo.p();
            }
            signature=RsaPkcs1.EncryptWithPrivateKey(toSign,holder.GetRsaExponentBytes(),holder.GetRsaModulusBytes(),true);
        }
        else
        {
            object key=null;
            // Only key types 1 and 3 load a key. Type 3 is also passed as true to SignDataCore and
            // is labelled below with the EC public-key OID.
            if(holder.GetKeyType()==1)
            {
                key=KeyCodec.N(holder);
            }
            else if(holder.GetKeyType()==3)
            {
                key=KeyCodec.GetPublicKey(holder);
            }
            try
            {
                string hashName=Oids.GetHashNameFromOid(algorithm.AlgorithmOid.Value);
                signature=CryptographyHelper.SignDataCore(key,digest,hashName,usePss,hashName,saltLength,holder.GetKeyType()==3,wrapDigestInfo);
            }
            catch(CryptoException ex)
            {
                // Crypto failures become CodedException 220, with the inner exception kept.
                throw new CodedException(ex,220,"Unable to sign data");
            }
        }
        signer.f.D=1;
        signer.ebd.H=certificate.TbsCertificate.h;
        signer.ebd.H.y=certificate.TbsCertificate.h.y;
        signer.ebd.n=certificate.TbsCertificate.U;
        signer.ebd.n.t=certificate.TbsCertificate.U.w;
        signer.ebe=algorithm;
        // The signature algorithm is the EC public key for key type 3, RSASSA-PSS with parameters
        // built from the digest OID when usePss is set, and rsaEncryption otherwise.
        if(holder.GetKeyType()==3)
        {
            signer.e.AlgorithmOid.Value="1.2.840.10045.2.1";
        }
        else if(usePss)
        {
            signer.e.AlgorithmOid.Value="1.2.840.113549.1.1.10";
            RsaSsaPssParameters pssParameters=new RsaSsaPssParameters(algorithm.AlgorithmOid.Value,algorithm.AlgorithmOid.Value,saltLength);
            signer.e.Parameters=pssParameters;
        }
        else
        {
            signer.e.AlgorithmOid.Value="1.2.840.113549.1.1.1";
        }
        signer.x.w=signature;
        return signer;
    }
    /// <summary>
    /// Maps code 1 to SHA-1, 2 to MD5, 3 to SHA-224, 4 to SHA-256, 5 to SHA-384 and 6 to SHA-512,
    /// the same pairs ComputeDigest reverses. Any other code, including 0, throws CodedException
    /// 194.
    /// </summary>
    public static DigestAlgorithmIdentifier GetDigestAlgorithm(int digestAlgorithm)
    {
        DigestAlgorithmIdentifier algorithm=new DigestAlgorithmIdentifier();
        if(digestAlgorithm==1)
        {
            algorithm.AlgorithmOid.Value="1.3.14.3.2.26";
        }
        else if(digestAlgorithm==2)
        {
            algorithm.AlgorithmOid.Value="1.2.840.113549.2.5";
        }
        else if(digestAlgorithm==4)
        {
            algorithm.AlgorithmOid.Value="2.16.840.1.101.3.4.2.1";
        }
        else if(digestAlgorithm==5)
        {
            algorithm.AlgorithmOid.Value="2.16.840.1.101.3.4.2.2";
        }
        else if(digestAlgorithm==6)
        {
            algorithm.AlgorithmOid.Value="2.16.840.1.101.3.4.2.3";
        }
        else if(digestAlgorithm==3)
        {
            algorithm.AlgorithmOid.Value="2.16.840.1.101.3.4.2.4";
        }
        else
        {
            throw new CodedException(194,"Unrecognized hash algorithm.");
        }
        return algorithm;
    }
    /// <summary>
    /// Any parse failure is reported as CodedException 10280, naming the holder's issuer and hex
    /// serial number.
    /// </summary>
    public static Certificate ParseCertificate(CertificateHolder holder)
    {
        Certificate certificate=new Certificate();
        try
        {
            certificate.Encoded=holder.GetRawCertBytes();
            certificate.v(certificate.Encoded);
        }
        catch(Exception)
        {
            throw new CodedException(10280,"Unable to parse certificate.(Issuer="+holder.GetIssuerName()+", SerialNum="+holder.GetSerialNumberHex()+")");
        }
        return certificate;
    }
    public static void AddCertificates(ExtendedCertificateChoicesSet certificateSet,CertificateHolder holder,Certificate certificate,bool includeChain)
    {
        // The holder's own certificate is added first. The chain is then walked from index 1, so
        // chain[0] is not added.
        CertificateChoice choice=new CertificateChoice();
        choice.Certificate=certificate;
        certificateSet.AddChild(choice);
        CertificateHolder[] chain=includeChain?holder.GetChain():null;
        if(chain!=null)
        {
            for(int index=1;index<chain.Length;index++)
            {
                CertificateChoice chainChoice=new CertificateChoice();
                Certificate chainCertificate=SignaturePartStream.ParseCertificate(chain[index]);
                chainChoice.Certificate=chainCertificate;
                certificateSet.AddChild(chainChoice);
            }
        }
    }
    /// <summary>
    /// Called only for the signed-attributes digest. An OID outside the six that GetDigestAlgorithm
    /// produces throws CodedException 220, and hash failures are rewrapped as CodedException.
    /// </summary>
    private static byte[] ComputeDigest(byte[] data,string oid)
    {
        string hashName="";
        if(oid.Equals("1.2.840.113549.2.5"))
        {
            hashName="md5";
        }
        else if(oid.Equals("1.3.14.3.2.26"))
        {
            hashName="sha1";
        }
        else if(oid.Equals("2.16.840.1.101.3.4.2.1"))
        {
            hashName="sha-256";
        }
        else if(oid.Equals("2.16.840.1.101.3.4.2.2"))
        {
            hashName="sha-384";
        }
        else if(oid.Equals("2.16.840.1.101.3.4.2.3"))
        {
            hashName="sha-512";
        }
        else if(oid.Equals("2.16.840.1.101.3.4.2.4"))
        {
            hashName="sha-224";
        }
        else
        {
            throw new CodedException(220,"Unable to compute message digest.");
        }
        try
        {
            return HashEngine.ComputeHash(hashName,data);
        }
        catch(CryptoException ex)
        {
            throw new CodedException(ex);
        }
    }
}
}

/*
 * Models a one-pass signature packet: version, signature type, hash and public-key algorithms, an
 * eight-byte key id and a nested flag. The fields are cached through PgpPacket, so setters mark
 * the body dirty and getters parse on demand. Several members reuse inherited names for other
 * fields. Calls made inside PgpPacket still bind to the base members, because none of them is
 * virtual.
 */
namespace App.Messaging
{
   sealed class OnePassSignaturePacket : PgpPacket
   {
      /// <summary>
      /// ReadBody rejects any other version with code 108.
      /// </summary>
      private const int SupportedVersion = 3;

      private int version = SupportedVersion;
      private int signatureType = 0;
      private int publicKeyAlgorithm = 1;
      private int hashAlgorithm = 2;
      private bool nested = false;
      private ByteBuffer2 keyId = new ByteBuffer2();

      public OnePassSignaturePacket()
      {
         // base is needed here, because this class's own SetTag sets the signature type; the
         // packet tag is 4.
         base.SetTag(4);

         version = SupportedVersion;
         signatureType = 0;
         publicKeyAlgorithm = 1;
         hashAlgorithm = 2;
         nested = false;
      }

      /// <summary>
      /// Returns the version byte and hides the inherited bool IsSubpacket.
      /// </summary>
      public int IsSubpacket()
      {
         this.EnsureParsed();
         return version;
      }

      public int GetSignatureType()
      {
         this.EnsureParsed();
         return signatureType;
      }

      /// <summary>
      /// Sets the signature type, not the packet tag.
      /// </summary>
      public void SetTag(int value)
      {
         if (signatureType != value)
         {
            signatureType = value;
            this.MarkDirty();
         }
      }

      public int GetPublicKeyAlgorithm()
      {
         this.EnsureParsed();
         return publicKeyAlgorithm;
      }
      public void SetPublicKeyAlgorithm(int value)
      {
         if (publicKeyAlgorithm != value)
         {
            publicKeyAlgorithm = value;
            this.MarkDirty();
         }
      }

      /// <summary>
      /// GetTag returns the hash algorithm, and EnsureAvailable below sets it. ReadNumber and
      /// CopyBytes in PgpPacket still call the base bounds check.
      /// </summary>
      public int GetTag()
      {
         this.EnsureParsed();
         return hashAlgorithm;
      }
      public void EnsureAvailable(int value)
      {
         if (hashAlgorithm != value)
         {
            hashAlgorithm = value;
            this.MarkDirty();
         }
      }

      public byte[] GetKeyId()
      {
         this.EnsureParsed();
         return keyId.GetBuffer();
      }

      /// <summary>
      /// Rewrites only when the content differs. WriteBody later requires exactly 8 bytes.
      /// </summary>
      public void SetKeyId(byte[] id, int length)
      {
         if (!keyId.ContentEquals(id, length))
         {
            keyId.SetFromStart(id, length);
            this.MarkDirty();
         }
      }

      public bool IsNested()
      {
         this.EnsureParsed();
         return nested;
      }
      public void SetNested(bool value)
      {
         if (nested != value)
         {
            nested = value;
            this.MarkDirty();
         }
      }

      /// <summary>
      /// Field order is version, signature type, hash, public-key algorithm, key id, then the
      /// nested flag. An empty key id throws 114, and any other length than 8 throws 106 in
      /// WriteFixedBytes. The flag is stored inverted: nested true writes 0.
      /// </summary>
      protected internal override void WriteBody(ByteBuffer2 target)
      {
         PgpPacket.WriteNumber(target, version, 1);
         PgpPacket.WriteNumber(target, signatureType, 1);
         PgpPacket.WriteNumber(target, hashAlgorithm, 1);
         PgpPacket.WriteNumber(target, publicKeyAlgorithm, 1);

         if (keyId.CountBytes() <= 0)
         {
            throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
         }
         PgpPacket.WriteFixedBytes(target, keyId.GetBuffer(), keyId.CountBytes());
         PgpPacket.WriteNumber(target, nested ? 0 : 1, 1);
      }

      protected internal override void ReadBody()
      {
         version = this.ReadNumber(1);
         if (version != SupportedVersion)
         {
            throw new CodedException(108, "Unsupport version of One-Pass Signature Packet.");
         }

         signatureType = this.ReadNumber(1);
         hashAlgorithm = this.ReadNumber(1);
         publicKeyAlgorithm = this.ReadNumber(1);

         keyId.Reset();
         this.CopyEightBytes(keyId);

         // Mirrors the inverted write: a 0 byte means nested, and any other value means not
         // nested.
         nested = (this.ReadNumber(1) == 0);
      }

      public override string ToString()
      {
         base.ToString();

         summaryBuffer.AppendString("\r\n\tVersion: ");
         summaryBuffer.AppendNumber(IsSubpacket());
         summaryBuffer.AppendString("\r\n\tSignature Type: ");
         summaryBuffer.AppendNumber(GetSignatureType());
         summaryBuffer.AppendString(", ");
         summaryBuffer.AppendString(PgpHelper.GetSignatureTypeName(GetSignatureType()));
         summaryBuffer.AppendString("\r\n\tHash Algorithm: ");
         summaryBuffer.AppendString(PgpHelper.GetHashName(GetTag()));
         summaryBuffer.AppendString("\r\n\tPublic-key Algorithm: ");
         summaryBuffer.AppendString(PgpHelper.GetPublicKeyName(GetPublicKeyAlgorithm()));
         summaryBuffer.AppendString("\r\n\tKeyId: ");
         PgpHelper.AppendSaltString(GetKeyId(), 8, summaryBuffer);
         summaryBuffer.AppendString("\r\n\tNested: ");
         summaryBuffer.AppendString(IsNested() ? "True" : "False");

         return summaryBuffer.GetText();
      }
   }
}

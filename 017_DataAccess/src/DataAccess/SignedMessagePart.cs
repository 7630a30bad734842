using System;

namespace DataAccess
{
	/// <summary>
	/// An EdDSA key read from a PKCS #8 private key info (RFC 8410): the algorithm identifier gives
	/// the curve, the private key octets become Data and an optional [1] public key Payload.
	/// </summary>
	internal sealed class SignedMessagePart : MessagePart
	{
		public SignedMessagePart(byte[] data, string provider)
		{
			ByteBuffer4 parser = new ByteBuffer4(data);
			try
			{
				parser.ReadHeader();
				parser.ReadInteger();
			}
			catch (Exception)
			{
				throw new AppException(280, "Error decoding key: password was incorrect.");
			}
			// Stays -1 for an unknown identifier, which ModeSelector later rejects.
			int curve = -1;
			byte[] publicKey = null;
			byte[] privateKey = null;
			byte[] element = parser.ReadBytes();
			if ((parser.GetTag() & 16) == 16)
			{
				ByteBuffer4 algorithm = new ByteBuffer4(element);
				string oid = algorithm.ReadString();
				if (DescribeKind(3).Equals(oid))
				{
					curve = 3;
				}
				else if (DescribeKind(4).Equals(oid))
				{
					curve = 4;
				}
				element = parser.ReadBytes();
				privateKey = new ByteBuffer4(element).ReadBytes();
				// A primitive context-tagged [1] element (a BIT STRING) is the public key, kept
				// without its unused-bits octet; a later match replaces an earlier one.
				while (!parser.IsAtEnd())
				{
					element = parser.ReadBytes();
					if ((parser.GetTag() & 32) != 32 && (parser.GetTag() & 129) == 129)
					{
						publicKey = App.Messaging.CryptographyHelper.StripLeadingZero(element);
					}
				}
			}
			if (privateKey == null)
			{
				throw new AppException(280, "Unknown ASN.1 format for EdDSA key.");
			}
			Kind = curve;
			Payload = publicKey;
			Data = privateKey;
			Label = "";
			Open(provider);
		}
	}
}

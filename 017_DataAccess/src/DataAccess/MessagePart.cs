using System;

namespace DataAccess
{
	/// <summary>
	/// An EdDSA key (Version 4) of curve Kind (3 Ed25519, 4 Ed448, as ModeSelector takes them): the
	/// public key bytes Payload, the private key bytes Data and the name Label. The constructor
	/// builds the public (Footer) and private (Header) key from them at once, so a bad curve or an
	/// empty key throws from it.
	/// </summary>
	internal class MessagePart : SessionBase2
	{
		public int Kind;

		public byte[] Payload;

		public byte[] Data;

		public string Label;

		static MessagePart()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal MessagePart()
		{
		}

		public MessagePart(int kind, byte[] payload, byte[] data, string label, string provider)
		{
			Kind = kind;
			Payload = payload;
			Data = data;
			Label = label;
			Open(provider);
		}

		public void Open(string provider)
		{
			if (Payload == null && Data == null)
			{
				throw new AppException(280, "EdDsa key data contained no public or private values.");
			}
			// Set before the curve check, so Version is already 4 even if that check throws.
			base.Version = 4;
			ModeSelector curve = new ModeSelector(Kind);
			try
			{
				if (Payload != null)
				{
					Footer = new BinaryPayload(Payload, curve);
				}
				if (Data != null)
				{
					Header = new SegmentedPayload(Data, Payload, Label, curve);
				}
			}
			catch (Exception)
			{
				throw new AppException(280, "Could not validate EdDSA key data.");
			}
		}

		public override int GetLevel()
		{
			if (Footer != null)
			{
				return ((BinaryPayload)Footer).GetLength();
			}
			if (Header != null)
			{
				return ((SegmentedPayload)Header).GetLength();
			}
			return 0;
		}

		/// <summary>
		/// The object identifier of the curve: 1.3.101.112 for Ed25519 (3), 1.3.101.113 for Ed448
		/// (4); an unknown curve gives an empty text.
		/// </summary>
		public static string DescribeKind(int kind)
		{
			if (kind == 3)
			{
				return "1.3.101.112";
			}
			if (kind == 4)
			{
				return "1.3.101.113";
			}
			return "";
		}
	}
}

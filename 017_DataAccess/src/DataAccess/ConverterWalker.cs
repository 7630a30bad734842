using nsoftware.IPWorks;

namespace DataAccess
{
	/// <summary>
	/// Container message of type code 49 whose items must all be messages.
	/// </summary>
	internal sealed partial class ConverterWalker : ContainerBase
	{
		static ConverterWalker()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ConverterWalker()
		{
			this.Length = 49;
		}

		public override void WriteTo(ByteBuffer4 a)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			for (int num = 0; num < this.Items.CountItems(); num++)
			{
				// A non-message item aborts the whole write with error 222; nothing is appended to
				// the caller's buffer in that case.
				if (!(this.Items.GetValueAt(num) is MessageBase))
				{
					throw new AppException(222, StringResolver.DecodeString(3L, null, 994097617, 2));
				}
				((MessageBase)this.Items.GetValueAt(num)).WriteTo(buffer);
			}
			// Items are written first and then framed with this message's type code before copying
			// into the output.
			buffer.WrapAs(this.Length);
			a.Append(buffer.ToArray());
		}

		/// <summary>
		/// Every parsed child starts as a plain MessageBase.
		/// </summary>
		protected internal override MessageBase CreateChild()
		{
			return new MessageBase() as MessageBase;
		}

		internal sealed class EventsHolder
		{
			internal IEOAuthEvents Events;
		}
	}
}

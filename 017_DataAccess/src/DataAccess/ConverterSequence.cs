namespace DataAccess
{
	/// <summary>
	/// Composite message of type code 48 made of a branch followed by a nested message, parsed
	/// incrementally.
	/// </summary>
	internal sealed class ConverterSequence : MessageBase
	{
		internal ConverterBranch Primary = new ConverterBranch();

		internal MessageBase Secondary = new MessageBase();

		static ConverterSequence()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ConverterSequence()
		{
			this.Length = 48;
			// The nested part starts not ready, so it is only considered complete once its own
			// frame has been parsed.
			this.Secondary.SetReady(false);
		}

		/// <summary>
		/// Children are encoded into a scratch buffer first so the whole body can be wrapped before
		/// being appended to the caller's buffer.
		/// </summary>
		public override void WriteTo(ByteBuffer4 a)
		{
			object obj;
			obj = new ByteBuffer4();
			this.Primary.WriteTo((ByteBuffer4)obj);
			this.Secondary.WriteTo(obj as ByteBuffer4);
			((ByteBuffer4)obj).WrapSequence();
			a.Append(((ByteBuffer4)obj).ToArray());
		}

		/// <summary>
		/// Returns the offset reached; if a part is still incomplete it stops there so the next
		/// call resumes from the same part.
		/// </summary>
		protected internal override int ParseBody(byte[] a, int b)
		{
			b = this.Primary.ParseFrame(a, b);
			int result;
			if (!this.Primary.IsDone)
			{
				result = b;
			}
			else
			{
				b = this.Secondary.ParseFrame(a, b);
				if (this.Secondary.IsDone)
				{
					this.Secondary.SyncLength();
					// The trailing value is read only after both parts are done, keeping the wire
					// order branch, nested message, value.
					b = this.ReadEscapedValue(a, b);
					result = b;
				}
				else
				{
					result = b;
				}
			}
			return result;
		}

		internal static void PrepareCommand<T0>(T0 a, short b, short c) where T0 : System.Data.Common.DbCommand
		{
			int num = 0;
			int num2;
			do
			{
				if (((b ^ c) - 89 ^ num) == 0)
				{
					a.Prepare();
				}
				num++;
				num2 = c * c + c;
			}
			while (num2 % 2 != 0);
		}
	}
}

namespace DataAccess
{
	/// <summary>
	/// The DSA domain parameters as a record: a sequence of the three integers p (Primary), q
	/// (Secondary) and g (Tertiary).
	/// </summary>
	internal sealed class FileWriter : BufferReader
	{
		internal FixedReader Primary = new FixedReader();

		internal FixedReader Secondary = new FixedReader();

		internal FixedReader Tertiary = new FixedReader();

		public FileWriter()
		{
			base.Level = 48;
		}

		public override void Accept(ByteBuffer4 A_0)
		{
			ByteBuffer4 obj = new ByteBuffer4();
			Primary.Accept(obj);
			Secondary.Accept(obj);
			Tertiary.Accept(obj);
			obj.ႠႰ(base.Level);
			A_0.ႠႨ(obj.Serialize());
		}

		/// <summary>
		/// Reads the three integers in order; each is started only when the one before is done.
		/// </summary>
		protected internal override int ReadTail(byte[] A_0, int A_1)
		{
			A_1 = Primary.ReadValue(A_0, A_1);
			if (!Primary.IsDone)
			{
				return A_1;
			}
			A_1 = Secondary.ReadValue(A_0, A_1);
			if (!Secondary.IsDone)
			{
				return A_1;
			}
			A_1 = Tertiary.ReadValue(A_0, A_1);
			if (!Tertiary.IsDone)
			{
				return A_1;
			}
			return SkipBytes(A_0, A_1);
		}
	}
}

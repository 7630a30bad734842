/*
 * Declares delegate signatures and plain value types nested in the partial class oRG; every
 * delegate takes an object as its first argument, and the structs only hold public fields.
 */
namespace so190b
{
	internal partial class oRG
	{
		public delegate void uV(object p0, int p1, string p2, string p3, string p4, string p5);

		public delegate int uc(object p0, long p1, object p2, object p3);

		public delegate int hi(object p0, int p1);

		public delegate void ug(object p0, oRG.VK p1, int p2, string p3);

		public delegate void um(object p0, long p1, int p2);

		public delegate int hj(object p0);

		public struct uI
		{
			public oRG.VK V;

			public string O;
		}

		/// <summary>
		/// Copying a ud copies the byte[] reference, so copies share one array.
		/// </summary>
		public struct ud
		{
			public int U;

			public byte[] m;

			public long n;

			public uint d;

			public uint T;

			public ushort u;

			public ushort s;

			public ushort fiz;

			public ushort y;
		}

		public struct zb
		{
			public oRG.yI W;

			public int h;

			public string S;
		}
	}
}

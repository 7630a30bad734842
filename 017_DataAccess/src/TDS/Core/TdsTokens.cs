/*
 * Token and routing classes whose readonly fields are set once in their constructors, with each
 * token class passing its own fixed number to the TDS_Token base constructor.
 */
namespace TDS.Core
{
	public sealed class DoneProcToken : TDS_Token
	{
		public DoneProcToken(int status, int curCmd, long rowCount) : base(254)
		{
			Status = status;
			CurCmd = curCmd;
			DoneRowCount = rowCount;
		}

		public readonly int Status;

		public readonly int CurCmd;

		public readonly long DoneRowCount;

		internal static decimal Divide(decimal a, decimal b, int key1, int key2)
		{
			return decimal.Divide(a, b);
		}
	}

	public sealed class NbcRowToken : TDS_Token
	{
		/// <summary>
		/// The caller's arrays are kept by reference, not copied, so later changes to them show
		/// through NullBitMap and RowData.
		/// </summary>
		public NbcRowToken(bool[] nullBitMap, object[] row) : base(210)
		{
			NullBitMap = nullBitMap;
			RowData = row;
		}

		public readonly bool[] NullBitMap;

		public readonly object[] RowData;
	}

	public sealed class RoutingData
	{
		public RoutingData(byte Protocol, int ProtocolProperty, string AlternateServer)
		{
			this.Protocol = Protocol;
			this.ProtocolProperty = ProtocolProperty;
			this.AlternateServer = AlternateServer;
		}

		/// <summary>
		/// Protocol is left out of this text form.
		/// </summary>
		public override string ToString() => $"ProtocolProperty: {ProtocolProperty}, AlternateServer: {AlternateServer}";

		public readonly byte Protocol;

		public readonly int ProtocolProperty;

		public readonly string AlternateServer;
	}

	public sealed class RowToken : TDS_Token
	{
		/// <summary>
		/// The constructor is private, so Instance is the only RowToken; having no fields, one
		/// shared object serves for every use.
		/// </summary>
		private RowToken() : base(209)
		{
		}

		public static RowToken Instance = new RowToken();
	}
}

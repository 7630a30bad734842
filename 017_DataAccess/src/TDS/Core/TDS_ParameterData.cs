namespace TDS.Core
{
	/// <summary>
	/// One parameter of an RPC request: its name (empty when sent by position), status flags,
	/// type and value.
	/// </summary>
	public class TDS_ParameterData
	{
		public string ParamName;
		public byte Status;
		public TDS_TYPE_INFO TypeInfo;
		public object Value;
	}
}

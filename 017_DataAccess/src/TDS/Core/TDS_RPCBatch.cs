namespace TDS.Core
{
	/// <summary>
	/// An RPC request: the procedure, by name or by the id of a system procedure, its option
	/// flags and parameters.
	/// </summary>
	public class TDS_RPCBatch
	{
		private static readonly string[] ProcNames =
		{
			"sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
			"sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql",
			"sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare"
		};

		public TDS_ALL_HEADERS Headers;
		public string ProcName;
		public short ProcID;
		public short OptionFlags;
		public TDS_ParameterData[] Parameters;

		public bool GetOptionFlag_NoMetadata()
		{
			return (OptionFlags & TDSProtocol.RPC_OPTION_FLAG_NO_METADATA) != 0;
		}

		/// <summary>
		/// The name of a system procedure id (PROCID_SP_*), e.g. 10 gives sp_executesql.
		/// </summary>
		public static string GetProcName(short procId)
		{
			if (procId >= 1 && procId <= ProcNames.Length)
			{
				return ProcNames[procId - 1];
			}
			return string.Format("Unknown procedure id {0}", procId);
		}
	}
}

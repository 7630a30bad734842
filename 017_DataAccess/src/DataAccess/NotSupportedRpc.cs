/*
 * Answers an RPC the server does not handle: it builds an error from the procedure name for this
 * handler's code, reports it on the session and returns the writer given at construction.
 */
using System;

using EvdeFen.Sql;
using MelmeTro;  
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class NotSupportedRpc: TdsCommandHandler
	{
		public NotSupportedRpc(IDaemonHost rClient, short stType, TdsPacketWriter clt, IDaemonLogger logger): base(rClient, stType, logger)
		{
            writer = clt;
        }
        private TdsPacketWriter writer;

		static NotSupportedRpc()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] pd)
		{
            Object tmpStr = TDSErrors.GetErrNoSupport(TDS_RPCBatch.GetProcName(Code));
            ExecuteAndReport(tmpStr as string, Session, writer);
            return writer;
		}

		internal static bool ToBool(long param, int lItp, short usClp)
		{
			bool retFlag;
			// Converts param only when lItp XOR usClp is 11 (e.g. 3 and 8, where param 0 gives
			// false); every other pair returns true.
			switch ((lItp ^ usClp) - 11)
			{
				case 0:
					retFlag = Convert.ToBoolean(param);
					break;
                default:
					retFlag = true;
					break;
			}
			return retFlag;
		}
	}
}

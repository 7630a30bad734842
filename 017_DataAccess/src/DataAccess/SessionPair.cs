using System;

namespace DataAccess
{
	internal sealed class SessionPair : SqlNode
	{
		public SessionPair(BigNumber4 endpoint, RequestContext context)
		{
			bool flag = endpoint == null;
			if (flag)
			{
				throw new NullReferenceException(DaemonDataSourceFactory.ResolveName('Á', 8, 1485162740, typeof(HmacSigner)));
			}
			flag = context == null;
			if (flag)
			{
				throw new NullReferenceException(MelmeTro.Formatters.toitalic.Ⴃ(991496802, ',', 5));
			}
			this.endpoint = endpoint;
			this.context = context;
		}

		public BigNumber4 GetFirstEndpoint()
		{
			return this.endpoint as BigNumber4;
		}

		public RequestContext GetSecondConnection()
		{
			return this.context as RequestContext;
		}

		static SessionPair()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private BigNumber4 endpoint = null;

		private RequestContext context = null;

		internal sealed class PairState
		{
			internal PairState()
			{
			}

			internal int Length = default(int);

			internal MelmeTro.core.MIRORELByteBuffer Buffer = null;
		}
	}
}

using System;

namespace DataAccess
{
	internal sealed class EndpointWrapper : ICounter
	{
		public EndpointWrapper(BigNumber4 endpoint)
		{
			bool flag = endpoint == null;
			if (flag)
			{
				throw new NullReferenceException(MelmeTro.core.ConnectionOption.DecodeString(1, 1116059002, 5));
			}
			flag = endpoint.Signum() != 1;
			if (flag)
			{
				throw new ArgumentException(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u001F', 278944218));
			}
			this.endpoint = endpoint;
		}

		public int GetCount()
		{
			return this.endpoint.BitLength();
		}

		public BigNumber4 GetEndpoint()
		{
			return this.endpoint as BigNumber4;
		}

		public override bool Equals(object o)
		{
			bool result;
			if (TrailerFilter.MatchesCode<object, object>(null, o, '˰', 643))
			{
				result = false;
			}
			else if (TrailerFilter.MatchesCode<object, object>(this, o, '¬', 223))
			{
				result = true;
			}
			else if (TypeRouter.ResolveType<object>(o, 645, 697) != HmacAlgorithm.GetObjectType<object>(this, 901, 958))
			{
				result = false;
			}
			else
			{
				result = this.endpoint.Equals(((EndpointWrapper)o).endpoint);
			}
			return result;
		}

		public override int GetHashCode()
		{
			int result = TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.endpoint, 940, '\u0381');
			return result;
		}

		static EndpointWrapper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private BigNumber4 endpoint = null;
	}
}

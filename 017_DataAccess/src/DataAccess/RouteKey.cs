using System;
using System.ComponentModel;

namespace DataAccess
{
	internal sealed class RouteKey
	{
		public RouteKey(ICounter channel, BigNumber4 source, BigNumber4 target, byte[] payload)
		{
			bool flag = channel == null;
			if (flag)
			{
				throw new NullReferenceException(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEJSONEvents), 7, 1094139545));
			}
			flag = source == null;
			if (flag)
			{
				throw new NullReferenceException(ReturnValueCommand.DecodeTableEntry(1079431405, 4, 1, 8L));
			}
			flag = target == null;
			if (flag)
			{
				throw new NullReferenceException(ResponseParser.DecodeStringFromTable(3, 851933872, 'c'));
			}
			RouteKey.ValidateEndpoint(channel, source, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 5, 675222250));
			RouteKey.ValidateEndpoint(channel, target, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Û', 278944200));
			this.channel = channel;
			this.source = source;
			this.target = target;
			flag = payload != null;
			if (flag)
			{
				this.payload = ByteConverter.CopyBytes(payload);
			}
		}

		public ICounter GetChannelHandle()
		{
			return (ICounter)this.channel;
		}

		public BigNumber4 GetSourceEndpoint()
		{
			return this.source as BigNumber4;
		}

		public BigNumber4 GetTargetEndpoint()
		{
			return this.target as BigNumber4;
		}

		public byte[] GetPayloadCopy()
		{
			object obj;
			if (this.payload != null)
			{
				obj = ByteConverter.CopyBytes(this.payload);
			}
			else
			{
				obj = null;
			}
			return (byte[])obj;
		}

		public override bool Equals(object o)
		{
			bool result;
			if (TrailerFilter.MatchesCode<object, object>(null, o, '\u0099', 234))
			{
				result = false;
			}
			else if (TrailerFilter.MatchesCode<object, object>(this, o, 'ϴ', 903))
			{
				result = true;
			}
			else if (TypeRouter.ResolveType<object>(o, 314, 262) != HmacAlgorithm.GetObjectType<object>(this, 488, 467))
			{
				result = false;
			}
			else
			{
				RouteKey other = (RouteKey)o;
				if (!CbcCipher.ObjectsEqual<object, object>(this.channel, other.channel, 798, 820))
				{
					result = false;
				}
				else if (!CbcCipher.ObjectsEqual<object, object>(this.source, other.source, 415, 437))
				{
					result = false;
				}
				else if (!this.target.Equals(other.target))
				{
					result = false;
				}
				else
				{
					result = object.Equals(this.payload, other.payload);
				}
			}
			return result;
		}

		public override int GetHashCode()
		{
			bool flag = this.payload == null;
			int num = (TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.channel, 342, 'Ż') << 6) + (TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.source, 945, 'Μ') << 4) + (TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.target, 938, '·') << 2) + ((!flag) ? this.payload.Length : 0);
			return num;
		}

		private static void ValidateEndpoint(ICounter channel, BigNumber4 value, string name)
		{
			bool flag = channel is EndpointWrapper;
			if (flag)
			{
				BigNumber4 endpoint = ((EndpointWrapper)channel).GetEndpoint();
				bool flag2 = endpoint.CompareTo(value) != 1;
				if (flag2)
				{
					throw new ArgumentException(QueryPreparationStatement.ConcatenateValues<string, string>(name, StringResolver.DecodeString(15L, null, 994098432, 5), 626, 612));
				}
			}
			bool flag3 = value.Signum() < 0;
			if (flag3)
			{
				throw new ArgumentException(QueryPreparationStatement.ConcatenateValues<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991496830, '\u0019', 8), 781, 795));
			}
		}

		static RouteKey()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private ICounter channel = null;

		private BigNumber4 source = null;

		private BigNumber4 target = null;

		private byte[] payload = null;
	}
}

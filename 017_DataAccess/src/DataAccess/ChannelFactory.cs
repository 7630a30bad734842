using System;

namespace DataAccess
{
	internal sealed class ChannelFactory : SqlExpression2
	{
		internal ChannelFactory() : base(null)
		{
		}

		internal ChannelFactory(string text) : base(text)
		{
		}

		public override IKeyBlob Visit(SqlNode node)
		{
			bool flag = node is RequestHandler;
			if (flag)
			{
				return new ChannelFactory.RouteAdapter((RequestHandler)node);
			}
			throw new Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 5, 675245342));
		}

		public override IKeyEncoder Render(SqlNode node)
		{
			bool flag = node is SessionPair;
			if (flag)
			{
				return new ChannelFactory.SessionAdapter((SessionPair)node);
			}
			throw new Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 1, 675245338));
		}

		static ChannelFactory()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private sealed class RouteAdapter : ICompositeReader, IKeyBlob, IBytesProvider, IChildProvider
		{
			internal RouteAdapter(RequestHandler handler)
			{
				this.context = null;
				object obj = null;
				this.state = new SectionReader.SectionState();
				this.state.pair = (ConnectionPair2)obj;
				this.context = handler.GetContext();
				object obj2 = handler.GetPair();
				this.state.pair = (obj2 as ConnectionPair2);
			}

			public RequestContext GetChildren()
			{
				return this.context as RequestContext;
			}

			public ConnectionPair2 GetCompositeReader()
			{
				return this.state.pair as ConnectionPair2;
			}

			public byte[] GetBytes()
			{
				ByteBuffer4 buffer = new ByteBuffer4();
				buffer.WriteObjectIdentifier(ReturnValueCommand.DecodeTableEntry(1079439699, 1, 0, 0L));
				int difference = CertificateHandler.ComputeDifference(this.context);
				buffer.WriteObjectIdentifier(CngSignatureKey.GetAlgorithmName(difference));
				object obj = buffer.ToArray();
				buffer = new ByteBuffer4();
				buffer.WriteTagged(obj as byte[], 48);
				buffer.WriteTagged(CertificateHandler.Combine(this.state.pair.GetLeft().ToByteArray(), this.state.pair.GetRight().ToByteArray(), difference), 3);
				buffer.StartSequence();
				object obj2 = buffer.ToArray();
				return obj2 as byte[];
			}

			public override int GetHashCode()
			{
				bool flag = this.context == null;
				int result;
				if (flag)
				{
					result = 0;
				}
				else
				{
					result = (TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.context, 534, 'Ȼ') << ((5 + TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.state.pair, 22, ';') & 31) & 31));
				}
				return result;
			}

			public override bool Equals(object other)
			{
				bool result;
				if (TrailerFilter.MatchesCode<object, object>(null, other, 'ΐ', 995))
				{
					result = false;
				}
				else if (TrailerFilter.MatchesCode<object, object>(this, other, 'ȩ', 602))
				{
					result = true;
				}
				else if (TypeRouter.ResolveType<object>(other, 110, 82) != HmacAlgorithm.GetObjectType<object>(this, 227, 216))
				{
					result = false;
				}
				else
				{
					ICompositeReader reader = (ICompositeReader)other;
					if (!CbcCipher.ObjectsEqual<object, object>(reader.GetChildren(), this.context, 1018, 976))
					{
						result = false;
					}
					else
					{
						result = reader.GetCompositeReader().Equals(this.state.pair);
					}
				}
				return result;
			}

			static RouteAdapter()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			private RequestContext context;

			private SectionReader.SectionState state;
		}

		private sealed class SessionAdapter : ICompositeExtended, IKeyEncoder, IBytesProvider, IChildProvider
		{
			internal SessionAdapter(SessionPair pair)
			{
				this.values = new DsaKeyDecoder.ValueHolder();
				object obj = null;
				this.values.Parameter = (RequestContext)obj;
				obj = null;
				this.values.BigValue = (obj as BigNumber4);
				obj = pair.GetSecondConnection();
				this.values.Parameter = (RequestContext)obj;
				obj = pair.GetFirstEndpoint();
				this.values.BigValue = (BigNumber4)obj;
			}

			public RequestContext GetChildren()
			{
				return this.values.Parameter as RequestContext;
			}

			public BigNumber4 GetCompositeExt()
			{
				return this.values.BigValue as BigNumber4;
			}

			public byte[] GetBytes()
			{
				return null;
			}

			public override int GetHashCode()
			{
				int num = (TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.values.Parameter, 0, '-') << 5 + TDS.Core.TDS_SspiToken.GetHashCodeOf<object>(this.values.BigValue, 791, '̺'));
				return num;
			}

			public override bool Equals(object other)
			{
				bool result;
				if (TrailerFilter.MatchesCode<object, object>(null, other, '̿', 844))
				{
					result = false;
				}
				else if (TrailerFilter.MatchesCode<object, object>(this, other, 'ɭ', 542))
				{
					result = true;
				}
				else if (TypeRouter.ResolveType<object>(other, 868, 856) != HmacAlgorithm.GetObjectType<object>(this, 831, 772))
				{
					result = false;
				}
				else
				{
					ICompositeExtended extended = (ICompositeExtended)other;
					if (!CbcCipher.ObjectsEqual<object, object>(extended.GetChildren(), this.values.Parameter, 725, 767))
					{
						result = false;
					}
					else
					{
						result = extended.GetCompositeExt().Equals(this.values.BigValue);
					}
				}
				return result;
			}

			static SessionAdapter()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			private DsaKeyDecoder.ValueHolder values;
		}
	}
}

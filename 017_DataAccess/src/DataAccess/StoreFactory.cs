using System;

namespace DataAccess {
    internal sealed class StoreFactory : SqlExpression2 {
        internal StoreFactory() : base(null) { }

        internal StoreFactory(string basePath) : base(basePath) { }

        static StoreFactory() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Accepts only TimeRangeNode input and yields the public key layout; any other node type
        /// throws.
        /// </summary>
        public override IKeyBlob Visit(SqlNode tableInfo) {
            if (!(tableInfo is TimeRangeNode))
                throw new Exception(nsoftware.IPWorks.ECertMgr.DecodeString(2, 4, 675222196));
            return new SegmentWriter((TimeRangeNode) tableInfo);
        }

        /// <summary>
        /// Accepts only SlotRangeNode input and yields the private key layout.
        /// </summary>
        public override IKeyEncoder Render(SqlNode tableInfo) {
            if (!(tableInfo is SlotRangeNode))
                throw new Exception(nsoftware.IPWorks.ECertMgr.DecodeString(13, 0, 675222192));
            return new TokenWriter((SlotRangeNode) tableInfo);
        }

        /// <summary>
        /// Holds the three shared parameters in fixed order; writers and Equals rely on that order.
        /// </summary>
        internal sealed class StoreNode : INodeCollection {
            private BigNumber4 nodeA;
            private BigNumber4 nodeB;
            private BigNumber4 nodeC;

            internal StoreNode(BigNumber4 first, BigNumber4 second, BigNumber4 third) {
                nodeA = null;
                nodeB = null;
                nodeC = null;
                nodeA = first;
                nodeB = second;
                nodeC = third;
            }

            static StoreNode() {
                QueryNormalizer2.RegisterResourceResolver();
            }

            public BigNumber4 GetNodeA() {
                return nodeA;
            }

            public BigNumber4 GetNodeB() {
                return nodeB;
            }

            public BigNumber4 GetNodeC() {
                return nodeC;
            }
        }

        internal sealed class SegmentWriter : ICompositeWriter, IParentProvider, IKeyBlob, IBytesProvider {
            private BigNumber4 start = null;
            private INodeCollection nodes = null;

            /// <summary>
            /// The range's start becomes the key value; end, minimum and maximum become the shared
            /// parameters.
            /// </summary>
            internal SegmentWriter(TimeRangeNode range) {
                start = range.GetStart();
                nodes = new StoreNode(range.GetEnd(), range.GetMinimum(), range.GetMaximum());
            }

            static SegmentWriter() {
                QueryNormalizer2.RegisterResourceResolver();
            }

            public BigNumber4 GetCompositeWriter() {
                return start;
            }

            public INodeCollection GetParent() {
                return nodes;
            }

            public byte[] GetBytes() {
                var ms = new ByteBuffer4();
                // Writes the three shared parameters in order as INTEGER elements (tag 2); the
                // nodes must be read A, B, C, because the reader expects that sequence.
                ms.WriteTagged(nodes.GetNodeA().ToByteArray(), 2);
                ms.WriteTagged(nodes.GetNodeB().ToByteArray(), 2);
                ms.WriteTagged(nodes.GetNodeC().ToByteArray(), 2);
                var parameters = (byte[]) ms.ToArray();

                ms = new ByteBuffer4();
                ms.WriteObjectIdentifier(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'P', 278923186));
                // Tag 48 wraps the identifier text and the parameter integers in one SEQUENCE,
                // giving the algorithm block shared by the public and private layouts.
                ms.WriteTagged(parameters, 48);
                var algorithm = (byte[]) ms.ToArray();

                ms = new ByteBuffer4();
                ms.WriteTagged(start.ToByteArray(), 2);
                var content = (byte[]) ms.ToArray();

                // The public value goes inside a BIT STRING, whose first content byte counts
                // unused bits; it is zero because the payload is whole bytes.
                var buffer = new byte[content.Length + 1];
                Array.Copy(content, 0, buffer, 1, content.Length);

                buffer[0] = 0;
                ms = new ByteBuffer4();
                ms.WriteTagged(algorithm, 48);
                // Tag 3 marks the BIT STRING that holds the padded integer; writing content
                // directly without the leading zero byte would shift every bit.
                ms.WriteTagged(buffer, 3);
                // Runs after the last write so the outer payload comes out as one complete
                // structure; calling it earlier would leave later writes outside it.
                ms.StartSequence();

                return (byte[]) ms.ToArray();
            }

            public override bool Equals(object obj) {
                if (!(obj is ICompositeWriter))
                    return false;
                var temp = (ICompositeWriter) obj;
                // Any object passing the interface check must return an INodeCollection from
                // GetParent, otherwise otherNodes is null and the next line throws.
                var otherNodes = temp.GetParent() as INodeCollection;
                // The shared parameters are compared by reference, so two keys with equal but
                // separately built parameters never match; only the key value is compared by
                // value.
                if (!ReferenceEquals(otherNodes.GetNodeA(), nodes.GetNodeA()))
                    return false;
                if (!ReferenceEquals(otherNodes.GetNodeB(), nodes.GetNodeB()))
                    return false;
                if (!ReferenceEquals(otherNodes.GetNodeC(), nodes.GetNodeC()))
                    return false;
                return temp.GetCompositeWriter().Equals(start);
            }

            /// <summary>
            /// Uses the base hash, so equal instances can hash differently; these writers should
            /// not be used as dictionary keys.
            /// </summary>
            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }

        private sealed class TokenWriter : IComposite, IParentProvider, IKeyEncoder, IBytesProvider {
            private BigNumber4 start;
            private INodeCollection nodes;

            internal TokenWriter(SlotRangeNode range) {
                start = null;
                nodes = null;
                start = range.GetStart();
                nodes = new StoreNode(range.GetEnd(), range.GetMinimum(), range.GetMaximum());
            }

            static TokenWriter() {
                QueryNormalizer2.RegisterResourceResolver();
            }

            public BigNumber4 GetComposite() {
                return start;
            }

            public INodeCollection GetParent() {
                return nodes;
            }

            public byte[] GetBytes() {
                var ms = new ByteBuffer4();
                ms.WriteTagged(nodes.GetNodeA().ToByteArray(), 2);
                ms.WriteTagged(nodes.GetNodeB().ToByteArray(), 2);
                ms.WriteTagged(nodes.GetNodeC().ToByteArray(), 2);
                var parameters = (byte[]) ms.ToArray();

                ms = new ByteBuffer4();
                ms.WriteObjectIdentifier(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'g', 278923190));
                ms.WriteTagged(parameters, 48);
                var algorithm = (byte[]) ms.ToArray();

                ms = new ByteBuffer4();
                ms.WriteTagged(start.ToByteArray(), 2);
                var content = (byte[]) ms.ToArray();

                ms = new ByteBuffer4();
                // The leading integer zero is the version field of the private key layout and must
                // come before the algorithm block.
                ms.WriteInteger(0);
                ms.WriteTagged(algorithm, 48);
                // Tag 4 puts the encoded private integer in an OCTET STRING, so this layout needs
                // no unused-bits byte, unlike the public one.
                ms.WriteTagged(content, 4);
                ms.StartSequence();

                return (byte[]) ms.ToArray();
            }

            public override bool Equals(object obj) {
                if (!(obj is IComposite))
                    return false;
                var temp = (IComposite) obj;
                var otherNodes = temp.GetParent() as INodeCollection;
                if (!ReferenceEquals(otherNodes.GetNodeA(), nodes.GetNodeA()))
                    return false;
                if (!ReferenceEquals(otherNodes.GetNodeB(), nodes.GetNodeB()))
                    return false;
                if (!ReferenceEquals(otherNodes.GetNodeC(), nodes.GetNodeC()))
                    return false;
                return temp.GetComposite().Equals(start);
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }
    }

    internal sealed class ConnectionPair2 {
        public static readonly ConnectionPair2 Empty;
        private BigNumber4 left;
        private BigNumber4 right;

        static ConnectionPair2() {
            QueryNormalizer2.RegisterResourceResolver();
            Empty = new ConnectionPair2();
        }

        private ConnectionPair2() {
            left = null;
            right = null;
        }

        /// <summary>
        /// Both values are required; only the private constructor, used for Empty, leaves them
        /// null.
        /// </summary>
        public ConnectionPair2(BigNumber4 cnf2, BigNumber4 colNum) {
            left = null;
            right = null;
            if (!(cnf2 != null && colNum != null))
                throw new NullReferenceException(DaemonDataSourceFactory.ResolveName('7', 4, 1485162665, typeof(MelmeTro.Formatters.readablesize)));
            left = cnf2;
            right = colNum;
        }

        public BigNumber4 GetLeft() {
            return left;
        }

        public BigNumber4 GetRight() {
            return right;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Empty is never equal to another instance, even one that also holds null members,
            // which keeps the null fields below from being dereferenced.
            if (ReferenceEquals(this, Empty))
                return false;
            if (obj.GetType() != GetType())
                return false;
            if (!ReferenceEquals(left, ((ConnectionPair2) obj).left))
                return false;
            // The first value is matched by reference and the second by value, so pairs built from
            // copies of the first value differ.
            return right.Equals(((ConnectionPair2) obj).right);
        }

        public override int GetHashCode() {
            var hash = 0;
            if (!ReferenceEquals(this, Empty))
                hash = left.GetHashCode() << 5 + right.GetHashCode();
            return hash;
        }
    }

    internal sealed class RequestContext {
        private RouteKey source;
        private ConnectionPair2 pair;
        private PackageEntry.EntryHeader header;

        static RequestContext() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public RequestContext(RouteKey h, ConnectionPair2 cnf2, BigNumber4 colNum, int columnLength) {
            source = null;
            pair = null;
            // header is a struct field, so its members are set directly; on any thrown check below
            // they stay null and zero.
            header.Descriptor = null;
            header.Length = 0;
            if (h == null)
                throw new NullReferenceException(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u00AD', 278944249));
            if (cnf2 == null)
                throw new NullReferenceException(TDS.Core.TDS_Token.DecodeCachedString(typeof(AesDecryptor), 1, 1094139619));
            if (colNum == null)
                throw new NullReferenceException(MelmeTro.core.ConnectionOption.DecodeString(12, 1116058969, 6));
            // The key value must be strictly positive; zero and negative values are rejected
            // before any field is set.
            if (colNum.GetSign() != 1)
                throw new ArgumentException(MelmeTro.core.ConnectionOption.DecodeString(columnLength, 1116058944, 3));
            // The length must be at least 1, checked after the sign so a bad value is reported
            // first.
            if (columnLength <= 0)
                throw new ArgumentException(ReturnValueCommand.DecodeTableEntry(1079431422, 22, 6, 5L));
            source = h;
            pair = cnf2;
            header.Descriptor = colNum;
            header.Length = columnLength;
        }

        public RouteKey GetSource() {
            return source;
        }

        public ConnectionPair2 GetPair() {
            return pair;
        }

        public BigNumber4 GetTarget() {
            return header.Descriptor;
        }
    }

    internal sealed class RequestHandler : SqlNode {
        private ConnectionPair2 pair = null;
        private RequestContext context = null;

        static RequestHandler() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public RequestHandler(ConnectionPair2 cnf2, RequestContext h) {
            if (cnf2 == null)
                throw new NullReferenceException(DaemonDataSourceFactory.ResolveName('Æ', 3, 1485162635, typeof(Community.CsharpSqlite.Sqlite3.sAggs)));
            if (h == null)
                throw new NullReferenceException(MelmeTro.Formatters.toitalic.DecodeString(991496815, 'G', 8));
            // The shared Empty pair is refused here, so every handler holds a pair with both
            // values present.
            if (ReferenceEquals(cnf2, ConnectionPair2.Empty))
                throw new ArgumentException(ResponseParser.DecodeStringFromTable(3, 851933870, 'Ú'));

            pair = cnf2;
            context = h;
        }

        public ConnectionPair2 GetPair() {
            return pair;
        }

        public RequestContext GetContext() {
            return context;
        }

        internal sealed class ColumnHolder {
            internal EvdeFen.Sql.ColumnInfo[] ColumnInfos;
            internal int[] Ordinals;

            internal ColumnHolder() {
            }
        }
    }

}

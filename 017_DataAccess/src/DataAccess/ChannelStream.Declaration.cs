namespace DataAccess{
	internal abstract partial class ChannelStream : ProtocolSession2{
	}
}

namespace DataAccess
{
    internal sealed class IntRecord : MessageBase2
    {
        public void SetState(int value)
        {
            IntRecord record = this;
            int newValue = value;
            record.state.Value = newValue;
        }
        private NetworkUtilities.ParseState state;
        
        public int GetState()
        {
            IntRecord record = this;
            int current = record.state.Value;
            int result = current;
            return result;
        }
        
        public override byte[] Serialize()
        {
            BinaryBuffer buffer = new BinaryBuffer();
            buffer.WriteInt32(this.state.Value);
            this.SetType(8);
            this.SetData(buffer.ToArray());
            return base.Serialize();
        }
        
        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            BinaryBuffer buffer = new BinaryBuffer(base.GetData());
            IntRecord record = this;
            int value = buffer.ReadInt32();
            record.state.Value = value;
        }
        
        public IntRecord()
        {
            int initial = 0;
            this.state.Value = initial;
        }
        
    } // class IntRecord

    internal sealed partial class BufferedRecord : MessageBase2
    {
        
        private ChannelSession channel;
        private KeyedHashVariantB.VectorState vectorState;
        
        public MelmeTro.core.j2cs.JavaVector GetVector()
        {
            return (MelmeTro.core.j2cs.JavaVector)vectorState.Vector;
        }
        
        public bool IsFlagSet()
        {
            return (this.GetFlags() & 4) == 4;
        }
        
        public BufferedRecord(ChannelSession session)
        {
            this.vectorState = new KeyedHashVariantB.VectorState() {
                Data = null,
                Vector = new MelmeTro.core.j2cs.JavaVector(),
            };
            this.channel = null;
            this.channel = session;
        }
        
        public override byte[] Serialize()
        {
            BinaryBuffer buffer = new BinaryBuffer();
            buffer.WriteAll(this.vectorState.Data);
            this.SetType(9);
            this.SetData(buffer.ToArray());
            return base.Serialize();
        }
        
        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            BinaryBuffer buffer = new BinaryBuffer(this.GetData());
            this.vectorState.Data = buffer.ReadRest();
            this.vectorState.Vector = EncodedMessage.DecodeItems(this.vectorState.Data, 0, this.GetDataLength(), this.channel.Notifier) as MelmeTro.core.j2cs.JavaVector;
        }
        

    } // class BufferedRecord

}

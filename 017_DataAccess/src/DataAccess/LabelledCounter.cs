using System;

namespace DataAccess {
    /// <summary>
    /// Message record with a one-byte mode followed by a single string that runs to the end of the
    /// written record.
    /// </summary>
    sealed class LabelledCounter : Envelope2
    {
        private int mode;
        private PageHandle.StateHolder holder;

        public LabelledCounter()
        {
            holder = new PageHandle.StateHolder();
            holder.Context = new ByteBuffer6();
            Activate(29, false);
            mode = 0;
        }

        public new int GetMode()
        {
            Process();
            return mode;
        }

        public new void EnsureAvailable(int value)
        {
            // Only a real change updates the mode and flags the record as changed.
            if (!mode.Equals(value))
            {
                mode = value;
                base.BeginRead();
            }
        }

        public void SetName(System.String value)
        {
            // The text is compared first so that assigning the same name does not flag a change.
            if (!holder.Context.EqualsText(value))
            {
                holder.Context.SetText(value);
                base.BeginRead();
            }
        }

        public new System.String BeginRead()
        {
            Process();
            System.Object text = holder.Context.GetText();
            System.String result = text as System.String;
            return result;
        }

        protected internal override void OnBufferReady(ByteBuffer6 buffer)
        {
            // The string is written last because OnStart reads it with no length limit, to the end
            // of the data.
            Envelope2.WriteInt(buffer, mode, 1);
            Envelope2.WriteString(buffer, holder.Context.GetText());
        }

        protected internal override void OnStart()
        {
            mode = ReadValue(1);
            holder.Context.Clear();
            // Passing -1 reads all remaining data into the context.
            ReadInto(holder.Context, -1);
        }

        public override System.String ToString()
        {
            base.ToString();
            Output.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(11, 5, 675239071));
            Output.AppendNumber(GetMode());
            Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313831, 29, 2, 5L));
            Output.AppendText(BeginRead());
            System.String result = Output.GetText();
            return result;
        }

        static LabelledCounter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

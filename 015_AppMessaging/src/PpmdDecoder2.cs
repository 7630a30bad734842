/*
 * Runs decoding steps for an engine built on PpmdModel2. The first step reads a 16-bit header,
 * checks the model order and allocation size, and creates the model with the memory limit. Each
 * later step hands the inherited bitReader and window to model.N. Because progress is kept in
 * state, a step that runs out of input returns false and is retried. OnEndedEarly switches to
 * StateReset, whose step calls model.B and model.N once more and ends in state 7.
 */
using System;

namespace App.Messaging
{
    internal sealed class PpmdDecoder2 : DeflateInflateEngine
    {
        protected internal const int StateInit = 0;
        protected internal const int StateModel = 1;
        protected internal const int StateDecode = 2;
        protected internal const int MaxOrder = 16;
        protected internal const int ModelFlags = 1;
        protected internal const int MaxAllocation = 256;
        protected internal const int StateReset = 14;
        private long memoryLimit;
        private PpmdModel2 model;
        public PpmdDecoder2(long memory)
        {
            this.memoryLimit = memory;
        }
        protected internal override bool DecodeStep()
        {
            try
            {
                switch (state)
                {
                    case StateInit:
                        // Header 0x0A5 gives order 5 + 1 = 6 and allocation 10 + 1 = 11, and the
                        // top four bits are ignored. A failed read throws 130, which becomes false
                        // with no bits consumed, so the next call rereads the header.
                        int header = bitReader.ReadBits(MaxOrder);
                        if (header == -1)
                        {
                            throw new MailException(130, "Out of input.");
                        }
                        int order = (header & 15) + 1;
                        int allocation = (header >> 4 & 255) + 1;
                        // A low nibble of 0 gives order 1, which is rejected.
                        if (order < 2 || order > MaxOrder)
                        {
                            throw new MailException(101, "Bad model order.");
                        }
                        if (allocation < 1 || allocation > MaxAllocation)
                        {
                            throw new MailException(101, "Bad allocation size.");
                        }
                        model = new PpmdModel2(order, allocation);
                        if (!model.x(this.memoryLimit - 2))
                        {
                            throw new MailException(153, "Memory allocation for PPMd failed!");
                        }
                        state = StateModel;
                        break;
                    case StateModel:
                        break;
                    case StateReset:
                        model.B(0);
                        model.N(bitReader, base.window);
                        state = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new MailException(199, "End of case statement!");
                }
                // A model result of 1 ends decoding and returns true. Results 0, 2 and any other
                // value return false and leave state unchanged.
                switch (model.N(bitReader, base.window))
                {
                    case 2:
                        return false;
                    case 0:
                        return false;
                    case 1:
                        state = 7;
                        return true;
                    default:
                        return false;
                }
            }
            catch (MailException ex)
            {
                // Code 130 returns false; any other exception type becomes MailException 101.
                if (ex.ErrorCodeValue() == 130)
                {
                    return false;
                }
                throw ex;
            }
            catch (System.Exception)
            {
                throw new MailException(101, "Error decoding compressed data.");
            }
        }
        public override void OnEndedEarly()
        {
            state = StateReset;
        }
    }
}

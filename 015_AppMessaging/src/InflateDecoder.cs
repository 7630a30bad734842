/*
 * Runs decoding steps for an engine whose output comes from a FileBackedStream. That stream is
 * built over a BitStreamReader wrapping the inherited bitReader and the owning InflateStream. The
 * first step waits for at least one input byte and sets up this chain. Later steps write bytes
 * read from it into the inherited window until the window is full or the source ends. State 7
 * marks the end, and OnEndedEarly sets StateReset, which the next step turns into state 7.
 */
using System;

namespace App.Messaging
{
    internal sealed class InflateDecoder : DeflateInflateEngine
    {
        private FileBackedStream source;
        private InflateStream owner;
        private BitStreamReader bitStream;
        protected internal const int StateRun = 1;
        protected internal const int StateReset = 14;
        public InflateDecoder()
        {
        }
        /// <summary>
        /// Returns true only on the step that enters state 7. A MailException with code 130 returns
        /// false, and any other exception type becomes MailException 104.
        /// </summary>
        protected internal override bool DecodeStep()
        {
            try
            {
                switch (base.state)
                {
                    case 0:
                        if (bitReader.GetRemainingBytes() < 1)
                        {
                            return false;
                        }
                        // SetOwner must have run before this step, because owner is passed into
                        // the reader here; InflateStream's constructor calls it.
                        bitStream = new BitStreamReader(bitReader, owner);
                        source = new FileBackedStream(bitStream);
                        source.Restart();
                        base.state = StateRun;
                        break;
                    case StateRun:
                        break;
                    case StateReset:
                        base.state = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new MailException(199, "End of case statement!");
                }
                while (window.GetFreeSpace() > 0)
                {
                    int value = source.ReadByte();
                    if (value == -1)
                    {
                        base.state = 7;
                        return true;
                    }
                    window.WriteByte(value);
                }
                return false;
            }
            catch (MailException ex)
            {
                if (ex.ErrorCodeValue() == 130)
                {
                    return false;
                }
                throw ex;
            }
            catch (System.Exception)
            {
                throw new MailException(104, "Error decoding compressed data.");
            }
        }
        public override void OnEndedEarly()
        {
            base.state = StateReset;
        }
        public void SetOwner(InflateStream stream)
        {
            owner = stream;
        }
    }
}

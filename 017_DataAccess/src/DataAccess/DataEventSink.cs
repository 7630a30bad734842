/*
 * Parses and writes one byte-payload element, either collecting the payload into Buffer or passing
 * it straight to DataEvents.FireData when a listener is set. ParseBody picks one of three ways to
 * read, based on the state flags: a loop over chunks when IsFinal is set, a single read of the
 * whole payload (or of nested segments when flag bit 32 is set), and gradual streaming when
 * IsPending is already set. WriteTo uses the base encoding when Buffer has bytes, and otherwise
 * writes an empty header.
 */
namespace DataAccess {
    using System;

    using nsoftware.core;

    internal sealed class DataEventSink : EncoderHolder {

        /// <summary>
        /// When this is null, every parsed payload is appended to Buffer instead of being passed to
        /// a listener.
        /// </summary>
        internal IDataEvents DataEvents = null;
        /// <summary>
        /// Counts the bytes already passed to DataEvents in pending mode, so that later calls know
        /// how much of Count is still owed.
        /// </summary>
        internal int EmittedBytes = 0;

        public DataEventSink() {
            base.Length = 4;
        }

        public DataEventSink(IDataEvents de) {
            base.Length = 4;
            DataEvents = de;
            EmittedBytes = 0;
        }

        public override void WriteTo(ByteBuffer4 a0) {

            ByteBuffer4 asp = default(ByteBuffer4);

            // An empty Buffer is written as an empty wrapper that is not final and has bit 32 set,
            // the same bit that ParseBody tests for segmented input.
            if(Buffer.Length != 0) {
                base.WriteTo(a0);
            } else {
                asp = new ByteBuffer4();
                asp.SetFinal(false);
                asp.WrapAs(Length | 32);
                a0.Append(asp.ToArray());
            }
        }

        protected internal override int ParseBody(byte[] data, int offset) {
            byte[] listener = null;
            int dataStart = 0;
            int end = 0;
            int read = 0;

            if(IsFinal) {
                // Each pass reads one chunk header and consumes one chunk of Count bytes.
                while(!IsDone) {
                    IsPending = false;
                    dataStart = ReadLength(data, offset);
                    IsFinal = true;
                    if(IsDone) {
                        break;
                    }
                    if(!IsPending) {
                        return offset;
                    }
                    // Returns the offset from before this chunk header, so a chunk that is not
                    // fully present is read again on a later call.
                    if(Flags <= 0 || dataStart + Count >= data.Length) {
                        return offset;
                    }
                    // Without a listener, the chunk is appended by building a larger array; for
                    // example, a 3-byte Buffer and a 5-byte chunk give 8 bytes, with the chunk at
                    // index 3 to 7.
                    if(DataEvents == null) {
                        listener = StringDecoder.CloneBytes(Buffer);
                        Buffer = new byte[listener.Length + Count];
                        TimeHelper.CopyBlock(listener, 0, Buffer, 0, listener.Length);
                        TimeHelper.CopyBlock(data, dataStart, Buffer, listener.Length, Count);
                    } else {
                        DataEvents.FireData(data, dataStart, Count);
                    }
                    offset = dataStart + Count;
                }
                offset = ReadEscapedValue(data, offset);
                return offset;
            }

            if(!IsPending) {
                if((Flags & 32) == 32) {
                    // Nested segments must lie within this element's Count; for example, offset 10
                    // and Count 20 give end 30.
                    end = offset + Count;
                    while(true) {
                        IsPending = false;
                        dataStart = ReadLength(data, offset);
                        if(IsDone || dataStart > end) {
                            break;
                        }
                        if(!IsPending) {
                            IsPending = true;
                            break;
                        }
                        if(Flags <= 0 || dataStart + Count > data.Length) {
                            IsPending = true;
                            return offset;
                        }
                        if(DataEvents == null) {
                            listener = StringDecoder.CloneBytes(Buffer);
                            Buffer = new byte[listener.Length + Count];
                            TimeHelper.CopyBlock(listener, 0, Buffer, 0, listener.Length);
                            TimeHelper.CopyBlock(data, dataStart, Buffer, listener.Length, Count);
                        } else {
                            DataEvents.FireData(data, dataStart, Count);
                        }
                        offset = dataStart + Count;
                        if(IsDone || offset >= end) {
                            break;
                        }
                    }
                    // The element counts as complete and parsing resumes at end, whatever offset
                    // the segment loop stopped at.
                    IsDone = true;
                    return end;
                }
                // A plain payload is read only when all Count bytes are present; otherwise the
                // offset comes back unchanged.
                if(offset + Count <= data.Length) {
                    if(DataEvents == null) {
                        Buffer = StringDecoder.SliceBytes(data, offset, Count);
                    } else {
                        DataEvents.FireData(data, offset, Count);
                    }
                    offset += Count;
                    offset = ReadEscapedValue(data, offset);
                }
                return offset;
            }

            if(DataEvents == null) {
                return offset;
            }
            // The bytes emitted on this call are computed from the bytes still owed and the bytes
            // left in data.
            read = TableBuilder.ComputeSlot(Count - EmittedBytes, data.Length - offset, 442, 'Ǜ');
            DataEvents.FireData(data, offset, read);
            offset += read;
            EmittedBytes += read;
            // For example, with Count 100, one call that emits 60 and a later call that emits 40
            // reach 100, and only then is the trailing value read.
            if(EmittedBytes >= Count) {
                offset = ReadEscapedValue(data, offset);
            }
            return offset;
        }


    }
}

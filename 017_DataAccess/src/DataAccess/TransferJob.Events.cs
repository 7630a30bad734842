/*
 * Passes protocol callbacks on to an optional listener object, and rebuilds length-prefixed
 * messages from incoming records. The event methods forward their arguments to state2.Events only
 * when it is set, so without a listener they do nothing. ApplyRecord keeps its progress in state2
 * between calls, so one message can be split across several records. A message is handed on only
 * after its whole body has arrived.
 */
using System;
using System.Security.Cryptography;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.core;
using nsoftware.IPWorksSSH;
using MelmeTro;
using nsoftware.IPWorks;

namespace DataAccess
{
    internal sealed partial class TransferJob : MessageBuilder3
    {
        static TransferJob()
        {
            QueryNormalizer2.RegisterResourceResolver();
            string[] names = new string[9];
            names[0] = ReturnValueCommand.DecodeTableEntry(1079453179, 18, 8, 10L);
            names[1] = StringResolver.DecodeString(6L, null, 994101857, 4);
            names[2] = nsoftware.IPWorks.ECertMgr.DecodeString(1, 8, 675196751);
            names[3] = StringResolver.DecodeString(0L, null, 994101905, 2);
            names[4] = nsoftware.IPWorks.ECertMgr.DecodeString(5, 7, 675196785);
            names[5] = StringResolver.DecodeString(11L, null, 994101950, 1);
            names[6] = nsoftware.IPWorks.ECertMgr.DecodeString(11, 1, 675196773);
            names[7] = StringResolver.DecodeString(10L, null, 994101934, 3);
            names[8] = nsoftware.IPWorks.ECertMgr.DecodeString(10, 8, 675196828);
            // ColumnNames is assigned only after all nine entries have been filled.
            ColumnNames = names;
        }

        public override void OnConnected(int statusCode, string description)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireConnected(statusCode, description);
            }
            }
        }

        protected internal override void ApplyRecord(StreamBuffer record, ByteBuffer3 data)
        {
            // The record states its own byte count first. The loop spends these bytes on the
            // header and body stages, so one record can finish a message and start the next.
            int remaining = data.ReadInt32();
            int count = 0;
            while (remaining > 0)
            {
                // Sequence 0 means the 4-byte length header is still being collected in
                // state2.Buffer at offset Position. For example, a header split 1 + 3 across two
                // records resumes at Position 1 and reads the last 3 bytes.
                if (this.state2.Sequence == 0)
                {
                    count = TableBuilder.ComputeSlot(remaining, 4 - this.state2.Position, 59, 'Z');
                    data.ReadBytes(this.state2.Buffer, this.state2.Position, count);
                    this.state2.Position += count;
                    remaining -= count;
                    if (this.state2.Position >= 4)
                    {
                        chunkLength = StringDecoder.ReadInt32(this.state2.Buffer, 0);
                        // A negative length stops processing with an exception.
                        if (chunkLength < 0)
                        {
                            throw new System.IO.InvalidDataException("Invalid message length.");
                        }
                        // The body buffer is reused and replaced only when a longer message
                        // arrives, so it can be larger than chunkLength. That is why the finished
                        // message wraps exactly chunkLength bytes.
                        if (chunkLength > buffer.Length)
                        {
                            buffer = new byte[chunkLength];
                        }
                        // Capacity serves here as the count of body bytes read so far, and it is
                        // reset for each new message.
                        this.state2.Capacity = 0;
                        this.state2.Sequence = 1;
                    }
                }
                else
                {
                    count = TableBuilder.ComputeSlot(remaining, chunkLength - this.state2.Capacity, 420, 'ǅ');
                    data.ReadBytes(buffer, this.state2.Capacity, count);
                    this.state2.Capacity += count;
                    remaining -= count;
                    // Once chunkLength body bytes are in, the first byte is skipped and the rest
                    // goes to CopyNodes. Both offsets then return to 0, so the next bytes are read
                    // as a new header.
                    if (this.state2.Capacity == chunkLength)
                    {
                        ByteBuffer3 message = new ByteBuffer3(buffer, 0, chunkLength);
                        message.ReadByte();
                        ConnectionHelpers2.CopyNodes(message, this.state2.Suite);
                        this.state2.Position = 0;
                        this.state2.Sequence = 0;
                        NetworkUtilities.DisposeObject(this.Payload);
                    }
                }
            }
        }

        public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireConnectionStatus(connectionEvent, statusCode, description);
            }
            }
        }

        protected internal override void HandleRecord(StreamBuffer record)
        {
            base.HandleRecord(record);
            // Results are flushed after each record the base class has handled.
            this.FlushResults(false, false);
        }

        public void HandleDirList(ColumnDescriptor entry)
        {
            // An entry is kept and reported only if its FileName matches one of fileNames after
            // normalization. The break stops a name listed twice from adding the same entry twice.
            for (int index = 0; index < fileNames.Length; index++)
            {
                if (!SmpSessionTable.KeysEqual<string, string>(entry.FileName, StringConverter2.Normalize<string>(fileNames[index], '˱', '˫'), '\u0094', 'ú'))
                {
                    continue;
                }
                this.state2.Algorithm.Add(entry);
                if (this.state2.Events != null)
                {
                    this.state2.Events.FireDirList(entry.DirEntry, entry.FileName, entry.IsDirectory, entry.FileSize, entry.FileTime);
                }
                break;
            }
        }

        public override void OnDisconnected(int statusCode, string description)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireDisconnected(statusCode, description);
            }
            }
        }

        public override void FireError(int errorCode, string description)
        {
            {
            // This error has no file names of its own, so two fixed strings from ResponseParser
            // fill the local and remote file arguments.
            this.NotifyError(errorCode, description, ResponseParser.DecodeStringAlternate(2, 333513040, '¾'), ResponseParser.DecodeStringAlternate(3, 333513041, 'Ï'));
            }
        }

        public void NotifyError(int errorCode, string description, string localFile, string remoteFile)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireError(errorCode, description, localFile, remoteFile);
            }
            }
        }

        public void NotifyEndTransfer(int direction, string localFile, string remoteFile)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireEndTransfer(direction, localFile, remoteFile);
            }
            }
        }

        public void NotifyStartTransfer(int direction, string localFile, string remoteFile)
        {
            {
            if (this.state2.Events != null)
            {
                this.state2.Events.FireStartTransfer(direction, localFile, remoteFile);
            }
            }
        }

        public void NotifyTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel)
        {
            {
            if (this.state2.Events != null)
            {
                // cancel is an array, so a handler can write into it and the caller sees the
                // change after this call returns.
                this.state2.Events.FireTransfer(direction, localFile, remoteFile, bytesTransferred, percentDone, text, cancel);
            }
            }
        }
    }
}

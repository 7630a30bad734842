/*
 * Writes a tree of cache nodes, and the key/value entries attached to each node, to a file as a
 * sequential binary stream. Save opens the file, writes a fixed two-byte header, then walks the
 * tree depth-first from the transfer's primary session. Each node writes three strings, then a
 * count followed by that many entries, then a count followed by its children. Every string is
 * written as an Int32 length prefix followed by its bytes.
 */
using System;
using System.IO;

namespace DataAccess
{

    // Serializes the file configurations.
    internal sealed class EntryExporter
    {

        static EntryExporter()
        {
            // Runs once, before the type's first use, so the resolver is registered before any
            // save.
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Snapshots the nodes of the given transfer into a configuration file.
        /// </summary>
        ///
        /// <param name="transfer">The transfer whose nodes are saved.</param>
        /// <param name="filename">The filename of the configuration.</param>
        ///
        /// <exception cref="AppException"/>
        ///
        public void Save(FileTransfer transfer, string filename)
        {
            ByteStream stream = null;

            try
            {
                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // readers open it while it is being written.
                stream = (ByteStream)FileLocator.OpenStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

                WriteHeader(stream);

                CacheNode root = (CacheNode)transfer.PrimarySession;
                WriteNode(stream, root);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast of the root session, reaches the caller
                // only as an AppException.
                throw new AppException(ex);
            }
            finally
            {
                if (stream != null)
                {
                    // An IOException from closing is discarded, so it cannot replace an exception
                    // already thrown from the try block.
                    try
                    {
                        stream.CloseStream();
                    }
                    catch (IOException)
                    {
                    }
                }
            }


        }

        // Save Headers
        private void WriteHeader(ByteStream output)
        {

            byte[] header;
            header = new byte[2];
            header[0] = 7;
            header[1] = 2;
            output.Write(header, 0, header.Length);
        }

        /// <summary>
        /// Saves a node, its entries and its child nodes.
        /// </summary>
        ///
        /// <param name="output">The stream the configuration is written to.</param>
        /// <param name="node">The node to save.</param>
        ///
        private void WriteNode(ByteStream output, CacheNode node)
        {
            WriteString(output, node.ReadContent());
            WriteString(output, node.GetHeaderSeparator());
            WriteString(output, ValueConverter.GetValueOr<object>(node.Content, 886, '\u0301'));

            // The entry count is written first so that a reader knows how many entries follow.
            WriteInt32(output, node.Names.CountItems());
            for (int index = 0; index < node.Names.CountItems(); index++)
            {
                WriteEntry(output, (ConnectionEntry3)node.Names.GetItem(index));
            }

            // The child count comes from Length(), while the loop below visits the chain that
            // starts at GetQuoteString() and steps through GetParent() until null.
            WriteInt32(output, node.Length());
            for (CacheNode child = (CacheNode)node.GetQuoteString(); child != null; child = (CacheNode)child.GetParent())
            {
                // The recursion writes each child's whole subtree before it moves to the next
                // child.
                WriteNode(output, child);
            }
        }

        /// <summary>
        /// Saves a single entry.
        /// </summary>
        ///
        /// <param name="output">The stream the configuration is written to.</param>
        /// <param name="entry">The entry to save.</param>
        ///
        private void WriteEntry(ByteStream output, ConnectionEntry3 entry)
        {
            string group = entry.GetQuoteString();

            // A null or empty group writes the bare key. Otherwise the group and key are joined
            // around ':' into a single string.
            if (group == null || execmodel.ExistsExecutor.GetLength<string>(group, '\u0324', '\u0310') <= 0)
            {
                WriteString(output, entry.GetCrLf());
            }
            else
            {
                WriteString(output, SqlExpression2.JoinStrings<object, object, object>(group, ':', entry.GetCrLf(), 987, 972));
            }

            WriteString(output, entry.GetHeaderSeparator());
            WriteString(output, entry.GetOsMajorVersion());
        }

        private void WriteString(ByteStream output, string text)
        {
            // A null string and an empty string both become a lone zero length with no bytes after
            // it.
            if (text != null && execmodel.ExistsExecutor.GetLength<string>(text, '\u0378', '\u034C') != 0)
            {
                WriteInt32(output, execmodel.ExistsExecutor.GetLength<string>(text, '\u022B', '\u021F'));

                byte[] bytes = (byte[])StringDecoder.GetBytes(text);
                output.Write(bytes, 0, bytes.Length);
            }
            else
            {
                WriteInt32(output, 0);
            }
        }

        private void WriteInt32(ByteStream output, int value)
        {
            // The integer is written as whatever bytes Int32ToBytes returns, with no separator or
            // padding.
            byte[] bytes = (byte[])StringDecoder.Int32ToBytes(value);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

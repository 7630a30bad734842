/*
 * Abstract asymmetric-algorithm base that leaves block splitting, block joining and key block
 * reading and writing to derived classes, and adds small generic helpers that fill a DataTable
 * from a reader, return a response's headers, or return a list-view subitem's Graphics.
 */
using System;
using System.Data;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DataAccess {

    abstract internal class KeyAlgorithmBase : AsymmetricAlgorithm {
        internal bool IsReady;

        public abstract byte[] JoinBlocks(byte[][] blocks);
        public abstract byte[][] SplitBlocks(byte[] data);
        public abstract KeyMaterial ReadKeyBlock(bool includePrivate);
        public abstract void WriteKeyBlock(KeyMaterial key);

        /// <summary>
        /// Ignores its argument, so no key state changes here.
        /// </summary>
        public override void FromXmlString(string xml) { }

        /// <summary>
        /// Returns the same decoded string whatever the includePrivate flag is.
        /// </summary>
        public override string ToXmlString(bool a) {
            IConvertible text = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0011');
            return (string)text;
        }

        /// <summary>
        /// DataTable.Load reads the reader's rows into the existing table, merging rows that match
        /// on primary key.
        /// </summary>
        internal static void LoadTable<T0, T1>(T1 a, T0 b, char c, char d) where T0 : IDataReader where T1 : DataTable {
            a.Load(b);
        }

        internal static WebHeaderCollection GetHeaders<T0>(T0 a, int b, int c) where T0 : WebResponse {
            return a.Headers as WebHeaderCollection;
        }

        internal static Graphics GetGraphics<T0>(T0 a, int b, short c) where T0 : DrawListViewSubItemEventArgs {
            return a.Graphics;
        }
    }

}

/*
 * Presents a list of streams as one read-only stream, read in list order. Read pulls bytes one at
 * a time from a lazily created iterator that reads each stream with ReadByte until -1. The
 * iterator then moves to the next stream, advancing position for every byte it yields. Length sums
 * the Length of every listed stream, and Dispose disposes each of them. Flush, SetLength, Write
 * and the Position setter do nothing, and Seek returns 0.
 */
using System.IO;
using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// 複数の元ストリームを抱えて、一つの大きなストリームとして振る舞う。
    /// </summary>
    internal sealed class ConcatenatedStream : Stream
    {
        /// <summary>
        /// Streams in reading order; null entries are allowed and the reader skips them.
        /// </summary>
        private List<Stream> streams;
        /// <summary>
        /// Iterator from GetEnumerator, created on the first Read and kept, so each call continues
        /// where the last one stopped.
        /// </summary>
        private IEnumerator<int> reader;

        /// <summary>
        /// コンストラクタ。
        /// newパラメータをデータ列として受け取ります。
        /// </summary>
        /// <param name="_data"></param>
        public ConcatenatedStream(params Stream[] _data)
        {
            // The list is built from the argument array, holding the same stream references.
            streams = new List<Stream>(_data);
        }

        /// <summary>
        /// デフォルトコンストラクタです。
        /// </summary>
        public ConcatenatedStream()
        {
            streams = new List<Stream>();
        }

        /// <summary>
        /// リストに追加します。
        /// </summary>
        /// <param name="_stream"></param>
        public void Append(Stream _stream)
        {
            // The iterator checks streams.Count on every step, so a stream appended after reading
            // began is still read, unless the iterator has already finished.
            if (streams == null) streams = new List<Stream>();
            streams.Add(_stream);
        }

        /// <summary>
        /// 読み込みのみのストリームであることを伝えます。
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// シーク不可であることを伝えます。
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite => false;

        /// <summary>
        /// 現在、何もしていません。
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// 格納しているストリームの長さの合計値を返します。
        /// </summary>
        public override long Length
        {
            get
            {
                // Every listed stream must support Length; one whose Length throws makes this
                // property throw as well.
                long l = 0;
                if (streams != null)
                {
                    for (int i = 0; i < streams.Count; i++)
                    {
                        Stream st = streams[i];
                        l += st.Length;
                    }
                }
                return l;
            }
        }

        /// <summary>
        /// Counts the bytes yielded by the iterator, which equals the bytes Read has stored so far.
        /// The setter ignores assignments.
        /// </summary>
        private long position;
        /// <summary>
        /// 読み込みポジションの取得。
        /// 設定は未実装。
        /// </summary>
        public override long Position
        {
            get { return position; }

            set
            {
            }
        }

        private IEnumerator<int> GetEnumerator()
        {
            // Each non-null stream is drained with ReadByte until -1 before the next one starts.
            // Once the last stream is drained, MoveNext returns false on every later call.
            for (int j = 0; j < streams.Count; j++)
            {
                Stream st = streams[j];
                if (st != null)
                {
                    int b = st.ReadByte();
                    while (b != -1)
                    {
                        position++;
                        yield return b;
                        b = st.ReadByte();
                    }
                }
                st = null;
            }
        }

        /// <summary>
        /// リスト格納してる各ストリームから読み込んで、１つの大きなストリームから読み込んだように返します。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (reader == null) reader = GetEnumerator();
            int c = 0;
            if (buffer != null)
            {
                // Indexes outside the buffer are skipped without consuming a byte. After the
                // iterator ends, the loop runs on but stores nothing, and c counts only stored
                // bytes. For example, count 8 with 3 bytes left returns 3, and later calls return
                // 0. A null buffer returns 0.
                for (int i = 0; i < count; i++)
                {
                    int o = offset + i;
                    if (o >= 0 && o < buffer.Length && reader.MoveNext()) { c++; buffer[o] = (byte)reader.Current; }
                }
            }
            return c;
        }

        /// <summary>
        /// 未実装。常に０を返す。
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        /// <summary>
        /// 未実装。何もしていません。
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
        }

        /// <summary>
        /// 未実装。何もしていません。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes every non-null listed stream, including ones already fully read. The list
            // itself stays in place.
            base.Dispose(disposing);
            if (streams != null)
            {
                for (int i = 0; i < streams.Count; i++)
                {
                    Stream st = streams[i];
                    if (st != null) st.Dispose();
                }
            }
        }
    }
}

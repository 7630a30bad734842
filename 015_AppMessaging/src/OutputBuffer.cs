/*
 * A growable byte queue that feeds ByteSourceStream. Bytes are appended at the tail and read one
 * at a time through ReadNextByte. readIndex marks the last byte handed out, and -1 means none yet.
 * DiscardConsumed drops the bytes up to that point. Reading past the end clears the whole buffer
 * and starts again at -1.
 */
namespace App.Messaging
{
    internal sealed class OutputBuffer : ByteSourceStream
    {
        private ByteBuffer4 bytes;
        private int readIndex;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public OutputBuffer(){ bytes = new ByteBuffer4(); readIndex = -1; }
        /// <summary>
        /// Readリクエストに使用するバッファに設定データを追加する、追加メソッド。
        /// </summary>
        /// <param name="buffer"></param>
        public void AppendBytes(byte[] buffer)
        {
            bytes.Append(buffer);
        }
        /// <summary>
        /// Readリクエストに使用するバッファに設定データを追加する、追加メソッド。
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_offset"></param>
        /// <param name="_length"></param>
        public void AppendRange(byte[] _data, int _offset, int _length)
        {
            bytes.AppendRange(_data, _offset, _length);
        }
        /// <summary>
        /// 読み込み済みのデータをバッファから取り除く。
        /// </summary>
        public void DiscardConsumed()
        {
            // With readIndex 2, bytes 0 to 2 are removed (readIndex + 1 of them), and the next
            // read starts at the new first byte.
            if (readIndex >= 0 && bytes.GetLength() > 0) { bytes.RemoveRange(0, readIndex + 1); readIndex = -1; }
        }

        /// <summary>
        /// データを１バイト読み出す単位取得処理。
        /// データが尽きると-1を返す。
        /// </summary>
        /// <returns></returns>
        public override int ReadNextByte()
        {
            readIndex++;
            if (readIndex >= 0 && readIndex < bytes.GetLength()) return bytes.ByteAt(readIndex) & 255;
            // Reaching the end means every byte has been read, so the buffer is emptied. Bytes
            // appended later are read from index 0.
            readIndex = -1; bytes.Reset(); return -1;
        }

        public override int RemainingCount()
        {
            if (readIndex < 0) return bytes.GetLength();
            // Example: 10 bytes with readIndex 3, so bytes 0 to 3 have been read, leaves 10 - 3 -
            // 1 = 6.
            return bytes.GetLength() - readIndex - 1;
        }
        public void Reset()
        {
            bytes.Reset();
            readIndex = -1;
        }
    }
}

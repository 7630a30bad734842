/*
 * Defines a request header and a request trailer message, both derived from Wdv, plus a success
 * flag holder. Each message's wC writes its fields into a new WGu in a fixed order, calls S with
 * its own constant, passes the writer's output to g and returns base.wC. Bu runs base.Bu first,
 * then reads the same fields back, in the same order, from a WGu built on g().
 */
namespace sm190w
{
    /// <summary>
    /// プレスタ送信ヘッダークラス BxCReqHdrMsg
    /// </summary>
    internal sealed class RequestHeaderMessage : Wdv
    {
        /// <summary>シーケンス群最終ブロック番号</summary>
        private int lastBlockNumber = 0;
        /// <summary>シーケンス群の存在分</summary>
        private int sequenceCount = 0;

        /// <summary>
        /// データメッセージの生成
        /// </summary>
        public override byte[] wC()
        {
            WGu writer = new WGu();

            // Write order must match the reads in Bu: block number first, then count.
            writer.Bk(lastBlockNumber);
            // The cast keeps only the low byte, so a count of 300 is stored as 44.
            writer.BX((byte)sequenceCount);

            this.S(2);

            g(writer.h());

            byte[] MActMsg = base.wC();
            return MActMsg;
        }

        /// <summary>
        /// データメッセージの展開
        /// </summary>
        /// <param name="aMActMsg">展開元文字列</param>
        public override void Bu(byte[] aMActMsg)
        {
            // The base call comes first so that g() is read only after the input has been handled.
            base.Bu(aMActMsg);

            WGu reader = new WGu(g());

            lastBlockNumber = reader.g();
            // Masking with 0xFF keeps the count in the range 0 to 255.
            sequenceCount = reader.D() & 0xFF;
        }
    }

    /// <summary>
    /// プレスタ送信トレーラークラス BxCReqTlrMsg
    /// </summary>
    internal sealed class RequestTrailerMessage : Wdv
    {
        /// <summary>処理結果コード</summary>
        private int resultCode = 0;
        /// <summary>拡張エラーコード</summary>
        private int extendedErrorCode = 0;
        /// <summary>拡張エラー情報文字列</summary>
        private byte[] extendedErrorInfo = null;

        /// <summary>
        /// データメッセージの生成
        /// </summary>
        public override byte[] wC()
        {
            WGu writer = new WGu();

            writer.Bk(resultCode);
            writer.Bk(extendedErrorCode);

            // When the info is null, nothing is written after the two codes.
            if (extendedErrorInfo != null)
            {
                writer.BA(extendedErrorInfo);
            }

            this.S(7);

            g(writer.h());

            byte[] MActMsg = base.wC();
            return MActMsg;
        }

        /// <summary>
        /// データメッセージの展開
        /// </summary>
        /// <param name="aMActMsg">展開元文字列</param>
        public override void Bu(byte[] aMActMsg)
        {
            base.Bu(aMActMsg);

            WGu reader = new WGu(g());

            resultCode = reader.g();
            extendedErrorCode = reader.g();

            // If this check fails, the field keeps its current value, which is null on a new
            // instance.
            if (0 < reader.y())
            {
                extendedErrorInfo = reader.I();
            }
        }
    }

    /// <summary>
    /// 各種受信処理結果用
    /// </summary>
    internal sealed class ReceiveResult
    {
        /// <summary>
        /// Defaults to false, so a result counts as failed until code sets it.
        /// </summary>
        public bool Succeeded = false;
    }
}

/*
 * Holds the piece count of a whole transfer and, for each piece, its storage key and byte length;
 * both types are fixed once built.
 */
namespace lorrevia.com.DTS.Common
{
    /// <summary>キーヘッダー情報</summary>
    public class KeyHead
    {
        /// <summary>ピース数</summary>
        public int PieceCount { get; private set; }

        /// <summary>コンストラクタ</summary>
        public KeyHead(int inPieceCount)
        {
            // Program computes this as file length over piece length rounded up, so an empty file
            // gives 0 pieces.
            this.PieceCount = inPieceCount;
        }
    }

    /// <summary>キーレコード（ピース一つ）</summary>
    public class KeyRec
    {
        /// <summary>ストレージのキー</summary>
        public string AccessKey { get; private set; }
        /// <summary>ピースのバイト数</summary>
        public int PieceLength { get; private set; }

        /// <summary>コンストラクタ</summary>
        public KeyRec(string inAccessKey, int inPieceLength)
        {
            this.AccessKey = inAccessKey;
            // This equals the transport piece length except for a shorter last piece.
            this.PieceLength = inPieceLength;
        }
    }
}

using System;
using System.Threading;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>
    /// クライアント操作を行うベースとなるクラス
    /// </summary>
    public abstract class ClientControlBase : DTSWriteMessageBase
    {
        /// <summary>デリゲート：ProgressStart メソッドのデリゲート</summary>
        public delegate void ProgressStartMethod();

        /// <summary>プロパティ : 処理開始時に呼び出すメソッド。必要に応じて Set すること。</summary>
        public ProgressStartMethod ProgressStart { get; set; }

        /// <summary>処理中状態を取得</summary>
        public bool Running { get; set; }

        /// <summary> 強制終了処理の要求があったかどうか</summary>
        public bool Abort { get; private set; }
        private string m_AbortComments;
        /// <summary>プロパティ : 強制終了の要因（メッセージ）。</summary>
        public string AbortComments { get { return m_AbortComments; } }
        /// <summary>強制終了処理の要求を行う。</summary>
        /// <param name="inAbortComments">強制終了の要因（メッセージ）</param>
        public void SetAbort(string inAbortComments)
        {
            // Running is cleared before the flag so loops that poll Running stop even if they
            // never read Abort.
            this.Running = false;

            this.Abort = true;
            this.m_AbortComments = inAbortComments;
        }

        /// <summary>キャンセル処理の要求があったかどうか</summary>
        public bool Cancel { get; private set; }
        private string m_CancelComments;
        /// <summary>プロパティ : キャンセルの要因（メッセージ）。</summary>
        public string CancelComments { get { return m_CancelComments; } }
        /// <summary>キャンセル処理の要求を行う。</summary>
        /// <param name="inCancelComments">キャンセルの要因（メッセージ）</param>
        public void SetCancel(string inCancelComments)
        {
            // Running is cleared first for the same reason as in SetAbort; Cancel and Abort are
            // independent here, so both can end up true.
            this.Running = false;

            this.Cancel = true;
            this.m_CancelComments = inCancelComments;
        }

        /// <summary>プロパティ : 処理バイト数の最大を設定・取得</summary>
        public long ProgressMaximumLength { get; protected set; }
        private Int64 m_ProgressCurrentLenth;
        /// <summary>プロパティ : 現在の処理バイト数を取得</summary>
        public Int64 ProgressCurrentLenth { get { return m_ProgressCurrentLenth; } }
        /// <summary>
        /// ゲージの値を更新する際に使用
        /// </summary>
        /// <remarks>
        /// スレッドセーフです。
        /// </remarks>
        /// <param name="inPieceLength">加算する処理バイト数</param>
        public void AddProgressCurrentLength(Int32 inPieceLength)
        {
            // Interlocked keeps concurrent workers from losing each other's additions to the
            // shared counter.
            Interlocked.Add(ref m_ProgressCurrentLenth, inPieceLength);
        }
        /// <summary>プロパティ : 現在の進捗率（0.01% 単位）を取得</summary>
        public int Progress
        {
            get
            {
                // Result is in hundredths of a percent, e.g. 3,000 of 12,000 bytes gives 2500.
                // Multiplying first keeps precision; a zero maximum gives 0, and a long product
                // above 2^63 wraps.
                if (this.ProgressMaximumLength == 0) return 0;
                return (int)(this.ProgressCurrentLenth * 10000 / this.ProgressMaximumLength);
            }
        }
        /// <summary>プロパティ : 現在の進捗率を編集済み文字列で取得</summary>
        public string EditedProgress
        {
            get
            {
                double lProgress =  this.Progress;
                // Converts hundredths to percent, so 2500 becomes "25.00 %".
                lProgress /= 100;
                return lProgress.ToString("#,##0.00") + " %";
            }
        }

        /// <summary>コンストラクタ</summary>
        /// <exception cref="lorrevia.com.Bridge.Common.EnvironmentMissingException">
        /// 環境情報ファイルより、どんな伝送でも使用するパラメータ INIDTSEnvironments が取得出来なかった場合。
        /// </exception> 
        public ClientControlBase() : base()
        {
            this.ProgressStart = null;

            // Running starts true, so the instance counts as busy from construction until SetAbort
            // or SetCancel clears it.
            this.Running = true;

            this.Abort = false;
            this.m_AbortComments = string.Empty;

            this.Cancel = false;
            this.m_CancelComments = string.Empty;

            this.ProgressMaximumLength = 0;
            this.m_ProgressCurrentLenth = 0;
        }
    }
}

/*
 * Base class for one queued item tied to a KeyRec. Derived classes report how much data they
 * accessed. By default an item counts its KeyRec.PieceLength toward the controller's queue size
 * limit, and derived classes may override that amount. The Edited properties format these sizes
 * with FileControl.EditFileSizeExtension.
 */
using System;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>
    /// クライアント操作キューのインスタンス化時に継承すべき抽象クラス。
    /// </summary>
    public abstract class ClientQueueInstanceBase
    {
        /// <summary> キーレコード </summary>
        public KeyRec KeyRec { get; private set; }

        /// <summary>アクセスしたデータ量</summary>
        public abstract Int32 AccessDataLength { get; }
        /// <summary>アクセスしたデータ量・編集済み文字列 </summary>
        public string EditedAccessDataLength
        {
            get
            {
                return FileControl.EditFileSizeExtension(this.AccessDataLength);
            }
        }

        /// <summary>キュー格納データ量</summary>
        /// <remarks>デフォルト値として KeyRec.PieceLength を返します</remarks>
        public virtual Int64 EnqueueDataLength
        {
            get
            {
                // Enqueue checks this value against MaximumQueueDataLength and adds it to the
                // queued total, so an override changes how much room the item takes.
                return this.KeyRec.PieceLength;
            }
        }
        /// <summary>キュー格納データ量・編集済み文字列 </summary>
        public string EditedEnqueueDataLength
        {
            get
            {
                return FileControl.EditFileSizeExtension(this.EnqueueDataLength);
            }
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="inKeyRec">キーレコード</param>
        public ClientQueueInstanceBase(KeyRec inKeyRec)
        {
            this.KeyRec = inKeyRec;
        }
    }
}

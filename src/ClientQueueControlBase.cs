/*
 * Coordinates a piece transfer. One loader thread feeds pieces 0 to KeyHead.PieceCount-1 into a
 * shared queue through the derived LoadQueue, and worker objects made by CreateQueueWorker take
 * them out with Dequeue. A heartbeat made by CreateHeartBeat runs on the caller's thread inside
 * Exec until all of them end. Enqueue holds the loader back while the queued bytes would pass
 * TransportInfo.MaximumQueueDataLength, and the running total is kept with Interlocked adds. Abort
 * and Cancel form a shared stop flag that the loops poll through StopRequest; an abort outranks a
 * cancel. Exec must run before Enqueue, Dequeue or QueueCount, because Exec creates the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>キュー処理管理クラス
    /// <para>クライアント操作クラスの子スレッドとなるキュー処理管理のための抽象クラスです。</para>
    /// </summary>
    public abstract class ClientQueueControlBase : DTSWriteMessageBase
    {
        #region 状態

        /// <summary> 処理強制終了中かどうかを判定します </summary>
        public bool StopRequest
        {
            get
            {
                // Either flag stops the work; callers read Abort or Cancel and their comments to
                // learn which one it was.
                if (this.Abort == true) return true;
                if (this.Cancel == true) return true;
                return false;
            }
        }

        /// <summary> Abort が要求されているか判定します </summary>
        public bool Abort { get; private set; }

        /// <summary> Abort が要求された理由 </summary>
        public string AbortComments { get; private set; }

        /// <summary> Abort を要求し、指定したメッセージを理由として記録します </summary>
        /// <remarks>すでに Abort が要求されている時は何もしません。Cancel の要求は取り消されます。</remarks>
        /// <param name="inMessage">強制異常終了メッセージ</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetAbort(string inMessage)
        {
            // Later aborts are ignored, so the first reason stays. Synchronized makes the check
            // and the writes one step with respect to the other setters on this instance.
            if (this.Abort == true) return;

            this.Abort = true;
            this.AbortComments = inMessage;
            // An abort replaces a pending cancel, and SetCancel refuses to run after an abort, so
            // through these setters Abort and Cancel are never both true.
            this.Cancel = false;
            this.CancelComments = string.Empty;
        }

        /// <summary> Abort を要求し、例外情報を理由として記録します </summary>
        /// <remarks>すでに Abort が要求されている時は何もしません。Cancel の要求は取り消されます。</remarks>
        /// <param name="inException">強制異常終了時に捕捉した例外情報</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetAbort(Exception inException)
        {
            if (this.Abort == true) return;

            this.Abort = true;
            this.Cancel = false;
            this.CancelComments = string.Empty;

            StringBuilder lSB = new StringBuilder();
            // AWS REST errors record the HTTP status as text followed by its number in
            // parentheses, then the service's error message; any other exception records only its
            // Message.
            if (inException is AWS.Common.AWSRestException)
            {
                lSB.Append("Occurred AWS Access Error");
                lSB.Append(Environment.NewLine);

                AWS.Common.AWSRestException lAWSRestException = (AWS.Common.AWSRestException)inException;
                lSB.Append("HttpStatus : ");
                lSB.Append(lAWSRestException.HttpStatus.ToString());
                lSB.Append("(" + ((int)lAWSRestException.HttpStatus).ToString() + ")");
                lSB.Append(Environment.NewLine);
                lSB.Append(lAWSRestException.AWSErrorMessage);
            }
            else
            {
                lSB.Append("Occurred Exception");
                lSB.Append(Environment.NewLine);
                lSB.Append(inException.Message);
            }
            this.AbortComments = lSB.ToString();
        }

        /// <summary> Cancel が要求されているか判定します </summary>
        public bool Cancel { get; private set; }

        /// <summary> Cancel が要求された理由 </summary>
        public string CancelComments { get; private set; }
        /// <summary> Cancel を要求し、指定したメッセージを理由として記録します </summary>
        /// <remarks>すでに Abort/Cancel が要求されている時は何もしません。</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetCancel(string inCancelComments)
        {
            // A cancel never overrides an abort, and a second cancel keeps the first reason.
            if (this.Abort == true) return;
            if (this.Cancel == true) return;

            this.Cancel = true;
            this.CancelComments = inCancelComments;
        }
        /// <summary> Cancel を要求し、INIClient.AcceptCancelComments を理由として記録します </summary>
        /// <remarks>すでに Abort/Cancel が要求されている時は何もしません。</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetCancel()
        {
            if (this.Abort == true) return;
            if (this.Cancel == true) return;

            this.Cancel = true;
            // Uses the configured accept-cancel text as the reason; this is the overload the
            // heartbeat calls when the API stops answering Running.
            this.CancelComments = this.INIClient.AcceptCancelComments;
        }
        #endregion

        #region プロパティ

        /// <summary> 環境情報 </summary>
        public INIDTSEnvironments INIDTSEnvironments { get; private set; }
        /// <summary> クライアント環境情報のインスタンス </summary>
        public INIClientBase INIClient { get; private set; }

        /// <summary> 使用するストレージの情報を取得 </summary>
        public TransportInfo TransportInfo { get; private set; }

        /// <summary> ストレージのアクセスに必要な情報を取得 </summary>
        public StorageAccessInfo StorageAccessInfo { get; private set; }

        /// <summary> キーヘッダー情報 </summary>
        public KeyHead KeyHead { get; private set; }

        /// <summary> 転送に使用できるスレッド数 </summary>
        public Int32 AvailableWorkerThreadCount { get; set; }

        /// <summary> 転送に使用できるスレッド数・編集済み文字列 </summary>
        public string EditedAvailableWorkerThreadCount
        {
            get { return this.AvailableWorkerThreadCount.ToString("#,##0"); }
        }

        /// <summary> 有効なスレッド数 </summary>
        public int EnableWorkerThreadCount { get; set; }
        /// <summary> 有効なスレッド数・編集済み文字列 </summary>
        public string EditedEnableWorkerThreadCount
        {
            get { return this.EnableWorkerThreadCount.ToString("#,##0"); }
        }


        /// <summary> キューへの組込処理スレッド </summary>
        public Thread LoadQueueThread { get; private set; }
        /// <summary> キュー処理ワーカー </summary>
        public ClientQueueWorkerBase[] ClientQueueWorkers { get; private set; }

        /// <summary> 転送速度の記録 </summary>
        public List<double> PerformanceList { get; private set; }
        /// <summary> 転送速度の平均 </summary>
        public double PerformanceAverage
        {
            get
            {
                // This is a plain mean of the recorded values; with an empty list the double
                // division 0/0 gives NaN rather than throwing.
                double lPerformanceSum = 0;
                foreach (double lPerformance in this.PerformanceList)
                {
                    lPerformanceSum += lPerformance;
                }
                return lPerformanceSum / this.PerformanceList.Count;
            }
        }
        #endregion

        /// <summary>コンストラクタ</summary>
        /// <param name="inTransportInfo">使用するストレージの情報</param>
        /// <param name="inINIClient">クライアント情報</param>
        /// <param name="inStorageAccessInfo">ストレージのアクセスに必要な情報</param>
        /// <param name="inKeyHead">キーヘッダー情報</param>
        public ClientQueueControlBase(TransportInfo inTransportInfo, INIClientBase inINIClient, StorageAccessInfo inStorageAccessInfo, KeyHead inKeyHead)
            : base()
        {
            this.AddRelease(this.doRelease);

            this.INIDTSEnvironments = INIDTSEnvironments.INIInstance;
            this.TransportInfo = inTransportInfo;
            this.INIClient = inINIClient;
            this.StorageAccessInfo = inStorageAccessInfo;
            this.KeyHead = inKeyHead;
            // CancelComments has the configured text from the start, while Cancel itself stays
            // false until a SetCancel call.
            CancelComments = this.INIClient.AcceptCancelComments;

            this.WriteInformationMessage("QueueControl", 1000);

            this.Abort = false;
            this.Cancel = false;
            this.EnqueueComplete = false;
            // Target performance divided by piece length, truncated, with a floor of 1. For
            // example, 100 over 30 gives 3, and a target below one piece gives 0, which is raised
            // to 1.
            this.AvailableWorkerThreadCount = (Int32)(TransportInfo.TargetPerformance / TransportInfo.PieceLength);
            if (this.AvailableWorkerThreadCount < 1) this.AvailableWorkerThreadCount = 1;

            this.WriteInformationMessage("QueueControl", 1050, this.EditedAvailableWorkerThreadCount);
        }

        /// <summary>デストラクタ時</summary>
        private void doRelease()
        { }

        /// <summary>子スレッドを作成し、子スレッドの実行処理を開始するメソッドです。</summary>
        /// <param name="inParantTheadName">親スレッド名。ログ出力時などに使用します。</param>
        public void Exec(string inParantTheadName)
        {
            string lMethodName = inParantTheadName + "/Exec";
            // The queue and its byte total are reset on each Exec before the loader starts;
            // Enqueue, Dequeue and QueueCount lock on this queue object.
            m_Queue = new Queue<ClientQueueInstanceBase>();
            m_CurrentQueueDataLength = 0;

            this.WriteInformationMessage(lMethodName, 3010);
            this.LoadQueueThread = new Thread(this.doLoadQueue);
            this.LoadQueueThread.Start();

            //ピース数がスレッド数より少ない場合は、スレッド数をピース数までに減らす
            this.EnableWorkerThreadCount = 0;
            int lWorkerThreadCount = this.TransportInfo.WorkerThreadCount;
            // Workers are capped at the piece count, e.g. 8 configured threads with 5 pieces gives
            // 5 workers. AvailableWorkerThreadCount is then lowered to the same cap if it is
            // larger.
            if (lWorkerThreadCount > this.KeyHead.PieceCount)
            {
                lWorkerThreadCount = this.KeyHead.PieceCount;
                this.WriteInformationMessage(lMethodName, 3030, lWorkerThreadCount.ToString());
            }
            if (AvailableWorkerThreadCount > lWorkerThreadCount)
            {
                this.AvailableWorkerThreadCount = lWorkerThreadCount;
                this.WriteInformationMessage(lMethodName, 3040, lWorkerThreadCount.ToString());
            }

            // Every worker is created before any is started, and PerformanceList already exists
            // when the first one starts.
            ClientQueueWorkerBase[] lClientQueueWorkers = new ClientQueueWorkerBase[lWorkerThreadCount];
            for (int i = 0; i < lWorkerThreadCount; i++) lClientQueueWorkers[i] = this.CreateQueueWorker();
            this.ClientQueueWorkers = lClientQueueWorkers;

            this.PerformanceList = new List<double>();
            //子スレッドを実行
            foreach (ClientQueueWorkerBase lClientQueueWorker in this.ClientQueueWorkers)
            {
                lClientQueueWorker.Start(this);
            }
            // The heartbeat runs on the calling thread, so Exec returns only after the heartbeat
            // ends, and the using block disposes it afterwards.
            using (ClientHeartBeatBase lClientHeartBeatBase = CreateHeartBeat())
            {
                lClientHeartBeatBase.Exec();
            }
        }
        /// <summary>キューへの組み込み処理スレッドの子スレッドでのみ使用されるメソッドです。</summary>
        private void doLoadQueue()
        {
            try
            {
                this.WriteInformationMessage("LoadQueue", 3000);
                // A stop request is checked before each piece, so loading ends between pieces, and
                // EndQueue runs only when every piece was loaded.
                for (int i = 0; i < this.KeyHead.PieceCount; i++)
                {
                    if (this.StopRequest)
                    {
                        this.WriteWarningMessage("LoadQueue", 3910);
                        return;
                    }
                    this.LoadQueue(i);
                }
                this.WriteInformationMessage("LoadQueue", 3020);

                EndQueue();

                this.WriteInformationMessage("LoadQueue", 3900);
            }
            catch (Exception lException)
            {
                // An exception from LoadQueue or EndQueue becomes an abort, which the workers and
                // the heartbeat see through StopRequest.
                this.SetAbort(lException);
                this.WriteErrorExceptionMessage("LoadQueue", string.Empty, lException);
                this.WriteWarningMessage("LoadQueue", 3920);
            }
            finally
            {
                // Set on every exit path, so it is true whether loading finished, stopped early or
                // threw.
                this.EnqueueComplete = true;
            }
        }
        /// <summary> キューへの組込処理が完了しているかを取得します </summary>
        public bool EnqueueComplete { get; private set; }

        /// <summary>キューへの組込処理を行うメソッド</summary>
        public abstract void LoadQueue(Int32 inPieceNumber);

        /// <summary>キューへの組込処理終了時の処理を行うメソッド</summary>
        public abstract void EndQueue();

        /// <summary>子スレッドのインスタンスを生成するメソッド</summary>
        public abstract ClientQueueWorkerBase CreateQueueWorker();

        /// <summary>ハートビートのインスタンスを生成するメソッド</summary>
        public abstract ClientHeartBeatBase CreateHeartBeat();

        #region スレッドセーフ

        private long m_CurrentQueueDataLength;
        /// <summary> キューに溜まっているPieceのデータ量を取得 </summary>
        public long CurrentQueueDataLength
        {
            get
            {
                return m_CurrentQueueDataLength;
            }
        }

        /// <summary> キューに溜まっているPieceのデータ量・編集済み文字列 </summary>
        public string EditedCurrentQueueDataLength
        {
            get
            {
                return FileControl.EditFileSizeExtension(this.CurrentQueueDataLength);
            }
        }

        /// <summary>Pieceのデータ量を加算するときに使用するメソッド</summary>
        public void AddCurrentQueueDataLength(long inEnqueueDataLength)
        {
            // Interlocked keeps the total correct when adds and subtracts come from different
            // threads at once.
            Interlocked.Add(ref m_CurrentQueueDataLength, inEnqueueDataLength);
        }
        /// <summary>Pieceのデータ量を減算するときに使用するメソッド</summary>
        public void SubtractCurrentQueueDataLength(long inDequeueLength)
        {
            // Negating and adding lets one Interlocked call subtract; e.g. removing 4,096 adds
            // -4,096.
            long lMinus = inDequeueLength * -1L;
            Interlocked.Add(ref m_CurrentQueueDataLength, lMinus);
        }
        #endregion

        private Queue<ClientQueueInstanceBase> m_Queue;

        #region スレッドセーフ
        /// <summary>キューにデータを追加する時に使用するメソッド</summary>
        /// <param name="inClientQueueInstance">クライアント操作キューのインスタンス</param>
        public void Enqueue(ClientQueueInstanceBase inClientQueueInstance)
        {
            while (true)
            {
                if (this.StopRequest) return;
                // Waits until the piece fits under the limit. For example, with a 100 MB limit and
                // 90 MB queued, a 16 MB piece waits until at least 6 MB is subtracted. A stop
                // request returns without enqueuing, and the size check runs outside the lock.
                if (m_CurrentQueueDataLength + inClientQueueInstance.EnqueueDataLength <= this.TransportInfo.MaximumQueueDataLength)
                {
                    break;
                }
                this.WriteWarningMessage("LoadQueue/Enqueue", 3100, this.TransportInfo.EditedMaximumQueueDataLength, this.EditedCurrentQueueDataLength, inClientQueueInstance.EditedEnqueueDataLength);
                Thread.Sleep(this.INIClient.EnqueueIntervalMilliseconds);
            }
            // The item and its bytes are added together under the queue lock.
            lock (m_Queue)
            {
                m_Queue.Enqueue(inClientQueueInstance);
                this.AddCurrentQueueDataLength(inClientQueueInstance.EnqueueDataLength);
            }

        }
        /// <summary>キュー内のキュー件数を取得</summary>
        public int QueueCount
        {
            get
            {
                lock (m_Queue)
                {
                    return m_Queue.Count;
                }
            }
        }
        /// <summary>
        /// キューからデータを取出す時に使用するメソッド
        /// </summary>
        public ClientQueueInstanceBase Dequeue()
        {
            lock (m_Queue)
            {
                // An empty queue gives null instead of throwing. Dequeue does not lower
                // CurrentQueueDataLength; that happens only through
                // SubtractCurrentQueueDataLength.
                if (m_Queue.Count == 0) return null;
                return m_Queue.Dequeue();
            }
        }
        #endregion
    }
}

/*
 * Runs as a watchdog beside the loader thread and worker threads of a ClientQueueControlBase. It
 * sleeps in half-second steps and returns quietly once every child thread has ended; otherwise it
 * calls the derived heartbeat API at the end of each interval. When that API stops answering
 * Running, it requests a cancel on the queue controller and waits for all threads to finish. An
 * exception instead records an abort and waits in the same way. MethodName is taken from the queue
 * controller, so log lines carry the controller's name.
 */
using System;
using System.Linq;
using System.Threading;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>クライアント操作クラスの子スレッドとなるハートビートベースクラスです。</summary>
    public abstract class ClientHeartBeatBase : DTSWriteMessageBase
    {
        /// <summary>ハートビートのAPIを呼び出すメソッド</summary>
        public abstract HeartBeatResult CallAPI_HeartBeat();

        /// <summary>親クライアントのインスタンス</summary>
        public ClientControlBase ClientControl { get; private set; }
        /// <summary>キュー管理インスタンス</summary>
        public ClientQueueControlBase ClientQueueControl { get; private set; }

        /// <summary>プロパティ : メソッド名#スレッド番号 。</summary>
        /// <remarks>Queue処理の ClientQueueControlBase.MethodName を返します</remarks>
        public override string MethodName { get { return this.ClientQueueControl.MethodName; } }

        /// <summary>コンストラクタ</summary>
        /// <param name="inClientControl">親クライアントのインスタンス</param>
        /// <param name="inClientQueueControl">キュー管理インスタンス</param>
        public ClientHeartBeatBase(ClientControlBase inClientControl, ClientQueueControlBase inClientQueueControl) : base()
        {
            this.AddRelease(this.doRelease);
            this.ClientControl = inClientControl;
            this.ClientQueueControl = inClientQueueControl;
        }
        /// <summary>デストラクタ時</summary>
        private void doRelease()
        { }
        /// <summary>実処理を行うメソッド</summary>
        public void Exec()
        {
            try
            {
                this.WriteInformationMessage("HeartBeat", 4000);
                do
                {
                    //INIClient.HeartBeatIntervalSeconds秒間、INIClient.HeartBeatIntervalSeconds * 2回チェック
                    for (int i = 0; i < this.ClientQueueControl.INIClient.HeartBeatIntervalSeconds * 2; i++)
                    {
                        // One interval is HeartBeatIntervalSeconds * 2 half-second sleeps; e.g. 30
                        // seconds gives 60 checks, so the end of all threads is noticed within
                        // about half a second.
                        Thread.Sleep(500);
                        if (this.doAllThreadClose())
                        {
                            // Threads that ended because of a stop request log a warning; threads
                            // that finished on their own log information.
                            if (this.ClientQueueControl.StopRequest)
                            {
                                this.WriteWarningMessage("HeartBeat", 4910);
                            }
                            else
                            {
                                this.WriteInformationMessage("HeartBeat", 4900);
                            }
                            return;
                        }
                    }
                } while (this.CallAPI_HeartBeat() == HeartBeatResult.Running);      //ハートビートのAPI（CallAPI_HeartBeat）を呼び出す
                // Reached only when the heartbeat API returns something other than Running.
                this.WriteWarningMessage("HeartBeat", 4100);

                // The cancel reaches the loader and the workers through StopRequest, and the wait
                // below then blocks until they have stopped.
                this.ClientQueueControl.SetCancel();
                this.doWaitAllThreadClose();

                this.WriteWarningMessage("HeartBeat", 4930);
            }
            catch (Exception lException)
            {
                // SetAbort keeps the first abort reason and clears any cancel, so this exception
                // becomes the recorded cause unless an abort was already set.
                this.ClientQueueControl.SetAbort(lException);
                this.WriteErrorExceptionMessage("HeartBeat", string.Empty, lException);
                this.doWaitAllThreadClose();
                this.WriteWarningMessage("HeartBeat", 4920);
            }
        }

        private bool doAllThreadClose()
        {
            // True only when the loader thread and every worker report not alive; the first live
            // thread ends the check.
            if (this.ClientQueueControl.LoadQueueThread.IsAlive) return false;
            foreach (ClientQueueWorkerBase lClientQueueWork in this.ClientQueueControl.ClientQueueWorkers)
            {
                if (lClientQueueWork.IsAlive) return false;
            }
            return true;
        }
        private void doWaitAllThreadClose()
        {
            // The joins have no timeout, so this returns only after each thread has exited.
            this.ClientQueueControl.LoadQueueThread.Join();
            foreach (ClientQueueWorkerBase lClientQueueWork in this.ClientQueueControl.ClientQueueWorkers)
            {
                lClientQueueWork.Join();
            }
        }
    }
}

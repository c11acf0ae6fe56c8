/*
 * Runs one transfer worker thread that takes items from a shared ClientQueueControlBase queue and
 * passes each one through the subclass's CallS3_1st, CallS3_2nd and AfterS3 steps. Start must be
 * called before anything else, since the loop reads ClientQueueControl from its first step.
 * Workers that share one control coordinate by locking its ClientQueueWorkers array. They switch
 * themselves on or off so that EnableWorkerThreadCount follows AvailableWorkerThreadCount. After
 * each item they add their measured throughput to PerformanceList and recompute
 * AvailableWorkerThreadCount from TransportInfo.TargetPerformance. Storage calls go through a
 * retry wrapper that owns this worker's S3Client: it disposes the client after any failure and
 * creates a new one before the next attempt.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using lorrevia.com.Bridge.Common;
using lorrevia.com.UCS.Rest;
using lorrevia.com.AWS.Common;

namespace lorrevia.com.DTS.Common {
	public abstract class ClientQueueWorkerBase : DTSWriteMessageBase {
		/// <summary>
		/// ClientQueueControlを取得します。
		/// </summary>
		public ClientQueueControlBase ClientQueueControl { get; private set; }
		/// <summary>
		/// 稼働中か否かを取得します。
		/// </summary>
		public bool Enable { get; private set; }
		/// <summary>
		/// 直前の転送性能
		/// </summary>
		public double Performance { get; private set; }
		//========== ========== ========== ==========
		private string m_MethodName;
		public override string MethodName {
			get { return this.m_MethodName; }
		}
		public ClientQueueWorkerBase(string inMethodName) {
			// doRelase, registered through AddRelease, disposes the S3Client if one is still held
			// when the worker is released.
			this.AddRelease(new ReleaseMethod(this.doRelase));
			this.Enable = false;
			this.m_MethodName = inMethodName;
			// The thread is created but not started; Start launches it, and because a Thread can
			// be started only once, each worker instance runs its loop at most once.
			this.m_Thread = new Thread(this.doLoop);
		}
		/// <summary>
		/// 終了時の後始末
		/// </summary>
		private void doRelase() {
			this.doDisposeS3Client();
		}
		//========== ==========
		//========== ==========
		/// <summary>
		/// Callの前半(転送処理)
		/// </summary>
		public abstract void CallS3_1st(ClientQueueInstanceBase inClientQueueInstance);
		/// <summary>
		/// Callの後半(取得処理)
		/// </summary>
		/// <returns></returns>
		public abstract void CallS3_2nd(ClientQueueInstanceBase inClientQueueInstance);
		/// <summary>
		/// S3への転送完了後の最終処理を行います。
		/// </summary>
		/// <param name="inClientQueueInstance"></param>
		public abstract void AfterS3(ClientQueueInstanceBase inClientQueueInstance);
		//========== ==========
		//========== ==========
		/// <summary>
		/// スレッドが生存しているかを判定します。
		/// </summary>
		public bool IsAlive {
			get { return this.m_Thread.IsAlive; }
		}
		private Thread m_Thread;
		public void Start(ClientQueueControlBase inClientQueueControl) {
			this.ClientQueueControl = inClientQueueControl;
			// Performance is seeded with the piece length so it holds a byte figure before the
			// first item has been measured.
			this.Performance = this.ClientQueueControl.TransportInfo.PieceLength;
			// ClientQueueControl is assigned before the thread starts because doLoop dereferences
			// it immediately.
			this.m_Thread.Start();
		}
		public void Join() {
			this.m_Thread.Join();
		}
		/// <summary>
		/// Each pass checks for a stop request, rebalances the enabled-worker count, then either
		/// idles or processes one dequeued item. The loop ends only by returning: on a stop
		/// request, on finished input, on a failed storage step, or through the catch block.
		/// </summary>
		private void doLoop() {
			try {
				this.WriteInformationMessage("ClientQueueWorker", 2000);
				while (true) {
					//========== 中止指示確認
					if (this.ClientQueueControl.StopRequest) {
						this.WriteWarningMessage("ClientQueueWorker", 2910);
						return;
					}
					//========== ワーカースレッド数の調整
					lock (this.ClientQueueControl.ClientQueueWorkers) {
						if (this.Enable) {
							if (this.ClientQueueControl.EnableWorkerThreadCount > this.ClientQueueControl.AvailableWorkerThreadCount) {
								this.Enable = false;
								this.ClientQueueControl.EnableWorkerThreadCount -= 1;
								this.WriteWarningMessage("ClientQueueWorker", 2010, this.ClientQueueControl.EditedEnableWorkerThreadCount);
							}
						} else {
							if (this.ClientQueueControl.EnableWorkerThreadCount < this.ClientQueueControl.AvailableWorkerThreadCount) {
								this.Enable = true;
								this.ClientQueueControl.EnableWorkerThreadCount += 1;
								this.WriteInformationMessage("ClientQueueWorker", 2020, this.ClientQueueControl.EditedEnableWorkerThreadCount);
							}
						}
					}
					//========== 自分が処理を担当するか確認
					if (!this.Enable) {
						//========== 稼働しない場合
						if (this.ClientQueueControl.EnqueueComplete && this.ClientQueueControl.QueueCount == 0) {
							this.WriteInformationMessage("ClientQueueWorker", 2900);
							return;
						}
						Thread.Sleep(this.ClientQueueControl.INIClient.QueueIntervalMilliseconds);
						continue;
					}
					//========== データを取得して処理を開始する
					ClientQueueInstanceBase myClientQueueInstance = this.ClientQueueControl.Dequeue();
					// A null item while enqueueing is still open means the producer has not caught
					// up, so the worker polls again after QueueIntervalMilliseconds.
					if (myClientQueueInstance == null) {
						//========== S3のキーに転送するデータがない場合
						if (this.ClientQueueControl.EnqueueComplete) {
							this.WriteInformationMessage("ClientQueueWorker", 2900);
							return;
						}
						Thread.Sleep(this.ClientQueueControl.INIClient.QueueIntervalMilliseconds);
						continue;
					}
					this.WriteInformationMessage("ClientQueueWorker", 2100, myClientQueueInstance.KeyRec.AccessKey);
					//========== S3の転送開始時間を取得
					UTCDateTime tBegin = UTCDateTime.NowDateTime;
					//========== S3へキーの送信 ⇒ キー属性の取得
					if (!this.doStorageAccess_RetryControl("CallS3_1st", this.CallS3_1st, myClientQueueInstance)) {
						return;
					}
					//========== 中止指示確認
					if (this.ClientQueueControl.StopRequest) {
						this.WriteWarningMessage("ClientQueueWorker", 2910);
						return;
					}
					//========== キー属性の取得 ⇒ S3の後始末
					if (!this.doStorageAccess_RetryControl("CallS3_2nd", this.CallS3_2nd, myClientQueueInstance)) {
						return;
					}
					//========== 中止指示確認
					if (this.ClientQueueControl.StopRequest) {
						this.WriteWarningMessage("ClientQueueWorker", 2910);
						return;
					}
					//========== AFter
					this.AfterS3(myClientQueueInstance);
					//========== 中止指示確認
					if (this.ClientQueueControl.StopRequest) {
						this.WriteWarningMessage("ClientQueueWorker", 2910);
						return;
					}
					//========== S3の転送終了時間を取得
					TimeSpan tTimeSpan = UTCDateTime.NowDateTime.DateTime - tBegin.DateTime;
					this.WriteInformationMessage("ClientQueueWorker", 2110, myClientQueueInstance.KeyRec.AccessKey, myClientQueueInstance.EditedAccessDataLength, tTimeSpan.TotalMilliseconds.ToString("#,##0"));
					// Items that finish in under a second are padded to a full second, and their
					// byte count is taken as bytes per second; slower items divide bytes by
					// elapsed seconds. Example: 8,388,608 bytes in 400 ms sleeps 600 ms and
					// records 8,388,608; the same bytes in 2,000 ms record 4,194,304.
					if (tTimeSpan.TotalMilliseconds < 1000) {
						//========== 1秒以内に終了した場合の調整
						Int32 iRemain = (int)tTimeSpan.TotalMilliseconds;
						iRemain = 1000 - iRemain;
						if (iRemain >= 1) {
							Thread.Sleep(iRemain);
						}
						this.Performance = myClientQueueInstance.AccessDataLength;
					} else {
						Double tPerformance = myClientQueueInstance.AccessDataLength;
						tPerformance /= tTimeSpan.TotalSeconds;
						this.Performance = tPerformance;
					}
					//========== キー転送の過不足を確認
					if (this.ClientQueueControl.EnqueueComplete && this.ClientQueueControl.QueueCount == 0) {
						this.WriteInformationMessage("ClientQueueWorker", 2900);
						return;
					}
					//========== ワーカースレッド数の調整
					lock (this.ClientQueueControl.ClientQueueWorkers) {
						//========== ワーカースレッド数の調整
						if (this.ClientQueueControl.PerformanceList.Count >= this.ClientQueueControl.INIClient.PerformanceAverageCount) {
							this.ClientQueueControl.PerformanceList.RemoveAt(0);
						}
						this.ClientQueueControl.PerformanceList.Add(this.Performance);
						Double tPerformanceOnce = this.ClientQueueControl.PerformanceAverage;
						// tPerformanceRunning is used only in the log messages below: the average
						// per-worker rate times the current available count.
						Double tPerformanceRunning = tPerformanceOnce * this.ClientQueueControl.AvailableWorkerThreadCount;
						// The new count is how many workers at the average rate reach the target,
						// truncated and clamped to between one and the number of workers. Example:
						// a target of 12,582,912 bytes/s with an average of 4,194,304 gives 3; an
						// average of 2,000,000 gives 6, cut to the array length if that is
						// smaller.
						Int32 tWorkerThreadCount = (Int32)(this.ClientQueueControl.TransportInfo.TargetPerformance / tPerformanceOnce);
						if (tWorkerThreadCount < 1) {
							tWorkerThreadCount = 1;
						} else if (tWorkerThreadCount > this.ClientQueueControl.ClientQueueWorkers.Length) {
							tWorkerThreadCount = this.ClientQueueControl.ClientQueueWorkers.Length;
						}
						// The three branches differ only in log level and message: count
						// unchanged, decreasing, or increasing.
						if (this.ClientQueueControl.AvailableWorkerThreadCount == tWorkerThreadCount) {
							this.WriteInformationMessage("ClientQueueWorker", 2220
								, this.ClientQueueControl.TransportInfo.EditedTargetPerformance
								, FileControl.EditFileSizeExtension((Int64)tPerformanceRunning)
								, this.ClientQueueControl.EditedAvailableWorkerThreadCount
								, tWorkerThreadCount.ToString("#,##0")
							);
						} else if (this.ClientQueueControl.AvailableWorkerThreadCount > tWorkerThreadCount) {
							this.WriteWarningMessage("ClientQueueWorker", 2200
								, this.ClientQueueControl.TransportInfo.EditedTargetPerformance
								, FileControl.EditFileSizeExtension((Int64)tPerformanceRunning)
								, this.ClientQueueControl.EditedAvailableWorkerThreadCount
								, tWorkerThreadCount.ToString("#,##0")
							);
						} else {
							this.WriteWarningMessage("ClientQueueWorker", 2210
								, this.ClientQueueControl.TransportInfo.EditedTargetPerformance
								, FileControl.EditFileSizeExtension((Int64)tPerformanceRunning)
								, this.ClientQueueControl.EditedAvailableWorkerThreadCount
								, tWorkerThreadCount.ToString("#,##0")
							);
						}
						// This sets only the goal; workers reach it one at a time through the
						// enable/disable step at the top of their loops.
						this.ClientQueueControl.AvailableWorkerThreadCount = tWorkerThreadCount;
					}
				}
			} catch (Exception tException) {
				// Only the first failure records the abort and logs as an error; workers that fail
				// after an abort is set log a warning instead.
				if (this.ClientQueueControl.Abort) {
					this.WriteWarningExceptionMessage("ClientQueueWorker", string.Empty, tException);
				} else {
					this.ClientQueueControl.SetAbort(tException);
					this.WriteErrorExceptionMessage("ClientQueueWorker", string.Empty, tException);
				}
				this.WriteWarningMessage("ClientQueueWorker", 2920);
			}
		}
		public delegate void StorageAccess(ClientQueueInstanceBase inClientQueueInstance);
		/// <summary>
		/// Retries only AWSRestException with status 500 or 503, and exceptions that are neither
		/// AWSRestException nor UserException; it returns true on success and false on a stop
		/// request or a final failure. tRetry counts attempts, so with MaximumRetry 3 the step runs
		/// up to four times: failures 1 to 3 log Retry[n/3] and sleep RetryIntervalMilliseconds,
		/// and the fourth is reported as Retry Over.
		/// </summary>
		private Boolean doStorageAccess_RetryControl(string inThreadName, StorageAccess inStorageAccess, ClientQueueInstanceBase inClientQueueInstance) {
			Int64 tRetry = 0;
			while (true) {
				tRetry += 1;
				try {
					if (this.ClientQueueControl.StopRequest) {
						return false;
					}
					// The client is created lazily, so the first attempt and every attempt after a
					// failure build a fresh one.
					if (this.S3Client == null) {
						this.doCreateS3Client();
					}
					inStorageAccess(inClientQueueInstance);
					//========== 正常終了
					return true;
				} catch (Exception tException) {
					// The client is dropped on every failure, whatever its kind, so a failed
					// client is not used for the next attempt.
					this.doDisposeS3Client();
					StringBuilder tMessage = new StringBuilder();
					tMessage.Append("Occurred Exception (%RetryMode%) ");
					tMessage.Append(this.ClientQueueControl.MethodName);
					tMessage.Append(Environment.NewLine);
					tMessage.Append(tException.Message);
					tMessage.Append(Environment.NewLine);
					tMessage.Append("Key;");
					tMessage.Append(inClientQueueInstance.KeyRec.AccessKey);
					string tMessageString = tMessage.ToString();
					// Other HTTP statuses, such as 403 or 404, abort at once without retry; 500
					// and 503 fall through to the retry count below.
					if (tException is AWSRestException) {
						AWSRestException tAWSRestException = (AWSRestException)tException;
						if (tAWSRestException.HttpStatus != HttpStatusCode.InternalServerError
						&& tAWSRestException.HttpStatus != HttpStatusCode.ServiceUnavailable) {
							tMessageString = tMessageString.Replace("%RetryMode%", "AWS Access Error");
							if (this.ClientQueueControl.Abort) {
								this.WriteWarningExceptionMessage(inThreadName, tMessageString, tException);
							} else {
								this.ClientQueueControl.SetAbort(tException);
								this.WriteErrorExceptionMessage(inThreadName, tMessageString, tException);
							}
							return false;
						}
					} else if (tException is UserException) {
						tMessageString = tMessageString.Replace("%RetryMode%", "Occurrd UserException");
						if (this.ClientQueueControl.Abort) {
							this.WriteWarningExceptionMessage(inThreadName, tMessageString, tException);
						} else {
							this.ClientQueueControl.SetAbort(tException);
							this.WriteErrorExceptionMessage(inThreadName, tMessageString, tException);
						}
						return false;
					}
					if (tRetry > this.ClientQueueControl.INIClient.MaximumRetry) {
						tMessageString = tMessageString.Replace("%RetryMode%", "Retry Over");
						if (this.ClientQueueControl.Abort) {
							this.WriteWarningExceptionMessage(inThreadName, tMessageString, tException);
						} else {
							this.ClientQueueControl.SetAbort(tException);
							this.WriteErrorExceptionMessage(inThreadName, tMessageString, tException);
						}
						return false;
					}
					tMessageString = tMessageString.Replace("%RetryMode%", "Retry[" + tRetry.ToString() + "/" + this.ClientQueueControl.INIClient.MaximumRetry.ToString() + "]");
					this.WriteWarningExceptionMessage(inThreadName, tMessageString, tException);
					Thread.Sleep(this.ClientQueueControl.INIClient.RetryIntervalMilliseconds);
				}
			}
		}
		//========== ========== ========== ==========
		//========== ==========
		/// <summary>
		/// S3Clientを取得します。
		/// </summary>
		public S3Client S3Client { get; private set; }
		private void doCreateS3Client() {
			this.S3Client = new S3Client(this.ClientQueueControl.StorageAccessInfo.S3AccessKey
				, this.ClientQueueControl.StorageAccessInfo.S3SecretAccessKey
				, this.ClientQueueControl.StorageAccessInfo.S3RegionSystemName
				, this.ClientQueueControl.TransportInfo.SpecifiedInfo.TransferAcceleration
				, this.ClientQueueControl.TransportInfo.SpecifiedInfo.HttpTimeoutMilliseconds
				);
		}
		/// <summary>
		/// Does nothing when no client is held, so it can run both after failures and at release.
		/// </summary>
		private void doDisposeS3Client() {
			if (this.S3Client == null) {
				return;
			}
			this.S3Client.Dispose();
			this.S3Client = null;
		}
	}
}

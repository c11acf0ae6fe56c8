/*
 * Turns the INI and SpecifiedInfo settings into the figures a transfer run uses: target throughput
 * in bytes per second, piece length, worker thread count and maximum queued data length. A
 * subclass supplies the piece and queue lengths and must call Load to fill these properties.
 * ClientQueueWorkerBase reads TargetPerformance to size its worker pool and uses PieceLength as
 * its starting throughput estimate.
 */
using System;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common {
	public abstract class TransportInfo : DTSWriteMessageBase {
		/// <summary>
		/// INIを取得します。
		/// </summary>
		public INIClientBase INIClient { get; private set; }
		/// <summary>
		/// 引数、INIから算出された転送設定を取得します。
		/// </summary>
		public SpecifiedInfo SpecifiedInfo { get; private set; }
		/// <summary>
		/// 目標性能の取得
		/// </summary>
		public Int64 TargetPerformance { get; private set; }
		/// <summary>
		/// 目標性能の表示用文字列の取得
		/// </summary>
		public string EditedTargetPerformance {
			get { return FileControl.EditFileSizeExtension(this.TargetPerformance) + "/sec"; }
		}
		/// <summary>
		/// 一度に処理するデータ長を取得します。
		/// </summary>
		public Int32 PieceLength { get; private set; }
		/// <summary>
		/// 一度に処理するデータ長の表示用文字列の取得
		/// </summary>
		public string EditedPieceLength {
			get { return FileControl.EditFileSizeExtension(this.PieceLength); }
		}
		public Int64 MaximumQueueDataLength { get; private set; }
		/// <summary>
		/// キューで扱うデータ長の表示用文字列の取得
		/// </summary>
		public string EditedMaximumQueueDataLength {
			get { return FileControl.EditFileSizeExtension(this.MaximumQueueDataLength); }
		}
		/// <summary>
		/// ワーカースレッド数を取得します。
		/// </summary>
		public Int32 WorkerThreadCount { get; set; }
		/// <summary>
		/// ワーカースレッド数の表示用文字列の取得
		/// </summary>
		public string EditedWorkerThreadCount {
			get { return this.WorkerThreadCount.ToString("#,##0"); }
		}
		//========== ==========
		public override string MethodName {
			get { return "TransportInfo"; }
		}
		public TransportInfo(INIClientBase inINIClient, SpecifiedInfo inSpecifiedInfo) {
			this.INIClient = inINIClient;
			this.SpecifiedInfo = inSpecifiedInfo;
		}
		//========== ==========
		protected abstract Int32 GetPieceLength();    // 一度に送るデータ長
		protected abstract Int64 GetMaximumQueueDataLength();
		/// <summary>
		/// Order matters for subclasses: GetPieceLength runs after TargetPerformance is set, and
		/// GetMaximumQueueDataLength runs after PieceLength and WorkerThreadCount are set.
		/// </summary>
		protected void Load() {
			this.WriteInformationMessage("Load", 1000);
			Int32 tNetworkBandwidthMbps;
			if (this.SpecifiedInfo.NetworkBandwidthMbps == null) {
				tNetworkBandwidthMbps = this.INIClient.Default_NetworkBandwidthMbps;
			} else {
				tNetworkBandwidthMbps = this.SpecifiedInfo.NetworkBandwidthMbps.Value;
			}
			Int32 tMegaBytesPerSecond;
			// Example: 100 Mbps specified is amended to 96, giving 12 MB/s and a target of
			// 12,582,912 bytes/s; anything under 8 Mbps gives 0, which is raised to 1 MB/s. The
			// INI default skips the multiple-of-8 amendment, but this division drops the remainder
			// anyway.
			tMegaBytesPerSecond = tNetworkBandwidthMbps / 8; //1バイト＝8bit
			if (tMegaBytesPerSecond < 1) {
				tMegaBytesPerSecond = 1;
			}
			this.TargetPerformance = (Int64)tMegaBytesPerSecond * 1024 * 1024;
			this.WriteInformationMessage("Load", 1010, this.EditedTargetPerformance);
			this.PieceLength = this.GetPieceLength(); //1コミットで処理するデータ長
			this.WriteInformationMessage("Load", 1020, this.EditedPieceLength);
			if (this.SpecifiedInfo.WorkerThreadCount == null) {
				this.WorkerThreadCount = this.INIClient.Default_WorkerThreadCount;
			} else {
				this.WorkerThreadCount = (Int32)this.SpecifiedInfo.WorkerThreadCount;
			}
			this.WriteInformationMessage("Load", 1030, this.EditedWorkerThreadCount);
			this.MaximumQueueDataLength = this.GetMaximumQueueDataLength();
			this.WriteInformationMessage("Load", 1040, this.EditedMaximumQueueDataLength);
		}
	}
}

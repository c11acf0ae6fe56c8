/*
 * Holds the transfer settings given as arguments or in the INI, with null meaning a value was not
 * given, and can carry them as one encoded string. EncodeString packs six fields into a BSTRX
 * string and the string constructor unpacks it, keeping raw values. The bandwidth, cache and
 * piece-length getters return amended values. TransportInfo.Load reads these getters and falls
 * back to INI defaults for null fields.
 */
using System;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common {
	/// <summary>
	/// 引数、INIから算出された転送設定を扱うクラスです。
	/// </summary>
	public class SpecifiedInfo {
		/// <summary>
		/// Leaves every tuning value unspecified and acceleration off; only the timeout is set.
		/// </summary>
		public SpecifiedInfo(Int32 inHttpTimeoutSeconds) {
			this.NetworkBandwidthMbps = null;
			this.WorkerThreadCount = null;
			this.DataCacheLengthMB = null;
			this.PieceLengthMB = null;
			this.TransferAcceleration = false;
			this.HttpTimeoutSeconds = inHttpTimeoutSeconds;
		}
		public SpecifiedInfo(Int32? inNetworkBandwidthMbps, Int32? inWorkerThreadCount, Int32? inDataCacheLengthMB, Int32? inPieceLengthMB, Boolean inTransferAcceleration, Int32 inHttpTimeoutSeconds) {
			this.m_NetworkBandwidthMbps = inNetworkBandwidthMbps;
			this.WorkerThreadCount = inWorkerThreadCount;
			this.m_DataCacheLengthMB = inDataCacheLengthMB;
			this.m_PieceLengthMB = inPieceLengthMB;
			this.TransferAcceleration = inTransferAcceleration;
			this.HttpTimeoutSeconds = inHttpTimeoutSeconds;
		}
		/// <summary>
		/// The field order must match the getter: bandwidth, worker count, cache, piece length,
		/// acceleration, timeout. An empty field decodes to null, and a malformed number or flag
		/// makes Int32.Parse or Boolean.Parse throw.
		/// </summary>
		public SpecifiedInfo(String inEncodeString) {
			this.EncodeString = inEncodeString;
		}
		public string EncodeString {
			get {
				BSTRX tBSTRX = new BSTRX(6);
				// The raw fields are encoded rather than the amended getter values, so decoding
				// gives back exactly what was specified.
				tBSTRX[0] = this.doGetIntString(this.m_NetworkBandwidthMbps);
				tBSTRX[1] = this.doGetIntString(this.WorkerThreadCount);
				tBSTRX[2] = this.doGetIntString(this.m_DataCacheLengthMB);
				tBSTRX[3] = this.doGetIntString(this.m_PieceLengthMB);
				tBSTRX[4] = this.TransferAcceleration.ToString();
				tBSTRX[5] = this.HttpTimeoutSeconds.ToString();
				return tBSTRX.Base64Extension;
			}
			private set {
				BSTRX tBSTRX = new BSTRX(value, BSTRX.StringStyle.Base64Extension);
				this.m_NetworkBandwidthMbps = this.doGetInt(tBSTRX[0]);
				this.WorkerThreadCount = this.doGetInt(tBSTRX[1]);
				this.m_DataCacheLengthMB = this.doGetInt(tBSTRX[2]);
				this.m_PieceLengthMB = this.doGetInt(tBSTRX[3]);
				this.TransferAcceleration = Boolean.Parse(tBSTRX[4]);
				this.HttpTimeoutSeconds = Int32.Parse(tBSTRX[5]);
			}
		}
		private string doGetIntString(Int32? inInt) {
			if (inInt == null) {
				return string.Empty;
			}
			return inInt.ToString();
		}
		private Int32? doGetInt(string inString) {
			if (string.IsNullOrEmpty(inString)) {
				return null;
			}
			return Int32.Parse(inString);
		}
		//========== ==========
		private Int32? m_NetworkBandwidthMbps;
		public Int32? NetworkBandwidthMbps {
			get { return SpecifiedInfo.Amend_NetworkBandwidthMbps(this.m_NetworkBandwidthMbps); }
			internal set { this.m_NetworkBandwidthMbps = value; }
		}
		/// <summary>
		/// ワーカースレッド数を取得します。
		/// </summary>
		public int? WorkerThreadCount { get; internal set; }
		private int? m_DataCacheLengthMB;
		/// <summary>
		/// データキャッシュ長をMB単位で取得します。
		/// </summary>
		public int? DataCacheLengthMB {
			get { return SpecifiedInfo.Amend_DataCacheLengthMB(this.m_DataCacheLengthMB); }
			internal set { this.m_DataCacheLengthMB = value; }
		}
		private int? m_PieceLengthMB;
		/// <summary>
		/// 一度に転送するデータ長をMB単位で取得します。
		/// </summary>
		public int? PieceLengthMB {
			get { return SpecifiedInfo.Amend_PieceLengthMB(this.m_PieceLengthMB); }
			internal set { this.m_PieceLengthMB = value; }
		}
		//========== ==========
		/// <summary>
		/// Transfer Acceleration を使用するか否かを示す値。
		/// </summary>
		public bool TransferAcceleration { get; set; }
		//========== ==========
		/// <summary>
		/// RESTサーバに対するタイムアウト時間を秒数で取得します。
		/// </summary>
		public int HttpTimeoutSeconds { get; private set; }
		/// <summary>
		/// RESTサーバに対するタイムアウト時間をミリ秒数で取得します。
		/// </summary>
		public int HttpTimeoutMilliseconds {
			get { return this.HttpTimeoutSeconds * 1000; }
		}
		//========== ==========
		public static int? Amend_NetworkBandwidthMbps(Int32? inNetworkBandwidthMbps) {
			if (inNetworkBandwidthMbps == null) {
				return null;
			}
			// Integer division rounds down to a multiple of 8: for example, 100 becomes 96 and 7
			// becomes 0.
			return inNetworkBandwidthMbps.Value / 8 * 8;
		}
		public static int? Amend_DataCacheLengthMB(Int32? inDataCacheLengthMB) {
			if (inDataCacheLengthMB == null) {
				return null;
			}
			Int32 tDataCacheLengthMB = (Int32)inDataCacheLengthMB;
			// Values below 64 are raised to 64, so 32 becomes 64; larger values pass through
			// unchanged.
			if (tDataCacheLengthMB < 64) {
				tDataCacheLengthMB = 64;
			}
			return tDataCacheLengthMB;
		}
		public static int? Amend_PieceLengthMB(Int32? inPieceLengthMB) {
			if (inPieceLengthMB == null) {
				return null;
			}
			Int32 tPieceLengthMB = (Int32)inPieceLengthMB;
			// Rounds down to the nearest of 32, 16, 8, 4 or 1: for example, 20 becomes 16, 40
			// becomes 32, and 3, 0 or a negative value become 1.
			if (tPieceLengthMB > 31) {
				tPieceLengthMB = 32;
			} else if (tPieceLengthMB > 15) {
				tPieceLengthMB = 16;
			} else if (tPieceLengthMB > 7) {
				tPieceLengthMB = 8;
			} else if (tPieceLengthMB > 3) {
				tPieceLengthMB = 4;
			} else {
				tPieceLengthMB = 1;
			}
			return tPieceLengthMB;
		}
	}
}

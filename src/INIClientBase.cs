/*
 * Keeps a program's tuning settings in an INI file and tracks which ones changed, so that only
 * those are written back. The constructor opens the file named by the derived class's FileName in
 * the environment's INI folder and calls Load. Load reads every key with a fallback default,
 * checks and creates the temp folder, and then clears all change flags. Property setters store a
 * new value and raise its flag, and Save writes the flagged keys, saves the file and clears the
 * flags. CleanContinueFille deletes stale continuation and key files from the temp folder, judged
 * by their last write time.
 */
using System;
using System.IO;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
	/// <summary>
	/// Derived classes supply the INI file name, the temp folder name, the continuation file
	/// extension and the way a continuation file is removed. FileName and TempFolderName are read
	/// during the base constructor, before any derived constructor body runs, so they must not
	/// depend on state set there.
	/// </summary>
	public abstract class INIClientBase
	{
		#region フィールド
		#region キー
		/// <summary>
		/// Opened once in the constructor and shared by Load and Save; indexing it with a key
		/// constant yields the entry that is read with a default or written back.
		/// </summary>
		protected INIFile INIFile;
		/// <summary>
		/// Each setting uses three members: the key name in the INI file, the cached value, and a
		/// flag that tells Save whether to write that key.
		/// </summary>
		private const string c_MaximumRunCount = "MaximumRunCount";
		private int m_MaximumRunCount;
		private bool m_UpdatedMaximumRunCount;
		private const string c_Default_NetworkBandwidthMbps = "Default_NetworkBandwidthMbps";
		private int m_Default_NetworkBandwidthMbps;
		private bool m_UpdatedDefault_NetworkBandwidthMbps;
		private const string c_Default_WorkerThreadCount = "Default_WorkerThreadCount";
		private int m_Default_WorkerThreadCount;
		private bool m_UpdatedDefault_WorkerThreadCount;
		private const string c_Default_DataCacheLengthMB = "Default_DataCacheLengthMB";
		private int m_Default_DataCacheLengthMB;
		private bool m_UpdatedDefault_DataCacheLengthMB;
		private const string c_WorkerThreadStartIntervalMilliseconds = "WorkerThreadStartIntervalMilliseconds";
		private int m_WorkerThreadStartIntervalMilliseconds;
		private bool m_UpdatedWorkerThreadStartIntervalMilliseconds;
		private const string c_CheckOwnerIntervalSeconds = "CheckOwnerIntervalSeconds";
		private int m_CheckOwnerIntervalSeconds;
		private bool m_UpdatedCheckOwnerIntervalSeconds;
		private const string c_EnqueueIntervalMilliseconds = "EnqueueIntervalMilliseconds";
		private int m_EnqueueIntervalMilliseconds;
		private bool m_UpdatedEnqueueIntervalMilliseconds;
		private const string c_QueueIntervalMilliseconds = "QueueIntervalMilliseconds";
		private int m_QueueIntervalMilliseconds;
		private bool m_UpdatedQueueIntervalMilliseconds;
		private const string c_HeartBeatIntervalSeconds = "HeartBeatIntervalSeconds";
		private int m_HeartBeatIntervalSeconds;
		private bool m_UpdatedHeartBeatIntervalSeconds;
		private const string c_DefaultHttpTimeoutSeconds = "DefaultHttpTimeoutSeconds";
		private int m_DefaultHttpTimeoutSeconds;
		private bool m_UpdatedDefaultHttpTimeoutSeconds;
		private const string c_MaximumRetry = "MaximumRetry";
		private int m_MaximumRetry;
		private bool m_UpdatedMaximumRetry;
		private const string c_RetryIntervalMilliseconds = "RetryIntervalMilliseconds";
		private int m_RetryIntervalMilliseconds;
		private bool m_UpdatedRetryIntervalMilliseconds;
		private const string c_TempFolderPath = "TempFolderPath";
		private string m_TempFolderPath;
		private bool m_UpdatedTempFolderPath;
		/// <summary>
		/// Set only by Load, from TempFolderPath, after the path is checked and the folder created;
		/// assigning TempFolderPath later does not refresh it.
		/// </summary>
		private DirectoryInfo m_TempFolderInfo;
		private const string c_Remove_DTSFileIntervalMinutes = "Remove_DTSFileIntervalMinutes";
		private int m_Remove_DTSFileIntervalMinutes;
		private bool m_UpdatedRemove_DTSFileIntervalMinutes;
		private const string c_Remove_ContinueFileHours = "Remove_ContinueFileHours";
		private int m_Remove_ContinueFileHours;
		private bool m_UpdatedRemove_ContinueFileHours;
		private const string c_Remove_KeyFileHours = "Remove_KeyFileHours";
		private int m_Remove_KeyFileHours;
		private bool m_UpdatedRemove_KeyFileHours;
		private const string c_Remove_LogFileIntervalHours = "Remove_LogFileIntervalHours";
		private int m_Remove_LogFileIntervalHours;
		private bool m_UpdatedRemove_LogFileIntervalHours;
		private const string c_Remove_LogFileKeepLimitDays = "Remove_LogFileKeepLimitDays";
		private int m_Remove_LogFileKeepLimitDays;
		private bool m_UpdatedRemove_LogFileKeepLimitDays;
		private const string c_AcceptCancelComments = "AcceptCancelComments";
		private string m_AcceptCancelComments;
		private bool m_UpdatedAcceptCancelComments;
		private const string c_PerformanceAverageCount = "PerformanceAverageCount";
		private int m_PerformanceAverageCount;
		private bool m_UpdatedPerformanceAverageCount;
		#endregion
		#endregion

		#region プロパティ
		/// <summary>
		/// Used as the INI file name when the constructor opens the file, and in the message of the
		/// exception Load throws for a bad temp folder path.
		/// </summary>
		public abstract string FileName { get; }
		/// <summary>
		/// Combined with the root folder path to form the default TempFolderPath when the INI file
		/// has no such key.
		/// </summary>
		public abstract string TempFolderName { get; }
		/// <summary>
		/// Forms the search pattern "*" plus this extension, which doCleanupContinueFile uses to
		/// find continuation files in the temp folder.
		/// </summary>
		public abstract string ContinueFileExtension { get; }
		/// <summary>
		/// Called once for each continuation file older than the Remove_ContinueFileHours cutoff;
		/// the derived class decides how that file is removed.
		/// </summary>
		protected abstract void RemoveContinueFile(string inFilePath);

		public int MaximumRunCount
		{
			get
			{
				return m_MaximumRunCount;
			}
			set
			{
				// Assigning the current value returns early, so the flag stays clear and Save
				// leaves the key untouched; every setter in this class follows the same pattern.
				if (m_MaximumRunCount == value) return;

				m_MaximumRunCount = value;
				m_UpdatedMaximumRunCount = true;
			}
		}
        public int Default_NetworkBandwidthMbps
        {
            get
            {
                return m_Default_NetworkBandwidthMbps;
            }
            set
            {
                if (m_Default_NetworkBandwidthMbps == value) return;

                m_Default_NetworkBandwidthMbps = value;
                m_UpdatedDefault_NetworkBandwidthMbps = true;
            }
        }
        public int Default_WorkerThreadCount
		{
			get
			{
				return m_Default_WorkerThreadCount;
			}
			set
			{
				if (m_Default_WorkerThreadCount == value) return;

				m_Default_WorkerThreadCount = value;
				m_UpdatedDefault_WorkerThreadCount = true;
			}
		}
		public int Default_DataCacheLengthMB
		{
			get
			{
				return m_Default_DataCacheLengthMB;
			}
			set
			{
				if (m_Default_DataCacheLengthMB == value) return;

				m_Default_DataCacheLengthMB = value;
				m_UpdatedDefault_DataCacheLengthMB = true;
			}
		}
		public int WorkerThreadStartIntervalMilliseconds
		{
			get
			{
				return m_WorkerThreadStartIntervalMilliseconds;
			}
			set
			{
				if (m_WorkerThreadStartIntervalMilliseconds == value) return;

				m_WorkerThreadStartIntervalMilliseconds = value;
				m_UpdatedWorkerThreadStartIntervalMilliseconds = true;
			}
		}
		public int CheckOwnerIntervalSeconds
		{
			get
			{
				return m_CheckOwnerIntervalSeconds;
			}
			set
			{
				if (m_CheckOwnerIntervalSeconds == value) return;

				m_CheckOwnerIntervalSeconds = value;
				m_UpdatedCheckOwnerIntervalSeconds = true;
			}
		}
		public int EnqueueIntervalMilliseconds
		{
			get
			{
				return m_EnqueueIntervalMilliseconds;
			}
			set
			{
				if (m_EnqueueIntervalMilliseconds == value) return;

				m_EnqueueIntervalMilliseconds = value;
				m_UpdatedEnqueueIntervalMilliseconds = true;
			}
		}
		public int QueueIntervalMilliseconds
		{
			get
			{
				return m_QueueIntervalMilliseconds;
			}
			set
			{
				if (m_QueueIntervalMilliseconds == value) return;

				m_QueueIntervalMilliseconds = value;
				m_UpdatedQueueIntervalMilliseconds = true;
			}
		}
		public int HeartBeatIntervalSeconds
		{
			get
			{
				return m_HeartBeatIntervalSeconds;
			}
			set
			{
				if (m_HeartBeatIntervalSeconds == value) return;

				m_HeartBeatIntervalSeconds = value;
				m_UpdatedHeartBeatIntervalSeconds = true;
			}
		}
		public int DefaultHttpTimeoutSeconds
		{
			get
			{
				return m_DefaultHttpTimeoutSeconds;
			}
			set
			{
				if (m_DefaultHttpTimeoutSeconds == value) return;

				m_DefaultHttpTimeoutSeconds = value;
				m_UpdatedDefaultHttpTimeoutSeconds = true;
			}
		}
		public int MaximumRetry
		{
			get
			{
				return m_MaximumRetry;
			}
			set
			{
				if (m_MaximumRetry == value) return;

				m_MaximumRetry = value;
				m_UpdatedMaximumRetry = true;
			}
		}
		public int RetryIntervalMilliseconds
		{
			get
			{
				return m_RetryIntervalMilliseconds;
			}
			set
			{
				if (m_RetryIntervalMilliseconds == value) return;

				m_RetryIntervalMilliseconds = value;
				m_UpdatedRetryIntervalMilliseconds = true;
			}
		}
		public string TempFolderPath
		{
			get
			{
				return m_TempFolderPath;
			}
			set
			{
				// String equality compares contents, so assigning an equal path leaves the flag
				// clear; TempFolderInfo still refers to the folder checked at load time.
				if (m_TempFolderPath == value) return;

				m_TempFolderPath = value;
				m_UpdatedTempFolderPath = true;
			}
		}
		/// <summary>
		/// Read-only view of the checked, existing temp folder that both cleanup methods search.
		/// </summary>
		public DirectoryInfo TempFolderInfo
		{
			get
			{
				return m_TempFolderInfo;
			}
		}
		public int Remove_DTSFileIntervalMinutes
		{
			get
			{
				return m_Remove_DTSFileIntervalMinutes;
			}
			set
			{
				if (m_Remove_DTSFileIntervalMinutes == value) return;

				m_Remove_DTSFileIntervalMinutes = value;
				m_UpdatedRemove_DTSFileIntervalMinutes = true;
			}
		}
		public int Remove_ContinueFileHours
		{
			get
			{
				return m_Remove_ContinueFileHours;
			}
			set
			{
				if (m_Remove_ContinueFileHours == value) return;

				m_Remove_ContinueFileHours = value;
				m_UpdatedRemove_ContinueFileHours = true;
			}
		}
		public int Remove_KeyFileHours
		{
			get
			{
				return m_Remove_KeyFileHours;
			}
			set
			{
				if (m_Remove_KeyFileHours == value) return;

				m_Remove_KeyFileHours = value;
				m_UpdatedRemove_KeyFileHours = true;
			}
		}
		public int Remove_LogFileIntervalHours
		{
			get
			{
				return m_Remove_LogFileIntervalHours;
			}
			set
			{
				if (m_Remove_LogFileIntervalHours == value) return;

				m_Remove_LogFileIntervalHours = value;
				m_UpdatedRemove_LogFileIntervalHours = true;
			}
		}
		public int Remove_LogFileKeepLimitDays
		{
			get
			{
				return m_Remove_LogFileKeepLimitDays;
			}
			set
			{
				if (m_Remove_LogFileKeepLimitDays == value) return;

				m_Remove_LogFileKeepLimitDays = value;
				m_UpdatedRemove_LogFileKeepLimitDays = true;
			}
		}
		public string AcceptCancelComments
		{
			get
			{
				return m_AcceptCancelComments;
			}
			set
			{
				if (m_AcceptCancelComments == value) return;

				m_AcceptCancelComments = value;
				m_UpdatedAcceptCancelComments = true;
			}
		}
		public int PerformanceAverageCount
		{
			get
			{
				return m_PerformanceAverageCount;
			}
			set
			{
				if (m_PerformanceAverageCount == value) return;

				m_PerformanceAverageCount = value;
				m_UpdatedPerformanceAverageCount = true;
			}
		}
		#endregion

		#region 処理
		// INIFileのロード
		protected INIClientBase()
		{
			// Load runs as the last step of base construction, so every property holds a file or
			// default value before any derived constructor body starts.
			this.INIFile = new INIFile(DTSEnvironments.Instance.INIFolderInfo.FullName, FileName, false, false);
			// Because Load is virtual, a derived override also runs here, before its own
			// constructor body and with only its field initializers applied.
			this.Load();
		}
		// 全項目をロード
		protected virtual void Load()
		{
			// Each key is read with the default passed to GetIntSingleValue or
			// GetStringSingleValue. Values go straight into the fields rather than through the
			// setters, so loading raises no change flag.
			this.m_MaximumRunCount = this.INIFile[c_MaximumRunCount].GetIntSingleValue(1);
			// The bandwidth from the file, or 128 when the key is absent, is passed through
			// SpecifiedInfo.Amend_NetworkBandwidthMbps, and the Value it returns is stored.
			this.m_Default_NetworkBandwidthMbps = SpecifiedInfo.Amend_NetworkBandwidthMbps(this.INIFile[c_Default_NetworkBandwidthMbps].GetIntSingleValue(128)).Value;
			// The default worker count is eight per logical processor, capped at 32: 2 processors
			// give 16, while 4 or more give 32.
			int defaultWorkerThreadCount = System.Environment.ProcessorCount * 8;
			if (defaultWorkerThreadCount > 32) defaultWorkerThreadCount = 32;
			this.m_Default_WorkerThreadCount = this.INIFile[c_Default_WorkerThreadCount].GetIntSingleValue(defaultWorkerThreadCount);
			// The default cache size is half of physical memory in MB; for example, 16384 MB of
			// RAM gives 8192. The file or default value is then passed through
			// SpecifiedInfo.Amend_DataCacheLengthMB.
			this.m_Default_DataCacheLengthMB = SpecifiedInfo.Amend_DataCacheLengthMB(this.INIFile[c_Default_DataCacheLengthMB].GetIntSingleValue(doGetPhysicalMemoryMB() / 2)).Value;
			this.m_WorkerThreadStartIntervalMilliseconds = this.INIFile[c_WorkerThreadStartIntervalMilliseconds].GetIntSingleValue(500);
			this.m_CheckOwnerIntervalSeconds = this.INIFile[c_CheckOwnerIntervalSeconds].GetIntSingleValue(900);
			this.m_EnqueueIntervalMilliseconds = this.INIFile[c_EnqueueIntervalMilliseconds].GetIntSingleValue(1000);
			this.m_QueueIntervalMilliseconds = this.INIFile[c_QueueIntervalMilliseconds].GetIntSingleValue(500);
			this.m_HeartBeatIntervalSeconds = this.INIFile[c_HeartBeatIntervalSeconds].GetIntSingleValue(5);
			this.m_DefaultHttpTimeoutSeconds = this.INIFile[c_DefaultHttpTimeoutSeconds].GetIntSingleValue(30);
			this.m_MaximumRetry = this.INIFile[c_MaximumRetry].GetIntSingleValue(16);
			this.m_RetryIntervalMilliseconds = this.INIFile[c_RetryIntervalMilliseconds].GetIntSingleValue(500);
			// The default temp path is the root folder path combined with the derived class's
			// TempFolderName.
			this.m_TempFolderPath = this.INIFile[c_TempFolderPath].GetStringSingleValue(Path.Combine(BRGEnvironments.RootFolderPath, this.TempFolderName));
			// A path that fails the check stops loading with a UserException that names the INI
			// file and the path; on success the out argument fills m_TempFolderInfo.
			if (FileControl.CheckFolderPath(m_TempFolderPath, out m_TempFolderInfo) != CheckPathResultCode.Success) throw new UserException(FileName + "/TempFolderPath Error:" + this.m_TempFolderPath);
			// Creating the folder here lets the cleanup methods call GetFiles on it without first
			// checking that it exists.
			if (this.m_TempFolderInfo.Exists == false) this.m_TempFolderInfo.Create();
			this.m_Remove_DTSFileIntervalMinutes = this.INIFile[c_Remove_DTSFileIntervalMinutes].GetIntSingleValue(120);
			this.m_Remove_ContinueFileHours = this.INIFile[c_Remove_ContinueFileHours].GetIntSingleValue(240);
			this.m_Remove_KeyFileHours = this.INIFile[c_Remove_KeyFileHours].GetIntSingleValue(360);
			this.m_Remove_LogFileIntervalHours = this.INIFile[c_Remove_LogFileIntervalHours].GetIntSingleValue(24);
			this.m_Remove_LogFileKeepLimitDays = this.INIFile[c_Remove_LogFileKeepLimitDays].GetIntSingleValue(5);
			this.m_AcceptCancelComments = this.INIFile[c_AcceptCancelComments].GetStringSingleValue("Processing was canceled due to cancel request");
			this.m_PerformanceAverageCount = this.INIFile[c_PerformanceAverageCount].GetIntSingleValue(5);
			// Resets every flag, so calling Load again discards any changes that have not yet been
			// saved.
			this.ClearUpdate();
		}
		/// <summary>
		///  物理メモリ容量の取得
		/// </summary>
		/// <returns></returns>
		private int doGetPhysicalMemoryMB()
		{
			// ComputerInfo from the Visual Basic runtime reports total physical memory in bytes;
			// two divisions by 1024 turn it into MB, so 8589934592 bytes becomes 8192.
			var cinfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
			return ((int)(cinfo.TotalPhysicalMemory / 1024 / 1024));
		}
		protected virtual void ClearUpdate()
		{
			// Must reset every flag that Save checks; a setting added to the class needs its flag
			// cleared here as well as tested in Save.
			this.m_UpdatedMaximumRunCount = false;
			this.m_UpdatedDefault_NetworkBandwidthMbps = false;
			this.m_UpdatedDefault_WorkerThreadCount = false;
			this.m_UpdatedDefault_DataCacheLengthMB = false;
			this.m_UpdatedWorkerThreadStartIntervalMilliseconds = false;
			this.m_UpdatedCheckOwnerIntervalSeconds = false;
			this.m_UpdatedEnqueueIntervalMilliseconds = false;
			this.m_UpdatedQueueIntervalMilliseconds = false;
			this.m_UpdatedHeartBeatIntervalSeconds = false;
			this.m_UpdatedDefaultHttpTimeoutSeconds = false;
			this.m_UpdatedMaximumRetry = false;
			this.m_UpdatedRetryIntervalMilliseconds = false;
			this.m_UpdatedTempFolderPath = false;
			this.m_UpdatedRemove_DTSFileIntervalMinutes = false;
			this.m_UpdatedRemove_ContinueFileHours = false;
			this.m_UpdatedRemove_KeyFileHours = false;
			this.m_UpdatedRemove_LogFileIntervalHours = false;
			this.m_UpdatedRemove_LogFileKeepLimitDays = false;
			this.m_UpdatedAcceptCancelComments = false;
			this.m_UpdatedPerformanceAverageCount = false;
		}
		// INIファイルの項目更新
		public virtual void Save()
		{
			// Only keys whose setters saw a changed value are written. Keys the file lacked, and
			// that were never set, stay out of the file and keep using the code default on the
			// next load.
			if (this.m_UpdatedMaximumRunCount) INIFile[c_MaximumRunCount].SetIntSingleValue(m_MaximumRunCount);
			if (this.m_UpdatedDefault_NetworkBandwidthMbps) INIFile[c_Default_NetworkBandwidthMbps].SetIntSingleValue(m_Default_NetworkBandwidthMbps);
			if (this.m_UpdatedDefault_WorkerThreadCount) INIFile[c_Default_WorkerThreadCount].SetIntSingleValue(m_Default_WorkerThreadCount);
			if (this.m_UpdatedDefault_DataCacheLengthMB) INIFile[c_Default_DataCacheLengthMB].SetIntSingleValue(m_Default_DataCacheLengthMB);
			if (this.m_UpdatedWorkerThreadStartIntervalMilliseconds) INIFile[c_WorkerThreadStartIntervalMilliseconds].SetIntSingleValue(m_WorkerThreadStartIntervalMilliseconds);
			if (this.m_UpdatedCheckOwnerIntervalSeconds) INIFile[c_CheckOwnerIntervalSeconds].SetIntSingleValue(m_CheckOwnerIntervalSeconds);
			if (this.m_UpdatedEnqueueIntervalMilliseconds) INIFile[c_EnqueueIntervalMilliseconds].SetIntSingleValue(m_EnqueueIntervalMilliseconds);
			if (this.m_UpdatedQueueIntervalMilliseconds) INIFile[c_QueueIntervalMilliseconds].SetIntSingleValue(m_QueueIntervalMilliseconds);
			if (this.m_UpdatedHeartBeatIntervalSeconds) INIFile[c_HeartBeatIntervalSeconds].SetIntSingleValue(m_HeartBeatIntervalSeconds);
			if (this.m_UpdatedDefaultHttpTimeoutSeconds) INIFile[c_DefaultHttpTimeoutSeconds].SetIntSingleValue(m_DefaultHttpTimeoutSeconds);
			if (this.m_UpdatedMaximumRetry) INIFile[c_MaximumRetry].SetIntSingleValue(m_MaximumRetry);
			if (this.m_UpdatedRetryIntervalMilliseconds) INIFile[c_RetryIntervalMilliseconds].SetIntSingleValue(m_RetryIntervalMilliseconds);
			if (this.m_UpdatedTempFolderPath) INIFile[c_TempFolderPath].SetStringSingleValue(m_TempFolderPath);
			if (this.m_UpdatedRemove_DTSFileIntervalMinutes) INIFile[c_Remove_DTSFileIntervalMinutes].SetIntSingleValue(m_Remove_DTSFileIntervalMinutes);
			if (this.m_UpdatedRemove_ContinueFileHours) INIFile[c_Remove_ContinueFileHours].SetIntSingleValue(m_Remove_ContinueFileHours);
			if (this.m_UpdatedRemove_KeyFileHours) INIFile[c_Remove_KeyFileHours].SetIntSingleValue(m_Remove_KeyFileHours);
			if (this.m_UpdatedRemove_LogFileIntervalHours) INIFile[c_Remove_LogFileIntervalHours].SetIntSingleValue(m_Remove_LogFileIntervalHours);
			if (this.m_UpdatedRemove_LogFileKeepLimitDays) INIFile[c_Remove_LogFileKeepLimitDays].SetIntSingleValue(m_Remove_LogFileKeepLimitDays);
			if (this.m_UpdatedAcceptCancelComments) INIFile[c_AcceptCancelComments].SetStringSingleValue(m_AcceptCancelComments);
			if (this.m_UpdatedPerformanceAverageCount) INIFile[c_PerformanceAverageCount].SetIntSingleValue(m_PerformanceAverageCount);
			// The file is saved once after all flagged entries are set, and the flags are then
			// cleared, so a later Save with no changes writes no keys.
			this.INIFile.Save("DTS");
			this.ClearUpdate();
		}
		// ContinueFileのクリーンアップ
		public void CleanContinueFille()
		{
			// Continuation files are cleaned before key files, and each step uses its own age
			// limit: Remove_ContinueFileHours and Remove_KeyFileHours.
			this.doCleanupContinueFile();
			this.doCleanupKeyFile();
		}
		// ContinueFileのクリーンアップ
		private void doCleanupContinueFile()
		{
			// The cutoff is now minus the configured hours; with the default of 240, a file
			// qualifies once it was last written more than 10 days ago.
			var borderTime = new UTCDateTime(UTCDateTime.NowDateTime.DateTime.AddHours(Remove_ContinueFileHours * -1));
			// GetFiles with a pattern searches only the top level of the temp folder, so files in
			// subfolders are not touched.
			var targetFile = this.TempFolderInfo.GetFiles("*" + this.ContinueFileExtension);
			foreach (FileInfo fi in targetFile)
			{
				if (doCheckRemove(fi, borderTime) == false) continue; // 削除対象外の場合
				// Removal goes through the derived class rather than deleting the file directly.
				this.RemoveContinueFile(fi.FullName);
			}
		}
		// 削除対象か判定
		private bool doCheckRemove(FileInfo inFileInfo, UTCDateTime inBorderTime)
		{
			// 削除対象かのチェック
			if (inFileInfo.LastWriteTimeUtc >= inBorderTime.DateTime) return false;
			// Reached only when the UTC last write time is strictly earlier than the cutoff; a
			// file written exactly at the cutoff is kept.
			return true;
		}
		// KeyFileのクリーンアップ
		private void doCleanupKeyFile()
		{
			// Same cutoff rule using Remove_KeyFileHours; with the default of 360, key files
			// untouched for more than 15 days are deleted.
			var borderTime = new UTCDateTime(UTCDateTime.NowDateTime.DateTime.AddHours(Remove_KeyFileHours * -1));
			var targetFile = this.TempFolderInfo.GetFiles("*.keyfile");
			foreach (FileInfo fi in targetFile)
			{
				if (doCheckRemove(fi, borderTime) == false) continue; // 削除対象外の場合
				// Key files are deleted directly, unlike continuation files; a delete that throws
				// stops the loop and skips the remaining files.
				fi.Delete();
			}
		}
		#endregion
	}
}

/*
 * Deletes old bridge log files. Inside the bridge log folder it visits only the subfolder named
 * inSystemFolderName, ignoring case, and within that only module folders whose names match
 * inModuleFolderMask. Each of those folders goes to one FolderCleaner set up for files named UTC,
 * eight digits and .brglog. The cancel callback is checked before each folder and is also given to
 * the cleaner.
 */
using System;
using System.IO;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>クライアント共通処理クラス</summary>
    public class DTSClientFunc
    {
        /// <summary>ブリッジログファイルのうち、保管日数を超えたものを削除します</summary>
        /// <param name="inCancelCheck">中断の要求を判定するメソッド</param>
        /// <param name="inFileKeepLimitDays">ログファイルを保管する日数</param>
        /// <param name="inSystemFolderName">システムフォルダー名</param>
        /// <param name="inModuleFolderMask">モジュールフォルダーフィルター</param>
        public static void RemoveBridgeFile(FolderCleanerCancelCheckDelegate inCancelCheck, int inFileKeepLimitDays, string inSystemFolderName, string inModuleFolderMask)
        {
            DirectoryInfo lBridgeEventLogFolder = new DirectoryInfo(BRGEnvironments.GetLogFolderPath());
            // A missing log folder leaves nothing to clean, so the method returns without error.
            if (lBridgeEventLogFolder.Exists == false) return;

            FolderCleaner lFolderCleaner = new FolderCleaner();
            lFolderCleaner.SetFileControlCancelCheck(inCancelCheck);

            lFolderCleaner.RegularExpression = "^UTC[0-9]{8,8}\\.brglog$";
            lFolderCleaner.RegularExpressionIgnoreCase = true;
            lFolderCleaner.WatchSubFolder = false;
            lFolderCleaner.RemoveSubFolder = false;
            // The keep period is stored as a negative span; e.g. 30 days becomes minus 30 days.
            lFolderCleaner.BorderSpan = new TimeSpan(inFileKeepLimitDays * -1, 0, 0, 0);

            foreach (DirectoryInfo lSubFolderInfo in lBridgeEventLogFolder.GetDirectories())
            {
                if (inCancelCheck()) return;
                // Only a folder named exactly like the system folder, ignoring case, is searched;
                // the others are passed over.
                if(string.Compare(lSubFolderInfo.Name, inSystemFolderName, true) == 0)
                {
                    foreach(DirectoryInfo lModuleFolderInfo in lSubFolderInfo.GetDirectories())
                    {
                        if (inCancelCheck()) return;
                        if(CheckMethod.RegularExpression(lModuleFolderInfo.Name, inModuleFolderMask, true))
                        {
                            lFolderCleaner.Cleanup(lModuleFolderInfo.FullName);
                        }
                    }
                }
            }
        }
    }
}

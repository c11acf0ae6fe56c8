// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>Result of FileControl.CheckFolderPath.</summary>
    public enum CheckPathResultCode
    {
        Success,
        Empty,
        NotAbsolute,
        Malformed,
        IsFile
    }

    /// <summary>File and folder helpers.</summary>
    public static class FileControl
    {
        /// <summary>A byte count as text with a 1024-based unit, e.g. 4.00 MB.</summary>
        public static string EditFileSizeExtension(long inLength)
        {
            string[] lUnits = { "B", "KB", "MB", "GB", "TB" };
            double lSize = inLength;
            int lUnit = 0;
            while (lSize >= 1024 && lUnit < lUnits.Length - 1)
            {
                lSize /= 1024;
                lUnit++;
            }
            return lSize.ToString("#,##0.00") + " " + lUnits[lUnit];
        }

        /// <summary>Success for a usable absolute folder path, which may not exist yet.</summary>
        public static CheckPathResultCode CheckFolderPath(string inFolderPath, out DirectoryInfo outFolderInfo)
        {
            outFolderInfo = null;
            if (string.IsNullOrWhiteSpace(inFolderPath)) return CheckPathResultCode.Empty;
            try
            {
                if (Path.IsPathRooted(inFolderPath) == false) return CheckPathResultCode.NotAbsolute;
                outFolderInfo = new DirectoryInfo(inFolderPath);
            }
            catch (ArgumentException)
            {
                return CheckPathResultCode.Malformed;
            }
            if (File.Exists(outFolderInfo.FullName)) return CheckPathResultCode.IsFile;
            return CheckPathResultCode.Success;
        }
    }

    /// <summary>Answers true when the work is to stop.</summary>
    public delegate bool FolderCleanerCancelCheckDelegate();

    /// <summary>Deletes old files of a folder whose names match an expression.</summary>
    public class FolderCleaner
    {
        private FolderCleanerCancelCheckDelegate m_CancelCheck;

        public string RegularExpression { get; set; }
        public bool RegularExpressionIgnoreCase { get; set; }
        public bool WatchSubFolder { get; set; }
        public bool RemoveSubFolder { get; set; }
        /// <summary>Files last written before now plus this span are removed.</summary>
        public TimeSpan BorderSpan { get; set; }

        public void SetFileControlCancelCheck(FolderCleanerCancelCheckDelegate inCancelCheck)
        {
            this.m_CancelCheck = inCancelCheck;
        }

        /// <summary>Removes the matching files of the folder last written before the border.</summary>
        public void Cleanup(string inFolderPath)
        {
            DirectoryInfo lFolderInfo = new DirectoryInfo(inFolderPath);
            DateTime lBorder = DateTime.UtcNow + this.BorderSpan;
            foreach (FileInfo lFileInfo in lFolderInfo.GetFiles())
            {
                if (this.m_CancelCheck()) return;
                if (lFileInfo.LastWriteTimeUtc < lBorder && CheckMethod.RegularExpression(lFileInfo.Name, this.RegularExpression, this.RegularExpressionIgnoreCase)) lFileInfo.Delete();
            }
            if (this.WatchSubFolder == false) return;
            foreach (DirectoryInfo lSubFolderInfo in lFolderInfo.GetDirectories())
            {
                if (this.m_CancelCheck()) return;
                this.Cleanup(lSubFolderInfo.FullName);
                if (this.RemoveSubFolder && lSubFolderInfo.GetFileSystemInfos().Length == 0) lSubFolderInfo.Delete();
            }
        }
    }

    /// <summary>Checks on values.</summary>
    public static class CheckMethod
    {
        /// <summary>Whether the input matches the pattern.</summary>
        public static bool RegularExpression(string inInput, string inPattern, bool inIgnoreCase)
        {
            return Regex.IsMatch(inInput, inPattern, inIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
    }

    /// <summary>A point in time in UTC.</summary>
    public class UTCDateTime
    {
        public static UTCDateTime NowDateTime
        {
            get { return new UTCDateTime(System.DateTime.UtcNow); }
        }

        public DateTime DateTime { get; private set; }

        public UTCDateTime(DateTime inDateTime)
        {
            this.DateTime = inDateTime;
        }
    }
}

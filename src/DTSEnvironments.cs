/*
 * Gives one shared instance holding the INI subfolder of the bridge root folder, where
 * INIDTSEnvironments looks for DTSEnvironments.ini.
 */
using System.IO;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>DTS の使用するフォルダー</summary>
    public class DTSEnvironments
    {
        /// <summary>インスタンス</summary>
        public static DTSEnvironments Instance { get; } = new DTSEnvironments();

        /// <summary>INI フォルダー（ルートフォルダーの INI）</summary>
        public DirectoryInfo INIFolderInfo { get; private set; }

        private DTSEnvironments()
        {
            this.INIFolderInfo = new DirectoryInfo(Path.Combine(BRGEnvironments.RootFolderPath, "INI"));
        }
    }
}

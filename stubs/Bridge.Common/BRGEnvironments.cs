// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System;
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>The folders used at run time.</summary>
    public static class BRGEnvironments
    {
        /// <summary>The root of everything on disk: BRG_ROOT when set.</summary>
        public static string RootFolderPath
        {
            get
            {
                string lRoot = Environment.GetEnvironmentVariable("BRG_ROOT");
                if (string.IsNullOrEmpty(lRoot) == false) return lRoot;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lorrevia", "Bridge");
            }
        }

        /// <summary>The log folder under the root.</summary>
        public static string GetLogFolderPath()
        {
            return Path.Combine(RootFolderPath, "Log");
        }
    }
}

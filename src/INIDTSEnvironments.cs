/*
 * Reads the required MaximumNetworkBandwidthMbps from DTSEnvironments.ini in the INI folder once,
 * on first use of INIInstance, and keeps the result for the rest of the process.
 */
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>どんな伝送でも使用する環境情報（DTSEnvironments.ini）</summary>
    public class INIDTSEnvironments
    {
        private const string c_FileName = "DTSEnvironments.ini";
        private const string c_MaximumNetworkBandwidthMbps = "MaximumNetworkBandwidthMbps";
        private static INIDTSEnvironments m_INIInstance;

        /// <summary>一度だけ読み込まれるインスタンス</summary>
        /// <exception cref="EnvironmentMissingException">ファイルまたはキーがない場合。</exception>
        public static INIDTSEnvironments INIInstance
        {
            get
            {
                // If the constructor throws, m_INIInstance stays null, so every later access reads
                // the file again and throws again until the value is there.
                if (m_INIInstance == null) m_INIInstance = new INIDTSEnvironments();
                return m_INIInstance;
            }
        }

        /// <summary>ネットワーク帯域の最大（Mbps）</summary>
        public int MaximumNetworkBandwidthMbps { get; private set; }

        private INIDTSEnvironments()
        {
            INIFile lINIFile = new INIFile(DTSEnvironments.Instance.INIFolderInfo.FullName, c_FileName, false, false);
            int lValue;
            // The empty fallback fails TryParse just as a non-integer value does, so both a
            // missing key and a bad value end in EnvironmentMissingException naming the file and
            // the key.
            if (int.TryParse(lINIFile[c_MaximumNetworkBandwidthMbps].GetStringSingleValue(string.Empty), out lValue) == false)
            {
                throw new EnvironmentMissingException(c_FileName + "/" + c_MaximumNetworkBandwidthMbps);
            }
            this.MaximumNetworkBandwidthMbps = lValue;
        }
    }
}

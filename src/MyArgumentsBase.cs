/*
 * Adds the command-line switches shared by the transfer clients to the parsing in
 * MyArgumentsBase2. AddArgumentDictionary registers each switch with its default, and
 * GetArgumentValue then reads them into a SpecifiedInfo plus the event log and quiet flags.
 * Numeric switches are optional: empty text gives null, while text that is not a positive integer
 * throws EXEArgumentsErrorException. Bandwidth must also be a multiple of 8 within a configured
 * maximum, and transfer acceleration is refused for folder datasets.
 */
using System.Collections.Generic;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>クライアントで使用する共通引数の解析基底クラス</summary>
    public abstract class MyArgumentsBase : MyArgumentsBase2
    {
        private SpecifiedInfo m_SpecifiedInfo;

        private bool m_WriteEventLog;
        private bool m_Quiet;

        private const string c_NetworkBandwidthMbps = "/nb";
        private const string c_PieceLengthMB = "/pl";
        private const string c_WorkerThreadCount = "/tc";
        private const string c_DataCacheLengthMB = "/cm";
        private const string c_WriteEventLog = "/we";
        private const string c_Quiet = "/q";
        private const string c_TransferAcceleration = "/ta";
        private const string c_HttpTimeoutSeconds = "/ht";

        /// <summary>Http通信のタイムアウト時間（秒）デフォールト値</summary>
        public abstract int DefaultHttpTimeoutSeconds { get; }

        /// <summary>コマンドプロンプトからの指定情報</summary>
        public SpecifiedInfo SpecifiedInfo { get { return this.m_SpecifiedInfo; } }
        /// <summary>イベントログに処理状況を記録するかを取得</summary>
        public bool WriteEventLog { get { return this.m_WriteEventLog; } }
        /// <summary>静音モードで実行するかを取得</summary>
        public bool Quiet { get { return this.m_Quiet; } }

        /// <summary>デフォルトのコンストラクタ</summary>
        public MyArgumentsBase()
        { }
        /// <summary>共通引数情報の追加を行う
        /// <para>（開発者向け）</para>
        /// <para>引数「/Key」を作る際には、事前にディクショナリへ追加（Addメソッド）しておく必要があります。</para>
        /// </summary>
        /// <param name="inArgumentDictionary">共通引数情報保持用ディクショナリ</param>
        protected override void AddArgumentDictionary(Dictionary<string, string> inArgumentDictionary)
        {
            // An empty default means unset, which doGetInt turns into null. The event log defaults
            // to True, quiet and acceleration to False, and the HTTP timeout to the derived
            // class's DefaultHttpTimeoutSeconds. Dictionary.Add throws if the same key was already
            // added.
            inArgumentDictionary.Add(c_NetworkBandwidthMbps, string.Empty);
            inArgumentDictionary.Add(c_PieceLengthMB, string.Empty);
            inArgumentDictionary.Add(c_WorkerThreadCount, string.Empty);
            inArgumentDictionary.Add(c_DataCacheLengthMB, string.Empty);
            inArgumentDictionary.Add(c_WriteEventLog, bool.TrueString);
            inArgumentDictionary.Add(c_Quiet, bool.FalseString);
            inArgumentDictionary.Add(c_TransferAcceleration, bool.FalseString);
            inArgumentDictionary.Add(c_HttpTimeoutSeconds, this.DefaultHttpTimeoutSeconds.ToString());
        }
        /// <summary>共通引数情報の取得を行う
        /// <para>（開発者向け）</para>
        /// </summary>
        /// <param name="inEXEArguments">事前に取り込んだコマンドライン引数</param>
        protected override void GetArgumentValue(EXEArguments inEXEArguments)
        {
            this.doGetSpecifiedInfo(inEXEArguments);
            this.doGetWriteEventLog(inEXEArguments);
            this.doGetQuiet(inEXEArguments);
        }

        /// <summary>共通引数情報の取得を行う
        /// <para>（開発者向け）</para>
        /// <para>GetArgumentValue メソッド内から呼び出す</para>
        /// </summary>
        /// <param name="inEXEArguments">事前に取り込んだコマンドライン引数</param>
        private void doGetSpecifiedInfo(EXEArguments inEXEArguments)
        {
            // The timeout is read first because SpecifiedInfo takes it in its constructor, and
            // like the other numbers it must be at least 1.
            this.m_SpecifiedInfo = new SpecifiedInfo(doGetInt(inEXEArguments, c_HttpTimeoutSeconds).Value);

            this.m_SpecifiedInfo.NetworkBandwidthMbps = this.doGetNetworkBandwidthMbps(inEXEArguments);
            this.m_SpecifiedInfo.PieceLengthMB = doGetInt(inEXEArguments, c_PieceLengthMB);
            this.m_SpecifiedInfo.WorkerThreadCount = doGetInt(inEXEArguments, c_WorkerThreadCount);
            this.m_SpecifiedInfo.DataCacheLengthMB = doGetInt(inEXEArguments, c_DataCacheLengthMB);
            this.m_SpecifiedInfo.TransferAcceleration = doGetBool(inEXEArguments, c_TransferAcceleration);
            // The dataset check runs after parsing, so a folder dataset fails only when
            // acceleration is actually True.
            if (this.m_SpecifiedInfo.TransferAcceleration == true && JsonDataset.DatasetType == Json.DatasetTypeCode.Folder)
            {
                throw new EXEArgumentsErrorException("This DatasetType can not use Transfer Acceleration");
            }
        }
        /// <summary>共通引数情報の取得を行う
        /// <para>（開発者向け）</para>
        /// <para>GetArgumentValue メソッド内から呼び出す</para>
        /// </summary>
        /// <param name="inEXEArguments">事前に取り込んだコマンドライン引数</param>
        private void doGetWriteEventLog(EXEArguments inEXEArguments)
        {
            // The parse writes straight into the field; a failed parse leaves it false and then
            // throws.
            if (bool.TryParse(inEXEArguments[c_WriteEventLog], out this.m_WriteEventLog) == false)
            {
                throw new EXEArgumentsErrorException("Invalid " + c_WriteEventLog);
            }
        }
        /// <summary>共通引数情報の取得を行う
        /// <para>（開発者向け）</para>
        /// <para>GetArgumentValue メソッド内から呼び出す</para>
        /// </summary>
        /// <param name="inEXEArguments">事前に取り込んだコマンドライン引数</param>
        private void doGetQuiet(EXEArguments inEXEArguments)
        {
            if (bool.TryParse(inEXEArguments[c_Quiet], out this.m_Quiet) == false)
            {
                throw new EXEArgumentsErrorException("Invalid " + c_Quiet);
            }
        }

        private int? doGetNetworkBandwidthMbps(EXEArguments inEXEArguments)
        {
            int? lReturnValue = doGetInt(inEXEArguments, c_NetworkBandwidthMbps);
            if (lReturnValue == null) return null;
            // Checked in order: minimum 8, then the configured maximum, then a multiple of 8. For
            // example, 100 fails as 100 % 8 = 4, while 96 is accepted if the maximum allows it.
            if (lReturnValue < 8)
            {
                throw new EXEArgumentsErrorException("Invalid " + c_NetworkBandwidthMbps + "(Minimum Error)");
            }
            if (lReturnValue > INIDTSEnvironments.INIInstance.MaximumNetworkBandwidthMbps)
            {
                throw new EXEArgumentsErrorException("Invalid " + c_NetworkBandwidthMbps + "(Maximum Error)");
            }
            int lMod = lReturnValue.Value % 8;
            if (lMod != 0)
            {
                throw new EXEArgumentsErrorException("Invalid " + c_NetworkBandwidthMbps + "(Not Multiple of 8)");
            }
            return lReturnValue;
        }
        private int? doGetInt(EXEArguments inEXEArguments, string inKey)
        {
            string lValueText = inEXEArguments[inKey];
            // Null or empty text means the switch was not given and yields null, not an error.
            if (string.IsNullOrEmpty(lValueText)) return null;

            int lValue;
            if (int.TryParse(lValueText, out lValue) == false)
            {
                throw new EXEArgumentsErrorException("Invalid " + inKey);
            }
            // Zero and negatives are rejected, so any value returned is at least 1.
            if (lValue < 1)
            {
                throw new EXEArgumentsErrorException("Invalid " + inKey + "(Minimum Error)");
            }
            return lValue;
        }
        private bool doGetBool(EXEArguments inEXEArguments, string inKey)
        {
            bool lValue;

            // Unlike doGetInt, empty text is not treated as unset: bool.TryParse accepts only True
            // or False, ignoring case, so anything else throws.
            if (bool.TryParse(inEXEArguments[inKey], out lValue) == false)
            {
                throw new EXEArgumentsErrorException("Invalid " + inKey);
            }
            return lValue;
        }
    }
}

/*
 * Holds how to launch an external process: its path, working folder, arguments, whether to check
 * standard error, the output encodings and the exit codes counted as success. EncodeString turns
 * all of this into one string, and the string constructor rebuilds an instance from it. The getter
 * writes eight fields in a fixed order through BSTRX, and the setter reads them back in the same
 * order, so both must change together. When UseCommand is false the other fields are left at their
 * defaults. Success codes are parsed from AcceptReturnCDString on first use and then cached.
 */
using System;
using System.IO;
using System.Text;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common
{
    /// <summary>
    /// プロセス起動情報クラスです。
    /// </summary>
    /// <remarks>
    /// エンコードした文字列に変換が可能で、当該文字列より元のインスタンスに復元できます。
    /// </remarks>
    public class CommandInfo
    {
        /// <summary>外部プロセスのプロセス起動情報を使用するか</summary>
        public bool UseCommand { get; private set; }

        /// <summary>起動するアプリケーションの完全修飾パス</summary>
        public string CommandPath { get; private set; }
        /// <summary>起動するアプリケーションがファイルを操作する位置となるパス</summary>
        public string WorkingDirectoryPath { get; private set; }
        /// <summary>
        /// 起動するアプリケーションの作業フォルダーを返します。
        /// WorkingDirectoryPath が存在しない場合は CommandPath のフォルダー、それも存在しない場合は共通アプリケーションデータフォルダーを返します。
        /// </summary>
        public string GetWorkingDirectoryPath()
        {
            // Falls back in three steps: an existing WorkingDirectoryPath, then the folder of an
            // existing CommandPath, then the machine-wide application data folder. A path that is
            // set but does not exist is skipped.
            if (this.WorkingDirectoryPath.Length != 0)
            {
                DirectoryInfo lWorkingDirectoryPath_Info = new DirectoryInfo(this.WorkingDirectoryPath);
                if (lWorkingDirectoryPath_Info.Exists)
                {
                    // FullName returns the absolute form, with a relative path resolved against
                    // the current directory.
                    return lWorkingDirectoryPath_Info.FullName;
                }
            }
            if (this.CommandPath.Length != 0)
            {
                FileInfo lCommandPath_Info = new FileInfo(this.CommandPath);
                if (lCommandPath_Info.Exists)
                {
                    return lCommandPath_Info.Directory.FullName;
                }
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
        /// <summary>起動するアプリケーションに渡す引数</summary>
        public string Arguments { get; private set; }

        /// <summary>標準エラー出力の確認を行うかどうか</summary>
        public bool CheckStandardErrorOutput { get; private set; }

        /// <summary>`標準出力`に出力されるデータのエンコード形式</summary>
        public Encoding RedirectEncoding_StandardOutput { get; private set; }
        /// <summary>`標準エラー出力`に出力されるデータのエンコード形式</summary>
        public Encoding RedirectEncoding_StandardError { get; private set; }

        /// <summary>処理が正常に完了したと判断する終了コード</summary>
        public string AcceptReturnCDString { get; private set; }
        private int[] m_AcceptReturnCDs;
        /// <summary>正常終了とみなす戻り値の一覧を返します</summary>
        public int[] AcceptReturnCDs
        {
            get
            {
                // Parsed once, on first read, and cached; AcceptReturnCDString is set only during
                // construction, so the cache stays in step. int.Parse throws on an item that is
                // not a whole number.
                if (this.m_AcceptReturnCDs == null)
                {
                    CSV lCSV = new CSV(this.AcceptReturnCDString, CSV.StringStyle.NoLeftSpace | CSV.StringStyle.NoRightSpace | CSV.StringStyle.NoBlank);
                    int[] lAcceptReturnCDs = new int[lCSV.Items.Length];
                    for (int i = 0; i < lCSV.Items.Length; i++)
                    {
                        lAcceptReturnCDs[i] = int.Parse(lCSV[i]);
                    }
                    this.m_AcceptReturnCDs = lAcceptReturnCDs;
                }
                return this.m_AcceptReturnCDs;
            }
        }

        /// <summary>デフォルトのコンストラクタ</summary>
        public CommandInfo()
        {
            this.UseCommand = false;

            this.CommandPath = string.Empty;
            this.WorkingDirectoryPath = string.Empty;

            this.Arguments = string.Empty;

            this.CheckStandardErrorOutput = false;

            this.RedirectEncoding_StandardOutput = Encoding.Default;
            this.RedirectEncoding_StandardError = Encoding.Default;

            this.AcceptReturnCDString = string.Empty;
        }
        /// <summary>クリア時</summary>
        private void doClear()
        {
            this.UseCommand = false;

            this.CommandPath = string.Empty;
            this.WorkingDirectoryPath = string.Empty;

            this.Arguments = string.Empty;

            this.CheckStandardErrorOutput = false;

            this.RedirectEncoding_StandardOutput = Encoding.Default;
            this.RedirectEncoding_StandardError = Encoding.Default;

            this.AcceptReturnCDString = string.Empty;
        }
        /// <summary>値が初期値と異なる場合のコンストラクタ</summary>
        public CommandInfo(bool inUseCommand, string inCommandPath, string inWorkingDirectoryPath, string inArguments, bool inCheckStandardErrorOutput, Encoding inRedirectEncoding_StandardOutput, Encoding inRedirectEncoding_StandardError, string inAcceptReturnCDString)
        {
            // With UseCommand false the other arguments are discarded, leaving the same defaults
            // as the parameterless constructor.
            if (inUseCommand == false)
            {
                this.doClear();
                return;
            }
            this.UseCommand = true;
            this.CommandPath = inCommandPath;
            this.WorkingDirectoryPath = inWorkingDirectoryPath;
            this.Arguments = inArguments;
            this.CheckStandardErrorOutput = inCheckStandardErrorOutput;
            this.RedirectEncoding_StandardOutput = inRedirectEncoding_StandardOutput;
            this.RedirectEncoding_StandardError = inRedirectEncoding_StandardError;
            this.AcceptReturnCDString = inAcceptReturnCDString;
        }
        /// <summary>エンコードされた文字列を、プロパティ EncodeString へ変換して生成するコンストラクタ</summary>
        /// <param name="inEncodeString">CommandInfoプロパティで表す値をエンコードした文字列</param>
        public CommandInfo(string inEncodeString)
        {
            // The private setter needs all eight fields in their fixed order and does not reset
            // fields when UseCommand decodes as false.
            this.EncodeString = inEncodeString;
        }
        /// <summary>プロパティの値をエンコードした文字列、または、エンコードされた文字列から プロパティの値へ変換した文字列</summary>
        public string EncodeString
        {
            get
            {
                // Fields are stored by position, 0 to 7. Encodings are stored as code page numbers
                // and booleans as True/False text, which bool.Parse reads back.
                BSTRX lBSTR = new BSTRX(8);

                lBSTR[0] = this.UseCommand.ToString();
                lBSTR[1] = this.CommandPath;
                lBSTR[2] = this.WorkingDirectoryPath;
                lBSTR[3] = this.Arguments;
                lBSTR[4] = this.CheckStandardErrorOutput.ToString();
                lBSTR[5] = this.RedirectEncoding_StandardOutput.CodePage.ToString();
                lBSTR[6] = this.RedirectEncoding_StandardError.CodePage.ToString();
                lBSTR[7] = this.AcceptReturnCDString;

                return lBSTR.Plain;
            }
            private set
            {
                BSTRX lBSTR = new BSTRX(value, BSTRX.StringStyle.DoubleQuatationCancel);

                // bool.Parse, int.Parse and Encoding.GetEncoding throw on a malformed or unknown
                // value, so a bad string makes construction fail instead of yielding defaults.
                this.UseCommand = bool.Parse(lBSTR[0]);
                this.CommandPath = lBSTR[1];
                this.WorkingDirectoryPath = lBSTR[2];
                this.Arguments = lBSTR[3];
                this.CheckStandardErrorOutput = bool.Parse(lBSTR[4]);
                this.RedirectEncoding_StandardOutput = Encoding.GetEncoding(int.Parse(lBSTR[5]));
                this.RedirectEncoding_StandardError = Encoding.GetEncoding(int.Parse(lBSTR[6]));
                this.AcceptReturnCDString = lBSTR[7];
            }
        }
    }
}

/*
 * Base for classes that write one tab-separated line per message to standard output and run
 * registered release callbacks on Dispose. Every Write method hands doWrite a level letter (I, W
 * or E), the method name, and either a message number or a text. The exception variants add the
 * exception's full type name and message as two more fields. The constructor touches the
 * environment settings, so a missing DTSEnvironments.ini fails when the object is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorrevia.com.DTS.Common
{
    /// <summary>
    /// メッセージ出力を行うベースクラス
    /// <para>Each message is one line on standard output: UTC time, level, MethodName, method, number and parameters.</para>
    /// </summary>
    public abstract class DTSWriteMessageBase : IDisposable
    {
        /// <summary>デリゲート：Dispose 時に呼び出すメソッド</summary>
        public delegate void ReleaseMethod();

        private List<ReleaseMethod> m_ReleaseMethods = new List<ReleaseMethod>();

        /// <summary>プロパティ : メッセージに出力する名前</summary>
        public virtual string MethodName { get { return this.GetType().Name; } }

        /// <summary>コンストラクタ</summary>
        /// <exception cref="lorrevia.com.Bridge.Common.EnvironmentMissingException">環境情報ファイルからパラメータが取得出来なかった場合。</exception>
        public DTSWriteMessageBase()
        {
            // The value is read only for its side effect: the first access loads
            // DTSEnvironments.ini and throws EnvironmentMissingException when the bandwidth value
            // is missing.
            INIDTSEnvironments lINIDTSEnvironments = INIDTSEnvironments.INIInstance;
        }

        /// <summary>Dispose 時に呼び出すメソッドを登録します。</summary>
        public void AddRelease(ReleaseMethod inReleaseMethod)
        {
            this.m_ReleaseMethods.Add(inReleaseMethod);
        }

        /// <summary>登録されたメソッドを呼び出します。</summary>
        public void Dispose()
        {
            // Callbacks run in the order they were added, and the list is then cleared, so a
            // second Dispose calls nothing. A callback that throws stops the rest and leaves the
            // list uncleared.
            foreach (ReleaseMethod lReleaseMethod in this.m_ReleaseMethods) lReleaseMethod();
            this.m_ReleaseMethods.Clear();
        }

        /// <summary>情報メッセージを出力します。</summary>
        public void WriteInformationMessage(string inMethod, int inMessageNumber, params string[] inParameters)
        {
            this.doWrite("I", inMethod, inMessageNumber.ToString(), inParameters);
        }

        /// <summary>警告メッセージを出力します。</summary>
        public void WriteWarningMessage(string inMethod, int inMessageNumber, params string[] inParameters)
        {
            this.doWrite("W", inMethod, inMessageNumber.ToString(), inParameters);
        }

        /// <summary>例外をエラーとして出力します。</summary>
        public void WriteErrorExceptionMessage(string inMethod, string inText, Exception inException)
        {
            this.doWrite("E", inMethod, inText, inException.GetType().FullName, inException.Message);
        }

        /// <summary>例外を警告として出力します。</summary>
        public void WriteWarningExceptionMessage(string inMethod, string inText, Exception inException)
        {
            this.doWrite("W", inMethod, inText, inException.GetType().FullName, inException.Message);
        }

        private void doWrite(string inLevel, string inMethod, string inFirst, params string[] inParameters)
        {
            // The fields are, in order, UTC time with milliseconds, level, MethodName, inMethod,
            // the number or text, and then the parameters. For example,
            // WriteInformationMessage("Exec", 12, "a") gives those five fields and then "a",
            // tab-joined. Newlines in any field become spaces, so each message stays on one line.
            string lLine = string.Join("\t", new[] { DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"), inLevel, this.MethodName, inMethod, inFirst }.Concat(inParameters));
            // Console.Out is synchronized, so lines from several threads do not mix.
            Console.WriteLine(lLine.Replace(Environment.NewLine, " "));
        }
    }
}

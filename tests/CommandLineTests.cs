/*
 * Runs the built Example.exe under mono as a separate process and checks its exit code and printed
 * output. RelayFixture starts Python's http.server on a free loopback port, serving the
 * stubs/relay folder, once for the whole class. Each test writes a copy of UCSRelay.ini pointed at
 * that port and a 2 MB + 100 byte file into its own root. It passes the root in BRG_ROOT and the
 * file as /f, and deletes the root afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace lorrevia.com.DTS.Common.Tests
{
    /// <summary>The relay stand-in on a free port of 127.0.0.1.</summary>
    public class RelayFixture : IDisposable
    {
        private Process m_Relay;
        public int Port { get; private set; }

        public RelayFixture()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped right away so
            // the server can bind to that port.
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            this.Port = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            this.m_Relay = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 --directory stubs/relay " + this.Port)
            {
                WorkingDirectory = TestRoot.Repo,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Polls up to 100 times, 100 ms apart, until the server accepts a connection; if it
            // never does, the constructor still returns and the tests fail on their own.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", this.Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kill is needed because http.server keeps running until it is stopped.
            this.m_Relay.Kill();
        }
    }

    /// <summary>The example run as a program: its arguments come from the process's command line.</summary>
    public class CommandLineTests : IClassFixture<RelayFixture>, IDisposable
    {
        private RelayFixture m_Relay;
        /// <summary>
        /// At /pl:1 this size makes three pieces, the last only 100 bytes.
        /// </summary>
        private byte[] m_Data = TestRoot.RandomBytes(2 * TestRoot.MB + 100);
        private string m_Root = TestRoot.NewRoot();

        public CommandLineTests(RelayFixture inRelay)
        {
            this.m_Relay = inRelay;
        }

        public void Dispose()
        {
            Directory.Delete(this.m_Root, true);
        }

        private int doRun(string inArguments, out string outOutput)
        {
            // The port in the copied INI is the only change, so the program talks to this
            // fixture's server.
            File.WriteAllText(Path.Combine(this.m_Root, "INI", "UCSRelay.ini"), File.ReadAllText(Path.Combine(TestRoot.Repo, "stubs", "INI", "UCSRelay.ini")).Replace(":8080", ":" + this.m_Relay.Port));
            string lFilePath = Path.Combine(this.m_Root, "send.bin");
            File.WriteAllBytes(lFilePath, this.m_Data);
            // Quotes keep the exe path and the /f argument whole when paths contain spaces.
            ProcessStartInfo lStartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\" \"/f:" + lFilePath + "\" " + inArguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // The tests expect the program to read its INI files and store its S3 objects under
            // this root.
            lStartInfo.EnvironmentVariables["BRG_ROOT"] = this.m_Root;
            using (Process lProcess = Process.Start(lStartInfo))
            {
                // All output is read before waiting, so the child cannot block on a full output
                // pipe; the run then has 60 seconds to exit.
                outOutput = lProcess.StandardOutput.ReadToEnd();
                Assert.True(lProcess.WaitForExit(60000));
                return lProcess.ExitCode;
            }
        }

        [Fact]
        public void SendsTheFileToTheDatasetBucket()
        {
            string lOutput;
            // No /oc: the relay INI's PrimaryOwnerCD is used.
            Assert.Equal(0, this.doRun("/dc:FILE01 /pl:1 /tc:3", out lOutput));
            Assert.Contains("Progress: 100.00 %", lOutput);
            Assert.EndsWith("Completed", lOutput.Trim());
            // Keys end in the six-digit piece number, so sorting the paths puts the pieces in file
            // order.
            string[] lPieces = Directory.GetFiles(Path.Combine(this.m_Root, "S3", "file-bucket")).OrderBy(lPath => lPath).ToArray();
            Assert.Equal(3, lPieces.Length);
            Assert.Equal(this.m_Data, lPieces.SelectMany(File.ReadAllBytes).ToArray());
        }

        /// <summary>
        /// Each case expects exit code 1 and its text in the output; the /nb cases show that the
        /// value must be within range and a multiple of 8.
        /// </summary>
        [Theory]
        [InlineData("/dc:FILE01 /nb:4", "Invalid /nb(Minimum Error)")]
        [InlineData("/dc:FILE01 /nb:10248", "Invalid /nb(Maximum Error)")]
        [InlineData("/dc:FILE01 /nb:60", "Invalid /nb(Not Multiple of 8)")]
        [InlineData("/dc:FILE01 /tc:many", "Invalid /tc")]
        [InlineData("/dc:FILE01 /pl:0", "Invalid /pl(Minimum Error)")]
        [InlineData("/dc:FILE01 /q:maybe", "Invalid /q")]
        [InlineData("/dc:FOLDER01 /ta:True", "This DatasetType can not use Transfer Acceleration")]
        [InlineData("/dc:NOPE", "HttpStatus : NotFound(404)")]
        [InlineData("/oc:bad-owner /dc:FILE01", "Invalid /oc(NotAlphanumeric)")]
        [InlineData("/dc:FOLDER01", "Abort: Occurred AWS Access Error")]
        public void ErrorsEndTheRunWithTheirMessage(string inArguments, string inMessage)
        {
            string lOutput;
            Assert.Equal(1, this.doRun(inArguments, out lOutput));
            Assert.Contains(inMessage, lOutput);
        }

        [Fact]
        public void MissingEnvironmentFileGivesEnvironmentMissingException()
        {
            // The file is deleted before the run, and Program's catch prints the exception's type
            // name.
            File.Delete(Path.Combine(this.m_Root, "INI", "DTSEnvironments.ini"));
            string lOutput;
            Assert.Equal(1, this.doRun("/dc:FILE01", out lOutput));
            Assert.Contains("EnvironmentMissingException", lOutput);
        }
    }
}

/*
 * Checks the settings and helper classes without running a transfer. It covers Example.ini
 * defaults, saving and validation, and the removal of old continue, key and log files. It also
 * covers how ExampleTransportInfo combines INI values with SpecifiedInfo, encoded round trips of
 * SpecifiedInfo and CommandInfo, StorageAccessInfo read from a dataset file, and ClientControl
 * progress. Files live under TestRoot.RootPath, and doTouch backdates a file's write time to place
 * it on either side of a keep limit.
 */
using System;
using System.IO;
using System.Text;
using lorrevia.com.Bridge.Common;
using lorrevia.com.DTS.Example;
using lorrevia.com.DTS.Json;
using Xunit;

namespace lorrevia.com.DTS.Common.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This is where Save writes and where a new ExampleINIClient reads.
        /// </summary>
        private static string c_INIPath = Path.Combine(TestRoot.RootPath, "INI", "Example.ini");

        [Fact]
        public void ClientSettingsDefaultSaveAndReload()
        {
            ExampleINIClient lINIClient = TestRoot.NewINIClient();
            // The defaults are 16 retries and eight workers per processor capped at 32; for
            // example, 2 processors give 16 and 8 give 32.
            Assert.Equal(16, lINIClient.MaximumRetry);
            Assert.Equal(Math.Min(Environment.ProcessorCount * 8, 32), lINIClient.Default_WorkerThreadCount);
            // The temp folder is under the root and exists as soon as the client is constructed.
            Assert.Equal(Path.Combine(TestRoot.RootPath, "ExampleTemp"), lINIClient.TempFolderPath);
            Assert.True(Directory.Exists(lINIClient.TempFolderPath));
            lINIClient.MaximumRetry = 3;
            lINIClient.RetryIntervalMilliseconds = 500;
            // After Save, the file must hold MaximumRetry=3 but no RetryIntervalMilliseconds line,
            // even though that value was set to 500.
            lINIClient.Save();
            string lText = File.ReadAllText(c_INIPath);
            Assert.Contains("MaximumRetry=3", lText);
            Assert.DoesNotContain("RetryIntervalMilliseconds", lText);
            // A fresh client reads the saved value back.
            Assert.Equal(3, new ExampleINIClient().MaximumRetry);
        }

        [Fact]
        public void InvalidTempFolderPathThrows()
        {
            // A relative TempFolderPath is refused with UserException, whose message names the
            // file, the key and the value.
            Exception lException = Assert.Throws<UserException>(() => TestRoot.NewINIClient("TempFolderPath=relative/temp\n"));
            Assert.Equal("Example.ini/TempFolderPath Error:relative/temp", lException.Message);
        }

        [Fact]
        public void CleanContinueFilleRemovesOnlyOldFiles()
        {
            ExampleINIClient lINIClient = TestRoot.NewINIClient();
            string lFolder = lINIClient.TempFolderInfo.FullName;
            // Continue files go after 240 hours, key files after 360.
            string[] lGone = { doTouch(lFolder, "old.continue", 300), doTouch(lFolder, "old.keyfile", 400) };
            // A key file at 300 hours is under its 360-hour limit, and a file with another
            // extension stays however old it is.
            string[] lKept = { doTouch(lFolder, "new.continue", 200), doTouch(lFolder, "new.keyfile", 300), doTouch(lFolder, "old.other", 400) };
            lINIClient.CleanContinueFille();
            Assert.All(lGone, lPath => Assert.False(File.Exists(lPath)));
            Assert.All(lKept, lPath => Assert.True(File.Exists(lPath)));
        }

        private static string doTouch(string inFolder, string inName, int inHoursAgo)
        {
            string lPath = Path.Combine(inFolder, inName);
            Directory.CreateDirectory(inFolder);
            File.WriteAllText(lPath, inName);
            // The cleanup tests rely only on this backdated UTC write time to make a file old.
            File.SetLastWriteTimeUtc(lPath, DateTime.UtcNow.AddHours(-inHoursAgo));
            return lPath;
        }

        [Fact]
        public void RemoveBridgeFileRemovesOnlyOldLogsOfMatchingModules()
        {
            string lLog = BRGEnvironments.GetLogFolderPath();
            // This file is six days old and its log name follows the full pattern, so it is the
            // only one expected to go under a 5-day limit.
            string lGone = doTouch(Path.Combine(lLog, "DTS", "Example"), "UTC20200101.brglog", 24 * 6);
            // The kept files are one only four days old, one whose name is one digit short, one
            // under a module folder other than Example, and one under UCS rather than DTS.
            string[] lKept = {
                doTouch(Path.Combine(lLog, "DTS", "Example"), "UTC20200102.brglog", 24 * 4),
                doTouch(Path.Combine(lLog, "DTS", "Example"), "UTC2020010.brglog", 24 * 6),
                doTouch(Path.Combine(lLog, "DTS", "Other"), "UTC20200101.brglog", 24 * 6),
                doTouch(Path.Combine(lLog, "UCS", "Example"), "UTC20200101.brglog", 24 * 6)
            };
            // While the cancel delegate returns true, nothing is removed. The category is passed
            // as lower-case dts, yet the DTS folder is cleaned on the second call.
            DTSClientFunc.RemoveBridgeFile(() => true, 5, "dts", "^Example$");
            Assert.True(File.Exists(lGone));
            DTSClientFunc.RemoveBridgeFile(() => false, 5, "dts", "^Example$");
            Assert.False(File.Exists(lGone));
            Assert.All(lKept, lPath => Assert.True(File.Exists(lPath)));
        }

        [Fact]
        public void TransportInfoTakesTheINIThenSpecifiedInfo()
        {
            ExampleINIClient lINIClient = TestRoot.NewINIClient("Default_NetworkBandwidthMbps=100\nDefault_WorkerThreadCount=7\nDefault_DataCacheLengthMB=10\n");
            ExampleTransportInfo lFromINI = new ExampleTransportInfo(lINIClient, new SpecifiedInfo(30));
            // From the INI, 100 Mbps gives 12 MB, which is Amend_NetworkBandwidthMbps(100) = 96
            // divided by 8. Pieces default to 4 MB, and the INI's 10 MB cache becomes 64 MB.
            Assert.Equal(12 * TestRoot.MB, lFromINI.TargetPerformance);
            Assert.Equal(4 * TestRoot.MB, lFromINI.PieceLength);
            Assert.Equal(7, lFromINI.WorkerThreadCount);
            Assert.Equal(64L * TestRoot.MB, lFromINI.MaximumQueueDataLength);
            // The arguments are, in order: bandwidth in Mbps, workers, cache MB, piece MB,
            // transfer acceleration, and timeout seconds. The specified values win over the INI,
            // and 20 MB pieces are amended to 16 MB.
            ExampleTransportInfo lSpecified = new ExampleTransportInfo(lINIClient, new SpecifiedInfo(4, 3, 100, 20, false, 30));
            Assert.Equal(1 * TestRoot.MB, lSpecified.TargetPerformance);
            Assert.Equal(16 * TestRoot.MB, lSpecified.PieceLength);
            Assert.Equal(3, lSpecified.WorkerThreadCount);
            Assert.Equal(100L * TestRoot.MB, lSpecified.MaximumQueueDataLength);
            // 100000 Mbps is taken as 100000 / 8 = 12500 MB.
            Assert.Equal(12500L * TestRoot.MB, new ExampleTransportInfo(lINIClient, new SpecifiedInfo(100000, null, null, null, false, 30)).TargetPerformance);
        }

        [Fact]
        public void SpecifiedInfoRoundTripsAndAmends()
        {
            SpecifiedInfo lSpecifiedInfo = new SpecifiedInfo(null, 5, 10, 20, true, 30);
            // Encoding then decoding keeps the null bandwidth. The values come back amended: a
            // cache of 10 as 64, pieces of 20 as 16, and 30 s as 30000 ms.
            SpecifiedInfo lRead = new SpecifiedInfo(lSpecifiedInfo.EncodeString);
            Assert.Null(lRead.NetworkBandwidthMbps);
            Assert.Equal(5, lRead.WorkerThreadCount);
            Assert.Equal(64, lRead.DataCacheLengthMB);
            Assert.Equal(16, lRead.PieceLengthMB);
            Assert.True(lRead.TransferAcceleration);
            Assert.Equal(30000, lRead.HttpTimeoutMilliseconds);
            Assert.Equal(lSpecifiedInfo.EncodeString, lRead.EncodeString);
            // Bandwidth rounds down to a multiple of 8 (100 to 96, 7 to 0). Piece length rounds
            // down to the nearest of 1, 4, 8, 16 or 32 (3 to 1, 7 to 4, 15 to 8, 40 to 32). The
            // cache is raised to at least 64, and null stays null.
            Assert.Equal(new int?[] { 96, 0, 1, 4, 8, 32, 64, 100, null },
                new int?[] { SpecifiedInfo.Amend_NetworkBandwidthMbps(100), SpecifiedInfo.Amend_NetworkBandwidthMbps(7), SpecifiedInfo.Amend_PieceLengthMB(3),
                    SpecifiedInfo.Amend_PieceLengthMB(7), SpecifiedInfo.Amend_PieceLengthMB(15), SpecifiedInfo.Amend_PieceLengthMB(40),
                    SpecifiedInfo.Amend_DataCacheLengthMB(10), SpecifiedInfo.Amend_DataCacheLengthMB(100), SpecifiedInfo.Amend_PieceLengthMB(null) });
        }

        [Fact]
        public void CommandInfoRoundTripsAndFindsItsWorkingFolder()
        {
            // The arguments hold quotes, a newline and non-ASCII text. The accepted return codes
            // are given with spaces and an empty entry, and they parse to 0, 2 and 3.
            CommandInfo lCommandInfo = new CommandInfo(true, "/bin/sh", "/no/such/folder", "-c \"echo a,b\"\n日本語", true, Encoding.UTF8, Encoding.Unicode, " 0, 2,,3 ");
            CommandInfo lRead = new CommandInfo(lCommandInfo.EncodeString);
            Assert.True(lRead.UseCommand);
            Assert.Equal("/bin/sh", lRead.CommandPath);
            Assert.Equal("/no/such/folder", lRead.WorkingDirectoryPath);
            Assert.Equal(lCommandInfo.Arguments, lRead.Arguments);
            Assert.True(lRead.CheckStandardErrorOutput);
            Assert.Equal(Encoding.UTF8.CodePage, lRead.RedirectEncoding_StandardOutput.CodePage);
            Assert.Equal(Encoding.Unicode.CodePage, lRead.RedirectEncoding_StandardError.CodePage);
            Assert.Equal(new[] { 0, 2, 3 }, lRead.AcceptReturnCDs);
            // A working folder that does not exist falls back to the command's own folder.
            Assert.Equal("/bin", lRead.GetWorkingDirectoryPath());
            // An existing working folder is kept as given.
            Assert.Equal(TestRoot.RootPath, new CommandInfo(true, "/bin/sh", TestRoot.RootPath, "", false, Encoding.UTF8, Encoding.UTF8, "").GetWorkingDirectoryPath());
            // With neither a working folder nor an existing command, the common application data
            // folder is used.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), new CommandInfo(true, "/no/such/command", "", "", false, Encoding.UTF8, Encoding.UTF8, "").GetWorkingDirectoryPath());
            // When UseCommand is false, the command path is dropped.
            Assert.Equal(string.Empty, new CommandInfo(false, "/bin/sh", "/bin", "-c", true, Encoding.UTF8, Encoding.UTF8, "0").CommandPath);
        }

        [Fact]
        public void StorageAccessInfoCopiesTheDatasetAccess()
        {
            // The dataset files for FILE01 and FOLDER01 are read from the same relay folder that
            // the command-line tests serve.
            string lDatasets = Path.Combine(TestRoot.Repo, "stubs", "relay", "dtsapi", "2017-12-27", "Owners", "OWNER01", "Datasets");
            StorageAccessInfo lFile = new StorageAccessInfo(JsonDataset.GetObject(File.ReadAllText(Path.Combine(lDatasets, "cd@FILE01"))).AccessInfo);
            Assert.Equal("EXAMPLEACCESSKEY", lFile.S3AccessKey);
            Assert.Equal("examplesecret", lFile.S3SecretAccessKey);
            Assert.Equal("file-bucket", lFile.S3BucketName);
            // FILE01's access info turns server-side encoding on. The test expects it to be off
            // once StorageAccessType is set to 1, and off for FOLDER01.
            Assert.True(lFile.ServerSideEncoding);
            lFile.StorageAccessType = (StorageAccessTypeCode)1;
            Assert.False(lFile.ServerSideEncoding);
            Assert.False(new StorageAccessInfo(JsonDataset.GetObject(File.ReadAllText(Path.Combine(lDatasets, "cd@FOLDER01"))).AccessInfo).ServerSideEncoding);
        }

        [Fact]
        public void ClientControlProgressAndStops()
        {
            ExampleClientControl lAborted = new ExampleClientControl(12000);
            lAborted.AddProgressCurrentLength(3000);
            // Progress is in hundredths of a percent: 3000 of 12000 bytes is 2500, shown as 25.00
            // %.
            Assert.Equal(2500, lAborted.Progress);
            Assert.Equal("25.00 %", lAborted.EditedProgress);
            // A zero length shows 0.00 % rather than failing on a division by zero.
            Assert.Equal("0.00 %", new ExampleClientControl(0).EditedProgress);
            Assert.True(lAborted.Running);
            // Either an abort or a cancel clears Running.
            lAborted.SetAbort("abort");
            Assert.False(lAborted.Running);
            Assert.Equal("abort", lAborted.AbortComments);
            ExampleClientControl lCanceled = new ExampleClientControl(1);
            lCanceled.SetCancel("cancel");
            Assert.False(lCanceled.Running);
            Assert.True(lCanceled.Cancel);
        }
    }
}

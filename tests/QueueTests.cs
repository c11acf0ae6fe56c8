/*
 * Runs ExampleQueueControl in the test process with workers that record every step and can be told
 * to fail their first step. This checks piece coverage, retry, cancel and abort. The INI client
 * has MaximumRetry=2 and a 10 ms retry interval. doCreate writes the data to a new file and sets 1
 * MB pieces with the given worker count and bucket. RecordingQueueControl holds the call list and
 * the failure queue that all its workers share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using lorrevia.com.AWS.Common;
using lorrevia.com.DTS.Example;
using Xunit;

namespace lorrevia.com.DTS.Common.Tests
{
    /// <summary>The example's queue control whose workers record each step and fail the first step as told.</summary>
    public class RecordingQueueControl : ExampleQueueControl
    {
        /// <summary>
        /// Each entry is a step name followed by a piece key, such as 1st followed by the file name
        /// and .000000.
        /// </summary>
        public List<string> Calls = new List<string>();
        /// <summary>
        /// Each exception is thrown once, so N entries make the first N attempts fail.
        /// </summary>
        public Queue<Exception> Failures = new Queue<Exception>();

        public RecordingQueueControl(ExampleClientControl inClientControl, string inFilePath, TransportInfo inTransportInfo, INIClientBase inINIClient, StorageAccessInfo inStorageAccessInfo, KeyHead inKeyHead)
            : base(inClientControl, inFilePath, inTransportInfo, inINIClient, inStorageAccessInfo, inKeyHead) { }

        /// <summary>
        /// Every worker gets the recording behaviour in place of the named Worker#n workers.
        /// </summary>
        public override ClientQueueWorkerBase CreateQueueWorker()
        {
            return new RecordingWorker(this);
        }

        public void Record(string inCall)
        {
            // The list is locked because several workers may record at once.
            lock (this.Calls) this.Calls.Add(inCall);
        }
    }

    public class RecordingWorker : ExampleWorker
    {
        private RecordingQueueControl m_Control;

        /// <summary>
        /// The shared ClientControl is passed on, so the base AfterS3 still adds progress.
        /// </summary>
        public RecordingWorker(RecordingQueueControl inControl) : base("Recording", inControl.ClientControl)
        {
            this.m_Control = inControl;
        }

        public override void CallS3_1st(ClientQueueInstanceBase inClientQueueInstance)
        {
            // The step is recorded before the failure check, so failed attempts are counted too.
            this.m_Control.Record("1st " + inClientQueueInstance.KeyRec.AccessKey);
            // The exception is dequeued under a lock so that two workers cannot take the same one.
            lock (this.m_Control.Failures)
            {
                if (this.m_Control.Failures.Count > 0) throw this.m_Control.Failures.Dequeue();
            }
            // The base put runs only when no failure was thrown.
            base.CallS3_1st(inClientQueueInstance);
        }

        public override void CallS3_2nd(ClientQueueInstanceBase inClientQueueInstance)
        {
            this.m_Control.Record("2nd " + inClientQueueInstance.KeyRec.AccessKey);
            base.CallS3_2nd(inClientQueueInstance);
        }

        public override void AfterS3(ClientQueueInstanceBase inClientQueueInstance)
        {
            this.m_Control.Record("After " + inClientQueueInstance.KeyRec.AccessKey);
            base.AfterS3(inClientQueueInstance);
        }
    }

    public class QueueTests
    {
        private ExampleINIClient m_INIClient = TestRoot.NewINIClient("RetryIntervalMilliseconds=10\nMaximumRetry=2\n");

        private RecordingQueueControl doCreate(byte[] inData, int inWorkerThreadCount, string inBucketName)
        {
            string lFilePath = Path.Combine(TestRoot.RootPath, Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(lFilePath, inData);
            // The arguments follow the order seen in SettingsTests: no bandwidth, the worker
            // count, no cache size, 1 MB pieces, no transfer acceleration, and a 30 s timeout.
            ExampleTransportInfo lTransportInfo = new ExampleTransportInfo(this.m_INIClient, new SpecifiedInfo(null, inWorkerThreadCount, null, 1, false, 30));
            StorageAccessInfo lStorageAccessInfo = new StorageAccessInfo { S3BucketName = inBucketName };
            // This is ceiling division to whole megabytes, matching the 1 MB pieces; 3 bytes give
            // 1 piece.
            KeyHead lKeyHead = new KeyHead((inData.Length + TestRoot.MB - 1) / TestRoot.MB);
            return new RecordingQueueControl(new ExampleClientControl(inData.Length), lFilePath, lTransportInfo, this.m_INIClient, lStorageAccessInfo, lKeyHead);
        }

        [Fact]
        public void EveryPiecePassesEachStepOnce()
        {
            // 3 MB less 5 bytes makes three pieces, the last one 5 bytes short of 1 MB.
            byte[] lData = TestRoot.RandomBytes(3 * TestRoot.MB - 5);
            RecordingQueueControl lControl = this.doCreate(lData, 3, "file-bucket");
            lControl.Exec("Test");
            Assert.False(lControl.StopRequest);
            // 10000 is 100.00 %.
            Assert.Equal(10000, lControl.ClientControl.Progress);
            string[] lKeys = Enumerable.Range(0, 3).Select(i => Path.GetFileName(lControl.FilePath) + "." + i.ToString("D6")).ToArray();
            foreach (string lStep in new[] { "1st ", "2nd ", "After " })
            {
                // Each step must appear exactly once for each of the three keys, whatever order
                // the workers ran in.
                Assert.Equal(lKeys.Select(lKey => lStep + lKey), lControl.Calls.Where(lCall => lCall.StartsWith(lStep)).OrderBy(lCall => lCall));
            }
            // The stored pieces joined in key order must give back the original data.
            Assert.Equal(lData, lKeys.SelectMany(lKey => File.ReadAllBytes(Path.Combine(TestRoot.RootPath, "S3", "file-bucket", lKey))).ToArray());
        }

        /// <summary>
        /// With MaximumRetry=2, one network failure is retried, and two server errors use all three
        /// attempts yet still complete. A missing bucket (404) and a hash error both abort on the
        /// first attempt. Three network failures abort after 1 + 2 attempts with the exception's
        /// message.
        /// </summary>
        public static IEnumerable<object[]> RetryCases()
        {
            // bucket, failure, times it fails, first-step attempts, abort text (null: completes)
            yield return new object[] { "file-bucket", new IOException("network"), 1, 2, null };
            yield return new object[] { "file-bucket", new AWSRestException(HttpStatusCode.InternalServerError, "InternalError"), 2, 3, null };
            yield return new object[] { "missing-bucket", null, 0, 1, "HttpStatus : NotFound(404)" };
            yield return new object[] { "file-bucket", new HashErrorException("Hash Error"), 1, 1, "Occurred Exception" + Environment.NewLine + "Hash Error" };
            yield return new object[] { "file-bucket", new IOException("network"), 3, 3, "network" };
        }

        [Theory]
        [MemberData(nameof(RetryCases))]
        public void RetryControlRetriesOrAborts(string inBucketName, Exception inFailure, int inFailureCount, int inAttempts, string inAbortText)
        {
            // Three bytes make a single piece, so the attempt count is that piece's alone.
            RecordingQueueControl lControl = this.doCreate(new byte[] { 1, 2, 3 }, 1, inBucketName);
            for (int i = 0; i < inFailureCount; i++) lControl.Failures.Enqueue(inFailure);
            lControl.Exec("Test");
            Assert.Equal(inAttempts, lControl.Calls.Count(lCall => lCall.StartsWith("1st ")));
            Assert.Equal(inAbortText != null, lControl.Abort);
            if (inAbortText == null) Assert.Equal(10000, lControl.ClientControl.Progress);
            else Assert.Contains(inAbortText, lControl.AbortComments);
        }

        [Fact]
        public void HeartBeatCancelEndsTheRunWithAcceptCancelComments()
        {
            // With a heartbeat interval of 0 and the cancel already set, the test expects the run
            // to stop before all three pieces are counted. It also expects the INI's
            // AcceptCancelComments to be reported instead of Ctrl+C.
            this.m_INIClient.HeartBeatIntervalSeconds = 0;
            RecordingQueueControl lControl = this.doCreate(TestRoot.RandomBytes(3 * TestRoot.MB), 1, "file-bucket");
            lControl.ClientControl.SetCancel("Ctrl+C");
            lControl.Exec("Test");
            Assert.True(lControl.Cancel);
            Assert.Equal(this.m_INIClient.AcceptCancelComments, lControl.CancelComments);
            Assert.True(lControl.ClientControl.Progress < 10000);
        }

        [Fact]
        public void AbortOverridesCancelAndTheFirstReasonStays()
        {
            // Checks the stop rules: the first cancel text stays, an abort clears the cancel and
            // its text, and after an abort further aborts and cancels change nothing.
            RecordingQueueControl lControl = this.doCreate(new byte[1], 1, "file-bucket");
            lControl.SetCancel("first cancel");
            lControl.SetCancel("second cancel");
            Assert.Equal("first cancel", lControl.CancelComments);
            lControl.SetAbort("first abort");
            Assert.False(lControl.Cancel);
            Assert.Equal(string.Empty, lControl.CancelComments);
            lControl.SetAbort(new Exception("second abort"));
            lControl.SetCancel();
            Assert.True(lControl.Abort && lControl.StopRequest && !lControl.Cancel);
            Assert.Equal("first abort", lControl.AbortComments);
        }
    }
}

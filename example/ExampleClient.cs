/*
 * Uploads one local file to a dataset's S3 bucket in fixed-length pieces by filling in the hooks
 * of the DTS client base classes. ExampleArguments and ExampleINIClient supply the file path and
 * the settings file, and ExampleTransportInfo turns the megabyte settings into byte counts. For
 * each piece number it is given, ExampleQueueControl reads that slice of the file and enqueues it
 * as an ExamplePiece. An ExampleWorker puts the piece, reads it back to compare MD5 hashes, then
 * reports its length to the shared ExampleClientControl and takes it off the queue's data total.
 * ExampleHeartBeat and the workers share that one ExampleClientControl, which is how Ctrl+C and
 * progress reach the transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using lorrevia.com.Bridge.Common;
using lorrevia.com.DTS.Common;

namespace lorrevia.com.DTS.Example
{
    /// <summary>The common arguments plus /f:&lt;path&gt;, the file to send.</summary>
    public class ExampleArguments : MyArgumentsBase
    {
        private const string c_FilePath = "/f";

        public string FilePath { get; private set; }

        public override int DefaultHttpTimeoutSeconds { get { return 30; } }

        protected override void AddArgumentDictionary(Dictionary<string, string> inArgumentDictionary)
        {
            base.AddArgumentDictionary(inArgumentDictionary);
            // The base keys are registered first, and Dictionary.Add would throw if /f were
            // already among them.
            inArgumentDictionary.Add(c_FilePath, string.Empty);
        }

        protected override void GetArgumentValue(EXEArguments inEXEArguments)
        {
            base.GetArgumentValue(inEXEArguments);
            // Program passes this value straight to FileInfo and File.OpenRead, so a bad or absent
            // path ends the run through Program's catch with exit code 1.
            this.FilePath = inEXEArguments[c_FilePath];
        }
    }

    /// <summary>The example's settings, Example.ini.</summary>
    public class ExampleINIClient : INIClientBase
    {
        public override string FileName { get { return "Example.ini"; } }
        public override string TempFolderName { get { return "ExampleTemp"; } }
        public override string ContinueFileExtension { get { return ".continue"; } }

        protected override void RemoveContinueFile(string inFilePath)
        {
            // File.Delete does not throw when the file is already gone, so removing the same
            // continue file twice does not fail.
            File.Delete(inFilePath);
        }
    }

    /// <summary>Piece length from /pl (4 MB when not given), queue limit from /cm or the INI.</summary>
    public class ExampleTransportInfo : TransportInfo
    {
        public ExampleTransportInfo(INIClientBase inINIClient, SpecifiedInfo inSpecifiedInfo) : base(inINIClient, inSpecifiedInfo)
        {
            // Load is called at the end of construction, after the base constructor has been given
            // the INI client and SpecifiedInfo that the two overrides below read.
            this.Load();
        }

        protected override int GetPieceLength()
        {
            // This is int arithmetic: no /pl gives 4 × 1024 × 1024 = 4194304 bytes, and /pl:1
            // gives 1048576. SettingsTests expects SpecifiedInfo to amend piece sizes down to one
            // of 1, 4, 8, 16 or 32 MB.
            return (this.SpecifiedInfo.PieceLengthMB ?? 4) * 1024 * 1024;
        }

        protected override long GetMaximumQueueDataLength()
        {
            // The cast to long happens before the two multiplications, so large cache sizes cannot
            // overflow int; 64 MB gives 67108864.
            return (long)(this.SpecifiedInfo.DataCacheLengthMB ?? this.INIClient.Default_DataCacheLengthMB) * 1024 * 1024;
        }
    }

    /// <summary>The transfer of one file.</summary>
    public class ExampleClientControl : ClientControlBase
    {
        public ExampleClientControl(long inFileLength)
        {
            // Progress is measured against the whole file length; SettingsTests shows 3000 of
            // 12000 bytes as 2500, that is 25.00 %.
            this.ProgressMaximumLength = inFileLength;
        }
    }

    /// <summary>One piece of the file.</summary>
    public class ExamplePiece : ClientQueueInstanceBase
    {
        public byte[] Data { get; private set; }

        /// <summary>
        /// This is the byte count of this piece, which AfterS3 adds to the progress; only the last
        /// piece can be shorter than PieceLength.
        /// </summary>
        public override int AccessDataLength { get { return this.Data.Length; } }

        public ExamplePiece(KeyRec inKeyRec, byte[] inData) : base(inKeyRec)
        {
            this.Data = inData;
        }
    }

    /// <summary>Reads the file's pieces into the queue.</summary>
    public class ExampleQueueControl : ClientQueueControlBase
    {
        /// <summary>
        /// Counts the workers created so far so that each gets its own name: Worker#1, Worker#2 and
        /// so on.
        /// </summary>
        private int m_WorkerCount;

        public ExampleClientControl ClientControl { get; private set; }
        public string FilePath { get; private set; }

        public ExampleQueueControl(ExampleClientControl inClientControl, string inFilePath, TransportInfo inTransportInfo, INIClientBase inINIClient, StorageAccessInfo inStorageAccessInfo, KeyHead inKeyHead)
            : base(inTransportInfo, inINIClient, inStorageAccessInfo, inKeyHead)
        {
            this.ClientControl = inClientControl;
            this.FilePath = inFilePath;
        }

        public override void LoadQueue(int inPieceNumber)
        {
            byte[] lData;
            // The file is opened anew for every piece and closed before the piece is enqueued, so
            // no stream is shared between calls.
            using (FileStream lStream = File.OpenRead(this.FilePath))
            {
                // The long cast keeps the offset from overflowing int on files over 2 GB; piece 2
                // of 1 MB pieces starts at 2097152.
                lStream.Position = (long)inPieceNumber * this.TransportInfo.PieceLength;
                // The last piece takes only what is left: a 2 MB + 100 byte file cut into 1 MB
                // pieces gives piece 2 a length of 100.
                lData = new byte[Math.Min(this.TransportInfo.PieceLength, lStream.Length - lStream.Position)];
                lStream.Read(lData, 0, lData.Length);
            }
            // The key is the file name plus a six-digit piece number, such as send.bin.000002, so
            // keys sort in piece order and CommandLineTests can join them back in that order.
            KeyRec lKeyRec = new KeyRec(Path.GetFileName(this.FilePath) + "." + inPieceNumber.ToString("D6"), lData.Length);
            this.Enqueue(new ExamplePiece(lKeyRec, lData));
        }

        /// <summary>
        /// There is nothing to release here, because each piece's file stream is already closed in
        /// LoadQueue.
        /// </summary>
        public override void EndQueue() { }

        public override ClientQueueWorkerBase CreateQueueWorker()
        {
            this.m_WorkerCount++;
            return new ExampleWorker("Worker#" + this.m_WorkerCount.ToString(), this.ClientControl);
        }

        public override ClientHeartBeatBase CreateHeartBeat()
        {
            // The heartbeat gets the same client control that Ctrl+C cancels.
            return new ExampleHeartBeat(this.ClientControl, this);
        }
    }

    /// <summary>Puts each piece into the dataset's bucket and checks it.</summary>
    public class ExampleWorker : ClientQueueWorkerBase
    {
        /// <summary>
        /// This is the client control shared by all workers; a worker uses it only to add progress.
        /// </summary>
        private ExampleClientControl m_ClientControl;

        public ExampleWorker(string inMethodName, ExampleClientControl inClientControl) : base(inMethodName)
        {
            this.m_ClientControl = inClientControl;
        }

        public override void CallS3_1st(ClientQueueInstanceBase inClientQueueInstance)
        {
            ExamplePiece lPiece = (ExamplePiece)inClientQueueInstance;
            // The piece is stored under its own key in the dataset's bucket.
            this.S3Client.PutObject(this.ClientQueueControl.StorageAccessInfo.S3BucketName, lPiece.KeyRec.AccessKey, lPiece.Data);
        }

        public override void CallS3_2nd(ClientQueueInstanceBase inClientQueueInstance)
        {
            ExamplePiece lPiece = (ExamplePiece)inClientQueueInstance;
            byte[] lStored = this.S3Client.GetObject(this.ClientQueueControl.StorageAccessInfo.S3BucketName, lPiece.KeyRec.AccessKey);
            using (MD5 lMD5 = MD5.Create())
            {
                // Both the stored bytes and the sent bytes are hashed. A mismatch throws
                // HashErrorException, which QueueTests expects to abort the transfer without a
                // retry.
                if (lMD5.ComputeHash(lStored).SequenceEqual(lMD5.ComputeHash(lPiece.Data)) == false)
                {
                    throw new HashErrorException("Hash Error:" + lPiece.KeyRec.AccessKey);
                }
            }
        }

        public override void AfterS3(ClientQueueInstanceBase inClientQueueInstance)
        {
            // Once every piece has passed, the added lengths equal ProgressMaximumLength and
            // Progress reads 10000 (100.00 %).
            this.m_ClientControl.AddProgressCurrentLength(inClientQueueInstance.AccessDataLength);
            // The piece's memory is free now.
            this.ClientQueueControl.SubtractCurrentQueueDataLength(inClientQueueInstance.EnqueueDataLength);
        }
    }

    /// <summary>Answers Cancel once the transfer has a cancel request.</summary>
    public class ExampleHeartBeat : ClientHeartBeatBase
    {
        public ExampleHeartBeat(ClientControlBase inClientControl, ClientQueueControlBase inClientQueueControl) : base(inClientControl, inClientQueueControl) { }

        public override HeartBeatResult CallAPI_HeartBeat()
        {
            // This is read on each heartbeat; QueueTests expects a cancel seen here to end the run
            // with the INI's AcceptCancelComments as the cancel text.
            return this.ClientControl.Cancel ? HeartBeatResult.Cancel : HeartBeatResult.Running;
        }
    }
}

/*
 * Runs one upload from start to end and turns its outcome into an exit code: 0 when completed, and
 * 1 on abort, cancel or any exception, whose type name and message are printed. Old continue and
 * log files are cleared first. Then the transport, storage and key settings are built for
 * ExampleQueueControl, whose abort or cancel is copied to the client control before the result is
 * printed.
 */
using System;
using System.IO;
using lorrevia.com.DTS.Common;

namespace lorrevia.com.DTS.Example
{
    /// <summary>Sends one file to the dataset's storage in pieces.</summary>
    public static class Program
    {
        public static int Main()
        {
            try
            {
                ExampleArguments lArguments = new ExampleArguments();
                ExampleINIClient lINIClient = new ExampleINIClient();
                // The length is read first, so a missing file fails before any cleanup or transfer
                // starts.
                long lFileLength = new FileInfo(lArguments.FilePath).Length;
                ExampleClientControl lClientControl = new ExampleClientControl(lFileLength);
                // Setting Cancel to true keeps the process alive on Ctrl+C; the cancel flag is
                // then seen by ExampleHeartBeat and by the cleanup call below.
                Console.CancelKeyPress += (inSender, inEventArgs) =>
                {
                    inEventArgs.Cancel = true;
                    lClientControl.SetCancel("Ctrl+C");
                };
                lINIClient.CleanContinueFille();
                // The Cancel delegate lets cleanup stop early; SettingsTests expects nothing to be
                // removed while it returns true.
                DTSClientFunc.RemoveBridgeFile(() => lClientControl.Cancel, lINIClient.Remove_LogFileKeepLimitDays, "DTS", "^Example$");

                ExampleTransportInfo lTransportInfo = new ExampleTransportInfo(lINIClient, lArguments.SpecifiedInfo);
                StorageAccessInfo lStorageAccessInfo = new StorageAccessInfo(lArguments.JsonDataset.AccessInfo);
                // This is ceiling division: a 2097252-byte file with 1048576-byte pieces gives
                // (2097252 + 1048575) / 1048576 = 3 pieces, and an empty file gives 0.
                KeyHead lKeyHead = new KeyHead((int)((lFileLength + lTransportInfo.PieceLength - 1) / lTransportInfo.PieceLength));
                using (ExampleQueueControl lQueueControl = new ExampleQueueControl(lClientControl, lArguments.FilePath, lTransportInfo, lINIClient, lStorageAccessInfo, lKeyHead))
                {
                    lQueueControl.Exec("Example");
                    // The workers are disposed here, before the queue control itself is disposed
                    // at the end of the using block.
                    foreach (ClientQueueWorkerBase lWorker in lQueueControl.ClientQueueWorkers) lWorker.Dispose();
                    // Abort is checked before cancel, so a run that has both reports abort.
                    if (lQueueControl.Abort) lClientControl.SetAbort(lQueueControl.AbortComments);
                    else if (lQueueControl.Cancel) lClientControl.SetCancel(lQueueControl.CancelComments);
                }

                Console.WriteLine("Progress: " + lClientControl.EditedProgress);
                // The same order holds here: abort wins over cancel, and both return 1.
                if (lClientControl.Abort)
                {
                    Console.WriteLine("Abort: " + lClientControl.AbortComments);
                    return 1;
                }
                if (lClientControl.Cancel)
                {
                    Console.WriteLine("Cancel: " + lClientControl.CancelComments);
                    return 1;
                }
                Console.WriteLine("Completed");
                return 0;
            }
            catch (Exception lException)
            {
                Console.WriteLine(lException.GetType().Name + ": " + lException.Message);
                return 1;
            }
        }
    }
}

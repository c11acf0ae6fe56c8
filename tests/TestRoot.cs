using System;
using System.IO;
using System.Runtime.CompilerServices;
using lorrevia.com.DTS.Example;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lorrevia.com.DTS.Common.Tests
{
    /// <summary>The root folder (BRG_ROOT) of the tests run in this process, set before the library reads it.</summary>
    internal static class TestRoot
    {
        public static readonly string Repo = doGetRepo();
        public static readonly string RootPath = NewRoot();
        public const int MB = 1024 * 1024;

        static TestRoot()
        {
            Environment.SetEnvironmentVariable("BRG_ROOT", RootPath);
        }

        private static string doGetRepo([CallerFilePath] string inPath = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(inPath));
        }

        /// <summary>A fresh root with the INI folder, the environment file and the file bucket's folder.</summary>
        public static string NewRoot()
        {
            string lRoot = Path.Combine(Path.GetTempPath(), "dts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(lRoot, "INI"));
            Directory.CreateDirectory(Path.Combine(lRoot, "S3", "file-bucket"));
            File.Copy(Path.Combine(Repo, "src", "INI", "DTSEnvironments.ini"), Path.Combine(lRoot, "INI", "DTSEnvironments.ini"));
            return lRoot;
        }

        /// <summary>The example's settings loaded from the given INI text, or with no INI file.</summary>
        public static ExampleINIClient NewINIClient(string inINIText = null)
        {
            string lINIPath = Path.Combine(RootPath, "INI", "Example.ini");
            File.Delete(lINIPath);
            if (inINIText != null) File.WriteAllText(lINIPath, inINIText);
            return new ExampleINIClient();
        }

        public static byte[] RandomBytes(int inLength)
        {
            byte[] lData = new byte[inLength];
            new Random(inLength).NextBytes(lData);
            return lData;
        }
    }
}

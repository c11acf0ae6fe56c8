// Stand-in for the maker's library lorrevia.com.AWS.Common, which is not available here:
// objects are kept as files under S3/<bucket>/<key> of the root.
using System;
using System.IO;
using System.Net;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.AWS.Common
{
    /// <summary>An error answer of S3.</summary>
    public class AWSRestException : Exception
    {
        public HttpStatusCode HttpStatus { get; private set; }
        public string AWSErrorMessage { get; private set; }

        public AWSRestException(HttpStatusCode inHttpStatus, string inAWSErrorMessage) : base(inAWSErrorMessage)
        {
            this.HttpStatus = inHttpStatus;
            this.AWSErrorMessage = inAWSErrorMessage;
        }
    }

    /// <summary>Access key and secret written as key:secret.</summary>
    public class AWSCredential
    {
        public string AccessKey { get; private set; }
        public string SecretAccessKey { get; private set; }

        public AWSCredential(string inCredential)
        {
            int lColon = inCredential.IndexOf(':');
            this.AccessKey = inCredential.Substring(0, lColon);
            this.SecretAccessKey = inCredential.Substring(lColon + 1);
        }
    }

    /// <summary>Puts and gets objects.</summary>
    public class S3Client : IDisposable
    {
        /// <summary>The arguments are not used by this stand-in.</summary>
        public S3Client(string inAccessKey, string inSecretAccessKey, string inRegionSystemName, bool inTransferAcceleration, int inHttpTimeoutMilliseconds) { }

        public void PutObject(string inBucketName, string inKey, byte[] inData)
        {
            string lPath = this.doGetObjectPath(inBucketName, inKey);
            Directory.CreateDirectory(Path.GetDirectoryName(lPath));
            File.WriteAllBytes(lPath, inData);
        }

        public byte[] GetObject(string inBucketName, string inKey)
        {
            string lPath = this.doGetObjectPath(inBucketName, inKey);
            if (File.Exists(lPath) == false) throw new AWSRestException(HttpStatusCode.NotFound, "NoSuchKey");
            return File.ReadAllBytes(lPath);
        }

        private string doGetObjectPath(string inBucketName, string inKey)
        {
            string lBucketPath = Path.Combine(BRGEnvironments.RootFolderPath, "S3", inBucketName);
            if (Directory.Exists(lBucketPath) == false) throw new AWSRestException(HttpStatusCode.NotFound, "NoSuchBucket");
            return Path.Combine(lBucketPath, inKey);
        }

        public void Dispose() { }
    }
}

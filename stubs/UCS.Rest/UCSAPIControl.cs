// Stand-in for the maker's library lorrevia.com.UCS.Rest, which is not available here.
using System;
using System.IO;
using System.Net;
using System.Threading;
using lorrevia.com.UCS.Relay.Common;

namespace lorrevia.com.UCS.Rest
{
    /// <summary>A relay call made with a client for the relay address.</summary>
    public delegate UCSResultInfo UCSAPIMethod(UCSRestClient inUCSRestClient);

    /// <summary>Calls the relay service.</summary>
    public class UCSAPIControl : IDisposable
    {
        private const int c_MaximumTry = 3;
        private INIRelayENV m_INIRelayENV;

        /// <summary>The flag is not used by this stand-in.</summary>
        public UCSAPIControl(INIRelayENV inINIRelayENV, bool inOption)
        {
            this.m_INIRelayENV = inINIRelayENV;
        }

        /// <summary>Calls the method, trying again when the relay can't be reached.</summary>
        public UCSResultInfo CallAPI_RetryControl(UCSAPIMethod inMethod)
        {
            for (int lTry = 1; ; lTry++)
            {
                try
                {
                    return inMethod(new UCSRestClient(this.m_INIRelayENV.RelayURL));
                }
                catch (WebException)
                {
                    if (lTry >= c_MaximumTry) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose() { }
    }

    /// <summary>HTTP calls on the relay.</summary>
    public class UCSRestClient
    {
        private string m_BaseAddress;

        public UCSRestClient(string inBaseAddress)
        {
            this.m_BaseAddress = inBaseAddress.TrimEnd('/');
        }

        /// <summary>An HTTP GET; an answer with an error status is returned, not thrown.</summary>
        public UCSResultInfo Get(string inRelativePath)
        {
            HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(this.m_BaseAddress + inRelativePath);
            lRequest.Timeout = 10000;
            HttpWebResponse lResponse;
            try
            {
                lResponse = (HttpWebResponse)lRequest.GetResponse();
            }
            catch (WebException lException) when (lException.Response != null)
            {
                lResponse = (HttpWebResponse)lException.Response;
            }
            using (lResponse)
            using (StreamReader lReader = new StreamReader(lResponse.GetResponseStream()))
            {
                return new UCSResultInfo(lResponse.StatusCode, lReader.ReadToEnd());
            }
        }
    }

    /// <summary>The answer of a relay call.</summary>
    public class UCSResultInfo
    {
        public HttpStatusCode HttpStatus { get; private set; }
        public string Content { get; private set; }

        public UCSResultInfo(HttpStatusCode inHttpStatus, string inContent)
        {
            this.HttpStatus = inHttpStatus;
            this.Content = inContent;
        }

        /// <summary>The answer as a bad request, telling its status and body.</summary>
        public UCSAPIControlBadRequest UCSBadRequestException
        {
            get { return new UCSAPIControlBadRequest("HttpStatus : " + this.HttpStatus.ToString() + "(" + ((int)this.HttpStatus).ToString() + ")" + Environment.NewLine + this.Content); }
        }
    }

    /// <summary>The relay refused the request.</summary>
    public class UCSAPIControlBadRequest : Exception
    {
        public UCSAPIControlBadRequest(string inMessage) : base(inMessage) { }
    }
}

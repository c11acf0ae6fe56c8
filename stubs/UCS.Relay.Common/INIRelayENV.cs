// Stand-in for the maker's library lorrevia.com.UCS.Relay.Common, which is not available here.
using System;
using System.IO;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.UCS.Relay.Common
{
    /// <summary>The relay settings file in the INI folder of the root.</summary>
    public class INIRelayENV
    {
        /// <summary>The relay settings file's default name.</summary>
        public static string DefaultFileName
        {
            get { return "UCSRelay.ini"; }
        }

        /// <summary>The relay's base address, e.g. http://127.0.0.1:8080</summary>
        public string RelayURL { get; private set; }
        /// <summary>The owner used when none is given.</summary>
        public string PrimaryOwnerCD { get; private set; }

        public INIRelayENV(string inFileName)
        {
            INIFile lINIFile = new INIFile(Path.Combine(BRGEnvironments.RootFolderPath, "INI"), inFileName, false, false);
            this.RelayURL = lINIFile["RelayURL"].GetStringSingleValue(string.Empty);
            this.PrimaryOwnerCD = lINIFile["PrimaryOwnerCD"].GetStringSingleValue(string.Empty);
        }

        /// <summary>Throws a UserException when the relay address is missing or not an absolute http address.</summary>
        public void CheckSetting2Throw()
        {
            Uri lUri;
            if (Uri.TryCreate(this.RelayURL, UriKind.Absolute, out lUri) == false || (lUri.Scheme != Uri.UriSchemeHttp && lUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new UserException("Invalid RelayURL:" + this.RelayURL);
            }
        }
    }
}

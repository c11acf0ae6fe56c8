// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>A key=value settings file.</summary>
    public class INIFile
    {
        private string m_FilePath;
        private Dictionary<string, string> m_Values = new Dictionary<string, string>();

        /// <summary>Reads the file; a missing file holds no keys. The two flags are not used by this stand-in.</summary>
        public INIFile(string inFolderPath, string inFileName, bool inOption1, bool inOption2)
        {
            this.m_FilePath = Path.Combine(inFolderPath, inFileName);
            if (File.Exists(this.m_FilePath) == false) return;
            foreach (string lLine in File.ReadAllLines(this.m_FilePath))
            {
                string lText = lLine.Trim();
                int lEqual = lText.IndexOf('=');
                if (lText.StartsWith(";") || lText.StartsWith("[") || lEqual < 1) continue;
                this.m_Values[lText.Substring(0, lEqual).Trim()] = lText.Substring(lEqual + 1).Trim();
            }
        }

        /// <summary>The item of a key.</summary>
        public INIFileItem this[string inKey]
        {
            get { return new INIFileItem(this.m_Values, inKey); }
        }

        /// <summary>Writes every value under the section header.</summary>
        public void Save(string inSection)
        {
            StringBuilder lSB = new StringBuilder();
            lSB.AppendLine("[" + inSection + "]");
            foreach (KeyValuePair<string, string> lPair in this.m_Values) lSB.AppendLine(lPair.Key + "=" + lPair.Value);
            File.WriteAllText(this.m_FilePath, lSB.ToString());
        }
    }

    /// <summary>One key of an INIFile.</summary>
    public class INIFileItem
    {
        private Dictionary<string, string> m_Values;
        private string m_Key;

        public INIFileItem(Dictionary<string, string> inValues, string inKey)
        {
            this.m_Values = inValues;
            this.m_Key = inKey;
        }

        /// <summary>The value, or the default when the key is missing or not a number.</summary>
        public int GetIntSingleValue(int inDefault)
        {
            int lValue;
            return int.TryParse(this.GetStringSingleValue(string.Empty), out lValue) ? lValue : inDefault;
        }

        /// <summary>The value, or the default when the key is missing.</summary>
        public string GetStringSingleValue(string inDefault)
        {
            string lValue;
            return this.m_Values.TryGetValue(this.m_Key, out lValue) ? lValue : inDefault;
        }

        /// <summary>Changes the value in memory.</summary>
        public void SetIntSingleValue(int inValue)
        {
            this.m_Values[this.m_Key] = inValue.ToString();
        }

        /// <summary>Changes the value in memory.</summary>
        public void SetStringSingleValue(string inValue)
        {
            this.m_Values[this.m_Key] = inValue;
        }
    }
}

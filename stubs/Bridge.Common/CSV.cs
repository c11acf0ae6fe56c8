// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>Comma-separated items.</summary>
    public class CSV
    {
        [Flags]
        public enum StringStyle
        {
            NoLeftSpace = 1,
            NoRightSpace = 2,
            NoBlank = 4
        }

        public string[] Items { get; private set; }

        public string this[int inIndex]
        {
            get { return this.Items[inIndex]; }
        }

        /// <summary>Splits the text at commas, trimming and dropping blanks as the style says.</summary>
        public CSV(string inText, StringStyle inStyle)
        {
            List<string> lItems = new List<string>();
            foreach (string lPart in inText.Split(','))
            {
                string lItem = lPart;
                if ((inStyle & StringStyle.NoLeftSpace) != 0) lItem = lItem.TrimStart();
                if ((inStyle & StringStyle.NoRightSpace) != 0) lItem = lItem.TrimEnd();
                if ((inStyle & StringStyle.NoBlank) != 0 && lItem.Length == 0) continue;
                lItems.Add(lItem);
            }
            this.Items = lItems.ToArray();
        }
    }

    /// <summary>A fixed number of strings packed into one string and read back.</summary>
    public class BSTRX
    {
        public enum StringStyle
        {
            /// <summary>Double-quoted, comma-separated items with inner quotes doubled.</summary>
            DoubleQuatationCancel,
            /// <summary>Comma-separated Base64 of each item's UTF-8 bytes.</summary>
            Base64Extension
        }

        private string[] m_Items;

        public BSTRX(int inCount)
        {
            this.m_Items = Enumerable.Repeat(string.Empty, inCount).ToArray();
        }

        /// <summary>Reads back a string written in the given style.</summary>
        public BSTRX(string inText, StringStyle inStyle)
        {
            if (inStyle == StringStyle.Base64Extension)
            {
                this.m_Items = inText.Split(',').Select(lPart => Encoding.UTF8.GetString(Convert.FromBase64String(lPart))).ToArray();
                return;
            }
            List<string> lItems = new List<string>();
            StringBuilder lItem = new StringBuilder();
            bool lQuoted = false;
            for (int i = 0; i < inText.Length; i++)
            {
                char lChar = inText[i];
                if (lQuoted && lChar == '"' && i + 1 < inText.Length && inText[i + 1] == '"')
                {
                    lItem.Append('"');
                    i++;
                }
                else if (lChar == '"') lQuoted = !lQuoted;
                else if (lChar == ',' && lQuoted == false)
                {
                    lItems.Add(lItem.ToString());
                    lItem.Clear();
                }
                else lItem.Append(lChar);
            }
            lItems.Add(lItem.ToString());
            this.m_Items = lItems.ToArray();
        }

        public string this[int inIndex]
        {
            get { return this.m_Items[inIndex]; }
            set { this.m_Items[inIndex] = value; }
        }

        /// <summary>The items double-quoted and comma-separated.</summary>
        public string Plain
        {
            get { return string.Join(",", this.m_Items.Select(lItem => "\"" + lItem.Replace("\"", "\"\"") + "\"")); }
        }

        /// <summary>The items in Base64, comma-separated.</summary>
        public string Base64Extension
        {
            get { return string.Join(",", this.m_Items.Select(lItem => Convert.ToBase64String(Encoding.UTF8.GetBytes(lItem)))); }
        }
    }
}

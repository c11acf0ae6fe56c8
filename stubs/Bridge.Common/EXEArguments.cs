// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System;
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>The process's own command line, written /key:value.</summary>
    public class EXEArguments
    {
        private Dictionary<string, string> m_Values;

        /// <summary>Reads the command line; the dictionary gives the known keys and their defaults.</summary>
        public EXEArguments(Dictionary<string, string> inArgumentDictionary)
        {
            this.m_Values = new Dictionary<string, string>(inArgumentDictionary);
            string[] lArgs = Environment.GetCommandLineArgs();
            for (int i = 1; i < lArgs.Length; i++)
            {
                int lColon = lArgs[i].IndexOf(':');
                string lKey = lColon < 0 ? lArgs[i] : lArgs[i].Substring(0, lColon);
                if (inArgumentDictionary.ContainsKey(lKey) == false) throw new EXEArgumentsErrorException("Unknown argument " + lKey);
                this.m_Values[lKey] = lColon < 0 ? string.Empty : lArgs[i].Substring(lColon + 1);
            }
        }

        /// <summary>The value given, else the default.</summary>
        public string this[string inKey]
        {
            get { return this.m_Values[inKey]; }
        }
    }
}

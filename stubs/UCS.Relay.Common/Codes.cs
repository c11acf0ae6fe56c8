// Stand-in for the maker's library lorrevia.com.UCS.Relay.Common, which is not available here.
using System.Linq;

namespace lorrevia.com.UCS.Relay.Common
{
    /// <summary>Owner codes.</summary>
    public static class Code_OwnerCD
    {
        public enum CheckResultCode
        {
            OK,
            Empty,
            NotAlphanumeric
        }

        /// <summary>Checks the code; the out value is the code trimmed.</summary>
        public static CheckResultCode Check_All(string inOwnerCD, out string outOwnerCD)
        {
            outOwnerCD = inOwnerCD.Trim();
            if (outOwnerCD.Length == 0) return CheckResultCode.Empty;
            if (outOwnerCD.All(char.IsLetterOrDigit) == false) return CheckResultCode.NotAlphanumeric;
            return CheckResultCode.OK;
        }

        /// <summary>The ID that the relay's paths use for the code: the code itself here.</summary>
        public static string GetID(string inOwnerCD)
        {
            return inOwnerCD;
        }
    }

    /// <summary>Dataset codes.</summary>
    public static class Code_DatasetCD
    {
        public enum CheckResultCode
        {
            OK,
            Empty,
            NotAlphanumeric
        }

        /// <summary>Checks the code; the out value is the code trimmed.</summary>
        public static CheckResultCode Check(string inDatasetCD, out string outDatasetCD)
        {
            outDatasetCD = inDatasetCD.Trim();
            if (outDatasetCD.Length == 0) return CheckResultCode.Empty;
            if (outDatasetCD.All(char.IsLetterOrDigit) == false) return CheckResultCode.NotAlphanumeric;
            return CheckResultCode.OK;
        }
    }
}

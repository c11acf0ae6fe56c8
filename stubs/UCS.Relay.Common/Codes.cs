// Stand-in for the maker's library lorrevia.com.UCS.Relay.Common, which is not available here.
using System.Linq;

namespace lorrevia.com.UCS.Relay.Common
{
    /// <summary>The rule shared by the codes: not empty and alphanumeric.</summary>
    public abstract class Code_Base
    {
        public enum CheckResultCode
        {
            OK,
            Empty,
            NotAlphanumeric
        }

        /// <summary>Checks the code; the out value is the code trimmed.</summary>
        public static CheckResultCode Check(string inCode, out string outCode)
        {
            outCode = inCode.Trim();
            if (outCode.Length == 0) return CheckResultCode.Empty;
            if (outCode.All(char.IsLetterOrDigit) == false) return CheckResultCode.NotAlphanumeric;
            return CheckResultCode.OK;
        }
    }

    /// <summary>Owner codes.</summary>
    public class Code_OwnerCD : Code_Base
    {
        /// <summary>Checks the code; the out value is the code trimmed.</summary>
        public static CheckResultCode Check_All(string inOwnerCD, out string outOwnerCD)
        {
            return Check(inOwnerCD, out outOwnerCD);
        }

        /// <summary>The ID that the relay's paths use for the code: the code itself here.</summary>
        public static string GetID(string inOwnerCD)
        {
            return inOwnerCD;
        }
    }

    /// <summary>Dataset codes.</summary>
    public class Code_DatasetCD : Code_Base { }
}

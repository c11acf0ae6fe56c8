// Stand-in for the maker's library lorrevia.com.Bridge.Common, which is not available here.
using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>An error the user can act on; it ends the work at once.</summary>
    public class UserException : Exception
    {
        public UserException(string inMessage) : base(inMessage) { }
    }

    /// <summary>The environment file cannot give a parameter.</summary>
    public class EnvironmentMissingException : UserException
    {
        public EnvironmentMissingException(string inMessage) : base(inMessage) { }
    }

    /// <summary>A command-line argument is wrong.</summary>
    public class EXEArgumentsErrorException : UserException
    {
        public EXEArgumentsErrorException(string inMessage) : base(inMessage) { }
    }
}

using System.Collections.Generic;

namespace Utility
{
    public static class ApplicationConstants
    {
        /// <summary>
        /// Update IDs left out of the downloaded list; none are named yet.
        /// </summary>
        public static readonly List<string> OSUpdates = new List<string>();

        /// <summary>
        /// Written in the working directory.
        /// </summary>
        public const string ResultFile = "UpdateCatalog.json";
        public const string LogFile = "UpdateCatalog.log";
    }
}

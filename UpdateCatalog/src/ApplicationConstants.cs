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
        /// The scan's JSON list and the program's log, both in the working directory.
        /// </summary>
        public const string ResultFile = "UpdateCatalog.json";
        public const string LogFile = "UpdateCatalog.log";
    }
}

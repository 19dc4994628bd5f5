using System.Collections.Generic;

namespace Utility
{
    public static class ListHelper
    {
        /// <summary>
        /// Joins the IDs into one comma-separated string.
        /// </summary>
        public static string ToCommaSeparatedString(List<string> ids)
        {
            return string.Join(",", ids);
        }
    }
}

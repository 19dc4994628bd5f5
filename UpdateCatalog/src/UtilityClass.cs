namespace Utility
{
    public static class UtilityClass
    {
        /// <summary>
        /// Asks the Windows Update Agent for its product version, which is "10.x" on Windows 10.
        /// </summary>
        public static bool IsWindows10()
        {
            var version = new WindowsUpdateAgentInfo().GetInfo("ProductVersionString") as string;
            return version != null && version.StartsWith("10.");
        }
    }
}

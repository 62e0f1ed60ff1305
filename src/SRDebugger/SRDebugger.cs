namespace SRDebugger
{
    public static class VersionInfo
    {
        /// <summary>
        /// This is const, so assemblies compiled against it keep this value until they are rebuilt.
        /// </summary>
        public const string Version = "1.4.7";
    }

    /// <summary>
    /// Tabs take implicit values 0 to 7 in declaration order, so reordering them changes the number
    /// of each tab.
    /// </summary>
    public enum DefaultTabs
    {
        /// <summary>System Information tab</summary>
        SystemInformation,

        /// <summary>Options tab</summary>
        Options,

        /// <summary>Console tab</summary>
        Console,

        /// <summary>Profiler tab</summary>
        Profiler,

        /// <summary>Bug report tab</summary>
        BugReporter,

        /// <summary>Files tab</summary>
        Files,

        /// <summary>Configuration tab</summary>
        Configuration,

        /// <summary>A/B tab</summary>
        Testing
    }
}

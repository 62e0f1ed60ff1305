/// <summary>
/// Compile-time string constants that describe the build: its number, timestamp, branch, source
/// revision and author.
/// </summary>
public static class BuildInfo
{
    public const string BUILD_NUMBER = "2124";
    public const string BUILD_TIMESTAMP = "Thu Apr 13 20:56:24 2017 -0700";
    public const string BUILD_BRANCH = "master";
    public const string BUILD_REVISION = "6fa31a39271b07261d7b592c2e67d36e29edef3e";
    public const string BUILD_AUTHOR = "builduser";
}

/*
 * Holds version and build metadata as string constants, which callers in other assemblies bake in
 * when they are compiled.
 */
namespace SyleRex.TG.Tools
{
    public static class BuildInfo
    {
        public const string MAJOR_VERSION  = "1";
        public const string MINOR_VERSION  = "1";
        public const string PATCH_VERSION  = "0";
        public const string BUILD_NUMBER = "BUILD_NUMBER";
        public const string BUILD_TIMESTAMP = "BUILD_TIMESTAMP";
        public const string BUILD_BRANCH   = "BUILD_BRANCH";
        public const string BUILD_REVISION = "BUILD_REVISION";
        public const string BUILD_AUTHOR   = "BUILD_AUTHOR";
        /// <summary>
        /// Written as its own literal, so editing MAJOR_VERSION, MINOR_VERSION or PATCH_VERSION
        /// does not change it, and it reads 1.1.0 followed by the BUILD_NUMBER text.
        /// </summary>
        public const string VERSION = "1.1.0.BUILD_NUMBER";
    }
}

using IniParser.Model;

namespace IniParser
{
    /// <summary>
    /// These are three separate entry points, and nothing here fixes their call order, so
    /// implementers must not depend on one.
    /// </summary>
    public interface IIniDataParser
    {
        IniData LoadFromConfig();
        /// <summary>
        /// Create default config files
        /// </summary>
        void CreateConfigFiles(IniData data);
        void Configure();
    }
}

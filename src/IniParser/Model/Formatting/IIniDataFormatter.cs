/*
 * Writes IniData as a string under a settable parser configuration.
 */
using IniParser.Model.Configuration;

namespace IniParser.Model.Formatting
{
    public interface IIniDataFormatter
    {
        string IniDataToString(IniData iniData);

        IIniParserConfiguration Configuration { get; set; }
    }
}

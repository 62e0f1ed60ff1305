using System;
using System.Text.RegularExpressions;

namespace IniParser.Model.Configuration
{
    /// <summary>
    /// Implementers must provide both ICloneable.Clone, which returns object, and the typed Clone
    /// declared below. They differ only by return type, so one needs an explicit interface
    /// implementation. Every property is read-write, so a configuration instance shared between
    /// parsers or formatters is changed for all of them. Clone before adjusting settings for one
    /// use. CommentChar is obsolete in favour of CommentString.
    /// </summary>
    public interface IIniParserConfiguration : ICloneable
    {
        /// <summary>
        /// Defines if the parser should throw or discard invalid lines.
        /// </summary>
        /// <value><c>true</c> if skip invalid lines; otherwise, <c>false</c>.</value>
        bool SkipInvalidLines { get; set; }

        /// <summary>
        /// Defines if the parser throws an exception when it encounters
        /// an invalid line.
        /// </summary>
        /// <value>boolean</value>
        bool ThrowExceptionsOnError { get; set; }

        /// <summary>
        /// Defines if the parser should override the value of a duplicate key
        /// </summary>
        /// <value><c>true</c> if [override duplicate keys]; otherwise, <c>false</c>.</value>
        bool OverrideDuplicateKeys { get; set; }

        /// <summary>
        /// Indicates if the parser should allow keys that are not inside a section
        /// </summary>
        bool AllowKeysWithoutSection { get; set; }

        /// <summary>
        /// Indicates whether the parser supports duplicate sections
        /// </summary>
        bool AllowDuplicateSections { get; set; }

        /// <summary>
        /// Indicates whether the parser supports duplicate keys
        /// </summary>
        bool AllowDuplicateKeys { get; set; }

        // Lexer configuration

        /// <summary>
        /// The key value assigment char
        /// </summary>
        char KeyValueAssigmentChar { get; set; }

        /// <summary>
        /// The comment character
        /// </summary>
        [Obsolete("Please use the CommentString property")]
        char CommentChar { get; set; }

        /// <summary>
        /// The comment string
        /// </summary>
        string CommentString { get; set; }

        /// <summary>
        /// A spacer character used to separate key/values, null for none
        /// Example: key = value
        /// Example: key=value
        /// </summary>
        string AssigmentSpacer { get; set; }

        /// <summary>
        /// The section start character
        /// </summary>
        char SectionStartChar { get; set; }

        /// <summary>
        /// The section end character
        /// </summary>
        char SectionEndChar { get; set; }

        /// <summary>
        /// Custom regular expression used when parsing
        /// a section
        /// </summary>
        Regex SectionRegex { get; set; }

        /// <summary>
        /// Custom regular expression used when parsing
        /// a comment
        /// </summary>
        Regex CommentRegex { get; set; }

        /// <summary>
        /// Creates a deep copy of this IIniStyleConfiguration instance
        /// </summary>
        /// <returns></returns>
        IIniParserConfiguration Clone();
    }
}

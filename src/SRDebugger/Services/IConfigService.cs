using System.Collections.Generic;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
    /// <summary>
    /// Scans objects for Options, implementation specific
    /// </summary>
    public interface IConfigService
    {
        /// <summary>
        /// Gets the collection of config options
        /// </summary>
        ICollection<OptionDefinition> Options { get; }

        /// <summary>
        /// Scan an object for options attributes
        /// </summary>
        /// <param name="obj">Object</param>
        void Scan(object obj);
    }
}

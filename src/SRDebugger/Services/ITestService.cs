using System.Collections.Generic;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
    /// <summary>
    /// Scans for Options, implementation specific
    /// </summary>
    public interface ITestService
    {
        /// <summary>
        /// Gets the collection of Option options
        /// </summary>
        ICollection<OptionDefinition> Options { get; }

        /// <summary>
        /// Scan an object for options attributes
        /// </summary>
        /// <param name="obj">Object</param>
        void Scan(object obj);
    }
}

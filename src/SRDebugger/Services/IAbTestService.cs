using System.Collections.Generic;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
    /// <summary>
    /// Interface for service that scans objects for options
    /// </summary>
    public interface IAbTestService
    {
        /// <summary>
        /// Gets the collection of ABTest options
        /// </summary>
        ICollection<OptionDefinition> Options { get; }

        /// <summary>
        /// Scan an object for options attributes
        /// </summary>
        /// <param name="obj">Object</param>
        void Scan(object obj);
    }
}

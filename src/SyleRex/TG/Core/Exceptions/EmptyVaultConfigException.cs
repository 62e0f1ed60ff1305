/*
 * Empty vault configuration; it is caught by handlers for BadVaultConfigException, and the
 * failures pass through unchanged.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class EmptyVaultConfigException : BadVaultConfigException {

        public EmptyVaultConfigException(List<ServerFail> failures) : base(failures) {
        }
    }
}

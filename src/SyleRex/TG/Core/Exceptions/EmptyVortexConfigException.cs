/*
 * Signals an empty vortex configuration as a handled HTTP exception with INTERNAL_FAILURE and the
 * given failures.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class EmptyVortexConfigException : HandledHttpException {

        public EmptyVortexConfigException(List<ServerFail> failures) : base(ExceptionCode.INTERNAL_FAILURE, failures) {
        }
    }
}

/*
 * Signals that sonar players are not subscribed, reported as a handled HTTP exception with
 * INTERNAL_FAILURE and the failures.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class SonarPlayersAreNotSubscribedException : HandledHttpException {

        public SonarPlayersAreNotSubscribedException(List<ServerFail> failures) : base(ExceptionCode.INTERNAL_FAILURE, failures) {
        }
    }
}

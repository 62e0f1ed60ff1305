/*
 * Empty sonar configuration; it is caught by any handler for BadSonarConfigException, and both
 * constructors just forward.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class EmptySonarConfigException : BadSonarConfigException {

        public EmptySonarConfigException() : base() {
        }

        public EmptySonarConfigException(List<ServerFail> failures) : base(failures) {
        }
    }
}

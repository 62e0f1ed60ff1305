/*
 * Signals that a notification was already fired, reported as INTERNAL_FAILURE with the supplied
 * failure list.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class NotificationAlreadyFired : HandledHttpException {
        
        public NotificationAlreadyFired(List<ServerFail> failures) : base(ExceptionCode.INTERNAL_FAILURE, failures) {
        }
    }
}

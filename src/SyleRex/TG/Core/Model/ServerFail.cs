/*
 * Holds the fields of a failure reported by the server: class, message, stack trace and failure
 * type.
 */
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model {
    public class ServerFail : ModelBase {
        public string Class;
        public string Message;
        public string Stacktrace;
        public string FailureType;
    }
}

/*
 * Bundles a failed call's exception with the request that caused it, the service Type and the
 * ServiceType tag, so a failure can be reported together with where it came from. Each field is
 * set once by the constructor and is exposed only through read-only properties.
 */
using System;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Stateful;

namespace SyleRex.TG.Core
{
    public class AsyncException
    {
        private SerializableRequest request;
        private Exception exception;
        private Type service;
        private StatefulClientBase.ServiceType serviceType;

        public AsyncException(Exception exception, SerializableRequest request, Type service, StatefulClientBase.ServiceType serviceType) {
            this.exception = exception;
            this.request = request;
            this.service = service;
            this.serviceType = serviceType;
        }

        public SerializableRequest Request {
            get { return request; }
        }

        public Exception Exception {
            get { return exception; }
        }

        public Type Service {
            get { return service; }
        }

        public StatefulClientBase.ServiceType ServiceType {
            get { return serviceType; }
        }
    }
}

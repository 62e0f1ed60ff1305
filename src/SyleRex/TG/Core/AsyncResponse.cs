/*
 * Pairs a typed TGResponse with the request that produced it, the service Type and the ServiceType
 * tag, in the same shape AsyncException uses for failures. Fields are assigned only in the
 * constructor and read back through getters, so an instance does not change after creation.
 */
using System;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Stateful;
using TGStatefulClient = SyleRex.TG.Core.Stateful.StatefulClientBase;

namespace SyleRex.TG.Core
{
    public class AsyncResponse<T>
    {
        private SerializableRequest request;
        private TGResponse<T> httpResponse;
        private Type service;
        private TGStatefulClient.ServiceType serviceType;

        /// <summary>
        /// No argument is checked, so null values are stored and returned as given.
        /// </summary>
        public AsyncResponse(TGResponse<T> httpResponse, SerializableRequest request, Type service, TGStatefulClient.ServiceType serviceType) {
            this.httpResponse = httpResponse;
            this.request = request;
            this.service = service;
            this.serviceType = serviceType;
        }

        public SerializableRequest Request {
            get { return request; }
        }

        public TGResponse<T> HttpResponse {
            get { return httpResponse; }
        }

        public Type Service {
            get { return service; }
        }

        public TGStatefulClient.ServiceType ServiceType {
            get { return serviceType; }
        }
    }
}

/*
 * Sends notification requests to the Sonar endpoint. Each method builds a request and wraps the
 * optional success and failure handlers in an AsyncCallback. Inside WithToken, it sends the
 * request with cm.Jwt through Catch on a StatelessTgClient. No method here reads or changes any
 * other shared state.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Sonar;
using SyleRex.TG.Core.Model.Responses.Sonar;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;

namespace SyleRex.TG.Core.Stateful {
    public partial class StatefulSonarClient : StatefulClientBase {
        internal StatefulSonarClient(IEnvironment environment, IStateManagerMediator stateManagerMediator) :
            base(stateManagerMediator) {
            // All requests from this class go to the address in environment.Sonar.
            statelessClient = new StatelessTgClient(environment.Sonar);
        }

        public void CreateNewNotification(Dictionary<string, string> title,
            Dictionary<string, string> message, DateTime time, string url,
            Dictionary<string, string> data, List<string> recipient, string collapseId = null,
            Action<TGResponse<CreateNotificationResponse>> onSuccess = null,
            Action<Exception> onFail = null) {
            // The object returned by To(recipient) is what gets sent, so the recipient list is
            // attached before the optional collapse id is set.
            var request = new CreateNotificationRequest(title, message, time, url, data).To(recipient);
            // CollapseId is assigned only for a non-null argument, so omitting it leaves whatever
            // value the request already holds.
            if (collapseId != null) {
                request.CollapseId = collapseId;
            }
            var callback = new AsyncCallback<CreateNotificationResponse>(onSuccess, onFail);
            WithToken(() => {
                statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback));
            });
        }

        public void RetrieveSingleNotification(string notificationId,
            Action<TGResponse<RetrievedNotificationResponse>> onSuccess = null,
            Action<Exception> onFail = null) {
            var request = new RetrieveNotificationRequest(notificationId);
            var callback = new AsyncCallback<RetrievedNotificationResponse>(onSuccess, onFail);
            // The request is built before WithToken, so notificationId is fixed at call time.
            WithToken(() => { statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback)); });
        }
        
        public void CancelNotification(string notificationId,
            Action<TGResponse<CancelNotificationResponse>> onSuccess = null,
            Action<Exception> onFail = null) {
            var request = new CancelNotificationRequest(notificationId);
            var callback = new AsyncCallback<CancelNotificationResponse>(onSuccess, onFail);
            WithToken(() => { statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback)); });
        }
    }
}

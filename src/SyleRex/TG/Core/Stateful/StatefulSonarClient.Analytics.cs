/*
 * Sends analytics data to the Sonar service. SendStats posts a stats object with string
 * parameters, and SendExchangeRates posts exchange rates. Each pairs the caller's onSuccess and
 * onFail in one AsyncCallback and sends the request from inside the WithToken action.
 */
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Sonar;
using SyleRex.TG.Core.Model.Responses.Sonar;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;
using SyleRex.TG.Mediator;
using SyleRex.TG.Tools;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Stateful
{
    public partial class StatefulSonarClient : StatefulClientBase
    {
        public void SendStats(JObject stats, 
				IDictionary<String, String> parameters,
				Action<TGResponse<AnalyticsResponse>> onSuccess, Action<Exception> onFail)
        {
            var request = new SendStatsRequest (stats, parameters);
			var callback = new AsyncCallback<AnalyticsResponse>(
				onSuccess,
				onFail);

			// A null JWT makes CreateJwt in StatelessTgClient return an empty header set, so these
			// requests carry no Bearer Authorization header.
			WithToken(() => statelessClient.SendRequest(
				request,
				null,
				Catch(request, callback)));
        }

		public void SendExchangeRates(JObject exchangeRates,
				Action<TGResponse<AnalyticsResponse>> onSuccess, Action<Exception> onFail)
		{
			var request = new SendExchangeRequest (exchangeRates);
			var callback = new AsyncCallback<AnalyticsResponse>(
				onSuccess,
				onFail);

			WithToken(() => statelessClient.SendRequest(
				request,
				null,
				Catch(request, callback)));
		}

    }

}

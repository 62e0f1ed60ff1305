/*
 * Client for the notification endpoints, using the same sync/async pairing as the other clients
 * built on StatelessTgClientBase. Each call sends appId as the "app_id" query parameter and a JWT
 * header; only creation sends a body. Paths are built under "notifications", with the notification
 * id appended as a path segment for single-item calls.
 */
using System.Collections.Specialized;
using EVDEFEN.Model;
using EVDEFEN.Net;
using CreateNotificationResponse = SyleRex.TG.Core.Model.Responses.Sonar.CreateNotificationResponse;
using Method = EVDEFEN.Net.Http.Method;

namespace EVDEFEN {
	public class StatelessSonarClient : StatelessTgClientBase {
		public StatelessSonarClient(System.Uri endpoint) : base(endpoint) {
		}

		/// <summary>
		/// Only the entity inside NotificationCreating is sent as the body; appId rides in the
		/// query string instead.
		/// </summary>
		public TGResponse<CreateNotificationResponse> CreateNewNotification(NotificationCreating notificationRequest, string appId, string jwt) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			var ret = http.InvokeSync<CreateNotificationResponse> (Method.POST, uri ("notifications", queryParams), CreateJwt (jwt), notificationRequest.entity);
			return ret;
		}

		public void CreateNewNotificationAsync(NotificationCreating notificationRequest, string appId, string jwt, AsyncCallback<CreateNotificationResponse> callback) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			http.InvokeAsync<CreateNotificationResponse> (Method.POST, uri ("notifications", queryParams), CreateJwt (jwt), notificationRequest.entity,callback);
		}

		public TGResponse<RetrievedNotification> RetrieveSingleNotification(string notificationId, string appId, string jwt) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			var path = "notifications/" + notificationId;
			var ret = http.InvokeSync<RetrievedNotification> (Method.GET, uri (path, queryParams), CreateJwt (jwt), null);
			return ret;
		}

		public void RetrieveSingleNotificationAsync(string notificationId, string appId, string jwt, AsyncCallback<RetrievedNotification> callback) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			var path = "notifications/" + notificationId;
			http.InvokeAsync<RetrievedNotification> (Method.GET, uri (path, queryParams), CreateJwt (jwt), null, callback);
		}

		/// <summary>
		/// Paging is done by the caller: limit and offset are passed through as given, e.g. limit
		/// 20 and offset 40 request the third page of 20. No range check is made here.
		/// </summary>
		public TGResponse<RetrievedNotificationsList> RetrieveNotificationsList(string appId, int limit, int offset, string jwt) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			queryParams.Add ("limit", limit.ToString());
			queryParams.Add ("offset", offset.ToString());
			var ret = http.InvokeSync<RetrievedNotificationsList> (Method.GET, uri ("notifications", queryParams), CreateJwt (jwt), null);
			return ret;
		}

		public void RetrieveNotificationsListAsync(string appId, int limit, int offset, string jwt, AsyncCallback<RetrievedNotificationsList> callback) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			queryParams.Add ("limit", limit.ToString());
			queryParams.Add ("offset", offset.ToString());
			http.InvokeAsync<RetrievedNotificationsList> (Method.GET, uri ("notifications", queryParams), CreateJwt (jwt), null, callback);
		}

		/// <summary>
		/// The response is read as a string, so whatever the DELETE returns is not mapped to a
		/// model type.
		/// </summary>
		public TGResponse<string> CancelNotification(string notificationId, string appId, string jwt) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			var ret = http.InvokeSync<string> (Method.DELETE, uri ("notifications/" + notificationId, queryParams), CreateJwt (jwt), null);
			return ret;
		}

		public void CancelNotificationAsync(string notificationId, string appId, string jwt, AsyncCallback<string> callback) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("app_id", appId);
			// Builds the same URL as the sync variant, only through a local path variable.
			var path = "notifications/" + notificationId;
			http.InvokeAsync<string> (Method.DELETE, uri (path, queryParams), CreateJwt (jwt), null,callback);
		}
	}
}

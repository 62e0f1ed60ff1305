// Stand-in for the Facebook SDK for Unity 7 (Facebook.Unity): init, login, Graph API, app requests, feed share and
// app events, answered in-process. Nobody is signed in unless a test or the host sets FB.LocalUser: then the login
// dialog signs in as that user and the Graph answers from that user's data. Graph calls without a session fail the way
// the SDK reports it (an OAuthException error); callbacks run at once, as the callers allow. The app requests sent to
// each user are kept in FB.StateFile when the host names one, so that players of other runs sharing it receive them.
// The session is kept on the device (facebook-session.json in the data folder): Init signs its person in again when
// that person is the one at the device. Everyone's picture is a blank image served on 127.0.0.1 by the CDN stand-in.
// The engine's reset (a new start of the app in the same process) ends the SDK's in-memory state, as a new process has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public static class FacebookSettings
	{
		// The app id from the Facebook settings asset (placeholder: the asset is not here).
		public static string AppId = "YOUR_FACEBOOK_APP_ID";
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string userId, IEnumerable<string> permissions)
		{
			UserId = userId;
			Permissions = permissions.Distinct().ToList();
			TokenString = Guid.NewGuid().ToString("N");
		}
	}

	/// <summary>
	/// Someone the stand-in can sign in as (not part of the SDK). Graph fields ("id", "name", "first_name", "picture",
	/// and any a test adds, e.g. "email") answer "me?fields=..."; Friends answer me/friends, InvitableFriends
	/// me/invitable_friends; AppRequests holds the requests others sent to this user (me/apprequests); Feed what they shared.
	/// </summary>
	public class FacebookLocalUser
	{
		public Dictionary<string, object> Fields = new Dictionary<string, object>();
		public List<FacebookLocalUser> Friends = new List<FacebookLocalUser>();
		public List<FacebookLocalUser> InvitableFriends = new List<FacebookLocalUser>();
		public List<Dictionary<string, object>> AppRequests = new List<Dictionary<string, object>>();
		/// <summary>The links this user shared to their feed.</summary>
		public List<string> Feed = new List<string>();

		public FacebookLocalUser(string id, string name)
		{
			Fields["id"] = id;
			Fields["name"] = name;
			Fields["first_name"] = name.Split(' ')[0];
			Fields["picture"] = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", FB.PictureUrl(id) } } } };
		}

		public string Id { get { return (string)Fields["id"]; } }

		internal Dictionary<string, object> Select(IEnumerable<string> fields)
		{
			var d = new Dictionary<string, object>();
			foreach (var f in fields)
				if (Fields.ContainsKey(f))
					d[f] = Fields[f];
			return d;
		}
	}

	public static class FB
	{
		/// <summary>The person at the device (set by a test or the host's option); null: every login is cancelled.</summary>
		public static FacebookLocalUser LocalUser;

		/// <summary>Where the app requests sent to each user are kept (the user's id to the requests), or null.</summary>
		public static string StateFile;

		static FacebookLocalUser _user;
		// Request and post ids go on from the clock at each start, so that they differ from those of earlier starts.
		static long _requestCount;
		static string _pictureFolder, _pictureHost;

		static FB()
		{
			Start();
			UnityEngine.Engine.Resetting += Start;
		}

		static void Start()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
			_user = null;
			_requestCount = DateTime.UtcNow.Ticks;
		}

		static string SessionFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-session.json"); } }

		/// <summary>The address of the person's picture: a blank PNG the CDN stand-in serves from a folder of its own, kept
		/// with the run's data.</summary>
		internal static string PictureUrl(string id)
		{
			if (_pictureHost == null)
			{
				_pictureFolder = Directory.CreateDirectory(Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-pictures")).FullName;
				_pictureHost = Cdn.CdnServer.Start(_pictureFolder);
			}
			File.WriteAllBytes(Path.Combine(_pictureFolder, id + ".png"), Convert.FromBase64String(BlankPng));
			return _pictureHost + id + ".png";
		}

		const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
			string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			if (string.IsNullOrEmpty(appId))
				throw new ArgumentException("appId cannot be null or empty!");
			IsInitialized = true;
			var kept = File.Exists(SessionFile) ? JObject.Parse(File.ReadAllText(SessionFile)) : null;
			if (kept != null && LocalUser != null && (string)kept["user_id"] == LocalUser.Id)
				SignIn(kept["permissions"].ToObject<List<string>>());
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
			Console.WriteLine("[Facebook] app event: fb_mobile_activate_app");
		}

		public static void LogPurchase(float logPurchase, string currency)
		{
			Console.WriteLine("[Facebook] app event: fb_mobile_purchase " + logPurchase + " " + currency);
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result;
			if (LocalUser == null)
			{
				// Nobody to sign in: the dialog is closed without a login.
				result = new Result(new Dictionary<string, object> { { "cancelled", true } }, null, true);
			}
			else
			{
				SignIn(IsLoggedIn && _user == LocalUser ? AccessToken.CurrentAccessToken.Permissions.Concat(permissions) : permissions);
				result = new Result(new Dictionary<string, object>
				{
					{ "user_id", _user.Id },
					{ "access_token", AccessToken.CurrentAccessToken.TokenString },
					{ "permissions", string.Join(",", AccessToken.CurrentAccessToken.Permissions) }
				}, null, false);
			}
			if (callback != null)
				callback(result);
		}

		/// <summary>Signs the person at the device in with these permissions and keeps the session on the device.</summary>
		static void SignIn(IEnumerable<string> permissions)
		{
			_user = LocalUser;
			foreach (var u in People())
				if (Requests().TryGetValue(u.Id, out var kept))
					u.AppRequests = kept;
			AccessToken.CurrentAccessToken = new AccessToken(_user.Id, permissions);
			File.WriteAllText(SessionFile, new JObject { ["user_id"] = _user.Id, ["permissions"] = new JArray(AccessToken.CurrentAccessToken.Permissions) }.ToString());
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			_user = null;
			File.Delete(SessionFile);
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken()
			{
				if (IsLoggedIn)
					AccessToken.CurrentAccessToken = new AccessToken(_user.Id, AccessToken.CurrentAccessToken.Permissions);
			}
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			var result = Graph(query, method);
			if (callback != null)
				callback(result);
		}

		static Result Graph(string query, HttpMethod method)
		{
			if (!IsLoggedIn)
				return Error("An active access token must be used to query information about the current user.", "OAuthException", 2500);

			var q = query.TrimStart('/').Split('?');
			var path = q[0];
			var fields = q.Length < 2 ? new string[0] : q[1].Split('&')
				.Where(p => p.StartsWith("fields=")).SelectMany(p => p.Substring(7).Split(','))
				.Select(f => f.Split('.')[0]).ToArray();

			if (method == HttpMethod.GET && path == "me")
				return new Result(_user.Select(fields), null, false);
			if (method == HttpMethod.GET && (path == "me/friends" || path == "me/invitable_friends"))
			{
				var list = path == "me/friends" ? _user.Friends : _user.InvitableFriends;
				return new Result(new Dictionary<string, object> { { "data", list.Select(f => (object)f.Select(fields)).ToList() } }, null, false);
			}
			if (method == HttpMethod.GET && path == "me/apprequests")
				return new Result(new Dictionary<string, object> { { "data", _user.AppRequests.Cast<object>().ToList() } }, null, false);
			if (method == HttpMethod.DELETE && _user.AppRequests.RemoveAll(r => (string)r["id"] == path) > 0)
			{
				SaveRequests();
				return new Result(new Dictionary<string, object> { { "success", true } }, null, false);
			}
			return Error("Unsupported " + method.ToString().ToLower() + " request. Object with ID '" + path + "' does not exist.", "GraphMethodException", 100);
		}

		static IEnumerable<FacebookLocalUser> People()
		{
			return new[] { _user }.Concat(_user.Friends).Concat(_user.InvitableFriends);
		}

		static Dictionary<string, List<Dictionary<string, object>>> Requests()
		{
			var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
			return StateFile != null && File.Exists(StateFile)
				? JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(File.ReadAllText(StateFile), settings)
				: new Dictionary<string, List<Dictionary<string, object>>>();
		}

		static void SaveRequests()
		{
			if (StateFile == null)
				return;
			var all = Requests();
			foreach (var u in People())
				all[u.Id] = u.AppRequests;
			File.WriteAllText(StateFile, JsonConvert.SerializeObject(all));
		}

		static Result Error(string message, string type, int code)
		{
			var error = new Dictionary<string, object> { { "message", message }, { "type", type }, { "code", code } };
			return new Result(new Dictionary<string, object> { { "error", error } }, message, false);
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
			int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Result result;
			var recipients = IsLoggedIn ? _user.Friends.Concat(_user.InvitableFriends).Where(f => to.Contains(f.Id)).Distinct().ToList() : null;
			if (!IsLoggedIn)
				result = Error("An active access token must be used to send app requests.", "OAuthException", 2500);
			else if (recipients.Count == 0 || maxRecipients < recipients.Count)
				result = Error("Invalid recipients.", "OAuthException", 100);
			else
			{
				var requestId = (++_requestCount).ToString();
				foreach (var r in recipients)
				{
					var request = new Dictionary<string, object>
					{
						{ "id", requestId + "_" + r.Id },
						{ "from", new Dictionary<string, object> { { "id", _user.Id }, { "name", _user.Fields["name"] } } },
						{ "message", message },
						{ "created_time", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") }
					};
					if (data != null)
						request["data"] = data;
					r.AppRequests.Add(request);
				}
				SaveRequests();
				Console.WriteLine("[Facebook] app request " + requestId + " from " + _user.Id + " to " + string.Join(",", recipients.Select(r => r.Id)) + ": " + message);
				result = new Result(new Dictionary<string, object> { { "request", requestId }, { "to", recipients.Select(r => (object)r.Id).ToList() } }, null, false);
			}
			if (callback != null)
				callback(result);
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
			string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			Result result = !IsLoggedIn
				? Error("An active access token must be used to share.", "OAuthException", 2500)
				: new Result(new Dictionary<string, object> { { "id", (string.IsNullOrEmpty(toId) ? _user.Id : toId) + "_" + (++_requestCount) } }, null, false);
			if (IsLoggedIn)
			{
				_user.Feed.Add(link != null ? link.ToString() : null);
				Console.WriteLine("[Facebook] " + _user.Id + " shared " + link + " (post " + result.ResultDictionary["id"] + ")");
			}
			if (callback != null)
				callback(result);
		}
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IShareResult : IResult { }

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }

		public Result(Dictionary<string, object> data, string error, bool cancelled)
		{
			ResultDictionary = data;
			RawResult = JsonConvert.SerializeObject(data);
			Error = error;
			Cancelled = cancelled;
		}
	}
}

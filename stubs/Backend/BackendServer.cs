// Stand-in for the game's backend server (identity "fingerprint", player vault, "vortex" analytics): one in-memory
// HTTP service on 127.0.0.1 answering the paths all four services use (/v1/...), in the envelope the client reads
// ({"code", "data", "meta": {"serverTime", "failures"}}). Identities get a signature key; logins are checked against
// it (HMAC-SHA256 of the body and the salt) and answered with a JWT (HS256, signed with the identity's key) in the
// X-Jwt header, which Bearer calls must carry. The vault keeps one realm per identity with a version; a write whose
// expected version is not the current one answers INVALID_VERSION. A secondary id (a device id) already bound stays
// bound to its identity when another identity is created or bound with it (a bind answers the holder, whose keys the
// binder logs in with by that id); a vault read returns the vaults of every identity sharing a secondary id with the
// reader, and a merge of those into the reader's vault takes their shared ids with it.
// It holds no store: a payment verifies only when the billing stand-in issued its receipt (TestStore.WasIssued); any
// other answers NOT_FOUND. Given a state file, it loads the identities, secondary-id bindings, vaults and analytics
// events from it at start and writes them back (a temp file moved in place) after each request that may change them,
// so a later process on the same file knows the saved logins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace Backend
{
	[JsonObject(MemberSerialization.OptIn)]
	public class BackendServer
	{
		enum Code { OK, INTERNAL_FAILURE, INVALID_TOKEN, PERMISSION_DENIED, MALFORMED_REQUEST, NOT_FOUND, INVALID_PATH, INVALID_VERSION }

		class Fail : Exception
		{
			public readonly Code Code;
			public Fail(Code code, string message) : base(message) { Code = code; }
		}

		class Identity
		{
			public string Id, Key;
			public JObject SecondaryIds = new JObject();
			public JObject Contexts = new JObject();
		}

		const string ZeroVersion = "00000000-0000-0000-0000-000000000000";

		/// <summary>The salt the client signs with (its placeholder).</summary>
		public string Salt = "PUT_RANDOM_SALT_HERE";
		/// <summary>The values of every analytics event received, in order.</summary>
		[JsonProperty] public readonly List<JObject> Events = new List<JObject>();
		public Uri Url { get; private set; }

		readonly HttpListener listener = new HttpListener();
		[JsonProperty] readonly Dictionary<string, Identity> identities = new Dictionary<string, Identity>();
		[JsonProperty] readonly Dictionary<string, string> boundTo = new Dictionary<string, string>();
		[JsonProperty] readonly Dictionary<string, JObject> realms = new Dictionary<string, JObject>();
		string stateFile;

		/// <summary>Starts a server on 127.0.0.1 (a free port when none is given); Url is its address. With a state
		/// file, the state is loaded from it (when it exists) and kept in it.</summary>
		public static BackendServer Start(int port = 0, string stateFile = null)
		{
			var server = new BackendServer { stateFile = stateFile };
			if (stateFile != null && File.Exists(stateFile))
			{
				JsonConvert.PopulateObject(File.ReadAllText(stateFile), server);
			}
			if (port == 0)
			{
				port = FreePort();
			}
			server.Url = new Uri("http://127.0.0.1:" + port + "/");
			server.listener.Prefixes.Add(server.Url.ToString());
			server.listener.Start();
			server.listener.BeginGetContext(server.OnContext, null);
			return server;
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Stop()
		{
			listener.Close();
		}

		void OnContext(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(OnContext, null);
			}
			catch (Exception)
			{
				return; // stopped
			}
			var headers = new WebHeaderCollection();
			var meta = new JObject { ["serverTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") };
			var envelope = new JObject();
			try
			{
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				JToken data;
				lock (this)
				{
					data = Handle(context.Request, body, headers);
					if (stateFile != null && context.Request.HttpMethod != "GET")
					{
						File.WriteAllText(stateFile + ".tmp", JsonConvert.SerializeObject(this));
						File.Move(stateFile + ".tmp", stateFile, true);
					}
				}
				envelope["code"] = (int)Code.OK;
				envelope["data"] = data;
			}
			catch (Exception e)
			{
				var fail = e as Fail ?? new Fail(Code.INTERNAL_FAILURE, e.Message);
				envelope["code"] = (int)fail.Code;
				meta["failures"] = new JArray(new JObject { ["class"] = fail.Code.ToString(), ["message"] = fail.Message });
			}
			envelope["meta"] = meta;
			var bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
			context.Response.Headers.Add(headers);
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		JToken Handle(HttpListenerRequest request, string body, WebHeaderCollection headers)
		{
			var path = request.Url.AbsolutePath.TrimEnd('/').Split('/').Skip(2).ToArray(); // after "/v1"
			var json = body.Length > 0 ? JToken.Parse(body) : null;
			var route = request.HttpMethod + " " + string.Join("/", path.Select((p, i) => i == 1 && path[0] == "identities" && p != "secondary" && p != "map" ? "{id}" : p));
			switch (route)
			{
				case "GET info":
					return new JObject { ["health"] = new JArray(new JObject { ["name"] = "backend", ["status"] = "OK" }), ["version"] = new JObject { ["version"] = "1" }, ["timeStamp"] = DateTime.UtcNow };
				case "POST identities":
					return CreateIdentity((JObject)json["content"], headers);
				case "POST identities/{id}":
					return Login(Find(path[1]), request, body, headers);
				case "POST identities/secondary":
					string pid;
					if (!boundTo.TryGetValue(request.QueryString["id"] ?? "", out pid))
					{
						throw new Fail(Code.NOT_FOUND, "Secondary id is not bound");
					}
					if (json["content"] != null && json["content"].Type == JTokenType.Object)
					{
						identities[pid].SecondaryIds[request.QueryString["id"]] = json["content"];
					}
					return Login(identities[pid], request, body, headers);
				case "PATCH identities/{id}/bind":
					return Bind(Authorize(request, path[1]), (JObject)json["content"], request.QueryString["dryRun"] == "true");
				case "GET identities/{id}/contexts":
					return Authorize(request, path[1]).Contexts[request.QueryString["id"] ?? ""] ?? new JObject();
				case "PUT identities/{id}/contexts":
					var owner = Authorize(request, path[1]);
					owner.Contexts[request.QueryString["id"] ?? ""] = new JObject { ["roMeta"] = new JObject(), ["rwMeta"] = json["content"] };
					return IdentityJson(owner);
				case "POST identities/map":
					var mapping = new JObject();
					foreach (var sid in json["content"].Values<string>().Where(boundTo.ContainsKey))
					{
						mapping[sid] = new JObject { ["id"] = boundTo[sid], ["additionalIdentifiers"] = new JArray() };
					}
					return mapping;
				case "GET data/composite":
					var reader = Authorize(request, null);
					var vaults = new JObject();
					foreach (var id in Sharing(reader).Where(realms.ContainsKey))
					{
						vaults["default/" + id] = realms[id];
					}
					return vaults;
				case "PUT data/composite":
					return Write(Authorize(request, null).Id, (JObject)json, new string[0]);
				case "POST data/merge":
					var merger = Authorize(request, null);
					var sources = json["sources"].Values<string>().Select(s => s.Replace("default/", "")).Where(s => s != merger.Id && Sharing(merger).Contains(s)).ToArray();
					var merged = Write(merger.Id, (JObject)json["composite"], sources);
					foreach (var source in sources)
					{
						foreach (var sid in merger.SecondaryIds.Properties().Select(p => p.Name).Where(sid => identities[source].SecondaryIds.Remove(sid)))
						{
							boundTo[sid] = merger.Id;
						}
					}
					return merged;
				default:
					if (request.HttpMethod == "POST" && path.Length == 3 && path[0] == "data" && path[1] == "public")
					{
						Authorize(request, null);
						var result = new JObject();
						foreach (var id in new[] { path[2] }.Concat(json.Values<string>()))
						{
							JObject found;
							if (realms.TryGetValue(id, out found))
							{
								result["default/" + id] = new JObject { ["public"] = found["data"]["public"] ?? new JObject() };
							}
						}
						return result;
					}
					if (request.HttpMethod == "POST" && path.Length == 5 && path[0] == "data" && path[1] == "payments" && path[4] == "verify")
					{
						var provider = (string)json["provider"];
						var purchase = json["meta"]?[provider + ".data"];
						if (purchase == null || !TestStore.WasIssued((string)purchase["transactionId"], (string)purchase["productId"]))
						{
							throw new Fail(Code.NOT_FOUND, "No such purchase");
						}
						return new JObject { [path[3]] = json };
					}
					if ((request.HttpMethod == "POST" || request.HttpMethod == "PUT") && route == request.HttpMethod + " events")
					{
						var sender = Authorize(request, null);
						Verify(request.Headers["X-Authorization"], body, sender.Id);
						Events.Add((JObject)json["content"]["values"]);
						return new JObject { ["id"] = Guid.NewGuid().ToString() };
					}
					throw new Fail(Code.INVALID_PATH, "No such path: " + route);
			}
		}

		JObject CreateIdentity(JObject sid, WebHeaderCollection headers)
		{
			var identity = new Identity { Id = Guid.NewGuid().ToString(), Key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant() };
			identity.Contexts["identity"] = new JObject { ["roMeta"] = new JObject { ["createdAt"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") }, ["rwMeta"] = new JObject() };
			identities[identity.Id] = identity;
			if (sid != null && sid["id"] != null)
			{
				identity.SecondaryIds[(string)sid["id"]] = sid["data"] ?? new JObject();
				if (!boundTo.ContainsKey((string)sid["id"]))
				{
					boundTo[(string)sid["id"]] = identity.Id;
				}
			}
			headers["X-Jwt"] = "Bearer " + Token(identity);
			return FullIdentityJson(identity);
		}

		/// <summary>Signature: a login (the identity, a new token); Bearer: the identity with its keys.</summary>
		JObject Login(Identity identity, HttpListenerRequest request, string body, WebHeaderCollection headers)
		{
			var authorization = request.Headers["Authorization"] ?? "";
			if (authorization.StartsWith("Bearer "))
			{
				Authorize(request, identity.Id);
				return FullIdentityJson(identity);
			}
			Verify(authorization, body, identity.Key);
			headers["X-Jwt"] = "Bearer " + Token(identity);
			return IdentityJson(identity);
		}

		JObject Bind(Identity identity, JObject sid, bool dryRun)
		{
			var id = (string)sid["id"];
			string owner;
			if (boundTo.TryGetValue(id, out owner) && owner != identity.Id)
			{
				// The binder shares the id (its vault is read with the holder's, to be merged in) and gets the holder,
				// whose keys it logs in with by that id.
				if (!dryRun)
				{
					identity.SecondaryIds[id] = sid["data"] ?? new JObject();
				}
				return FullIdentityJson(identities[owner]);
			}
			if (!dryRun)
			{
				identity.SecondaryIds[id] = sid["data"] ?? new JObject();
				boundTo[id] = identity.Id;
			}
			return FullIdentityJson(identity);
		}

		JObject Write(string id, JObject update, string[] mergedRealms)
		{
			JObject realm;
			if (!realms.TryGetValue(id, out realm))
			{
				realm = new JObject { ["data"] = new JObject(), ["metadata"] = new JObject(), ["payments"] = new JObject(), ["version"] = ZeroVersion };
			}
			if ((string)update["expectedVersion"] != (string)realm["version"])
			{
				throw new Fail(Code.INVALID_VERSION, "Expected version " + update["expectedVersion"] + " but the vault is at " + realm["version"]);
			}
			foreach (var part in new[] { "data", "metadata", "payments" })
			{
				foreach (var key in update["delete"]?[part]?.Values<string>() ?? new string[0])
				{
					((JObject)realm[part]).Remove(key);
				}
				foreach (var pair in (JObject)update["put"]?[part] ?? new JObject())
				{
					realm[part][pair.Key] = pair.Value;
				}
			}
			realm["version"] = Guid.NewGuid().ToString();
			realms[id] = realm;
			foreach (var merged in mergedRealms)
			{
				realms.Remove(merged);
			}
			return new JObject { ["newVersion"] = realm["version"] };
		}

		/// <summary>The ids of the identity and of those sharing one of its secondary ids.</summary>
		IEnumerable<string> Sharing(Identity identity)
		{
			return identities.Values.Where(i => i == identity || i.SecondaryIds.Properties().Any(p => identity.SecondaryIds[p.Name] != null)).Select(i => i.Id);
		}

		Identity Find(string id)
		{
			Identity identity;
			if (id == null || !identities.TryGetValue(id, out identity))
			{
				throw new Fail(Code.NOT_FOUND, "No such identity");
			}
			return identity;
		}

		/// <summary>The identity whose token the request carries (and, when given, the one it names).</summary>
		Identity Authorize(HttpListenerRequest request, string pathId)
		{
			var authorization = request.Headers["Authorization"] ?? "";
			var parts = authorization.StartsWith("Bearer ") ? authorization.Substring(7).Split('.') : new string[0];
			if (parts.Length != 3)
			{
				throw new Fail(Code.INVALID_TOKEN, "Missing token");
			}
			var payload = JObject.Parse(Encoding.UTF8.GetString(Base64Url(parts[1])));
			Identity identity;
			if (!identities.TryGetValue((string)payload["identity"]?["id"] ?? "", out identity)
				|| Sign(parts[0] + "." + parts[1], identity.Key) != parts[2]
				|| (long)payload["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
			{
				throw new Fail(Code.INVALID_TOKEN, "Invalid token");
			}
			if (pathId != null && pathId != identity.Id)
			{
				throw new Fail(Code.PERMISSION_DENIED, "Token is for another identity");
			}
			return identity;
		}

		void Verify(string authorization, string body, string key)
		{
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
			{
				var expected = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body.Trim() + Salt))).ToLowerInvariant();
				if (authorization != "Signature " + expected)
				{
					throw new Fail(Code.PERMISSION_DENIED, "Bad signature");
				}
			}
		}

		string Token(Identity identity)
		{
			var header = Base64Url(new JObject { ["alg"] = "HS256", ["typ"] = "JWT" });
			var payload = Base64Url(new JObject { ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(), ["identity"] = IdentityJson(identity), ["requestedBy"] = identity.Id, ["roles"] = new JArray("player") });
			return header + "." + payload + "." + Sign(header + "." + payload, identity.Key);
		}

		static string Sign(string text, string key)
		{
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			}
		}

		static string Base64Url(JObject json)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		static byte[] Base64Url(string text)
		{
			text = text.Replace('-', '+').Replace('_', '/');
			return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
		}

		static JObject IdentityJson(Identity identity)
		{
			return new JObject { ["id"] = identity.Id, ["data"] = new JObject { ["secondaryIds"] = identity.SecondaryIds.DeepClone(), ["contexts"] = identity.Contexts.DeepClone() } };
		}

		static JObject FullIdentityJson(Identity identity)
		{
			return new JObject { ["identity"] = IdentityJson(identity), ["keys"] = new JObject { [identity.Id] = identity.Key }, ["secondaryBindings"] = identity.SecondaryIds.DeepClone() };
		}
	}
}

/*
 * Connects the game to the TG backend. On Awake it builds a TGClient with encrypted on-disk
 * stores, loads the local player profile, fetches the app config and then authenticates, falling
 * back to an offline state and exponential retries on failure. After login it pulls the player's
 * vault and either hands a single remote profile to listeners or merges several vault entries into
 * the current primary id; later saves are pushed as diffs against the last server copy. Every
 * request follows one pattern: a callback is registered under the request id with WaitForResponse
 * before the call is sent, and the static ResponseReceived later runs and removes it. The same
 * config drives app-update prompts and downloads of newer level files, tracked in a manifest that
 * is published to Level when downloads finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using UnityEngine;
using UnityEngine.Purchasing;

using SharedCore;
using Fabric.Internal.Crashlytics;
using MiniJSON;
using Fabric.Crashlytics;

using EVDEFEN;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses.Vortex;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;
using CompositeUpdate = SyleRex.TG.Core.Model.Responses.Vault.CompositeUpdate;
using Merge = SyleRex.TG.Core.Model.Responses.Vault.Merge;
using Meta = SyleRex.TG.Core.Model.Responses.Vault.Meta;
using Payment = SyleRex.TG.Core.Model.Responses.Vault.PaymentModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fabric;

/// <summary>
/// A MonoService singleton; the static config and level methods reach the live component through
/// Instance, so they need it to exist.
/// </summary>
public class BackendService : MonoService<BackendService>
{
	/// <summary>
	/// Used both as the client app id and as the encryption key for every .tg store created in Init
	/// and LoadLocalProfile.
	/// </summary>
	public const string AppId = "YOUR-APP-ID";
	/// <summary>
	/// Prefix joined to the primary id to form this player's vault key, as in "default/" + id.
	/// </summary>
	private const string Realm = "default/";
	public const string CachedPqIdKey = "CachedPQID";
	public const string PublicVaultReservedKey = "public";
	public const string CachedFriendIdMappingsKey = "cachedFriendIds";
	/// <summary>
	/// Fixed request id under which PerformLogin registers its offline fallback callback.
	/// </summary>
	public const string PerformLoginRequestId = "PerformLoginRequest";

	/// <summary>
	/// Cap used by StartRetry; with the backoff in WaitRetry the five waits are 0.1, 0.4, 0.9, 1.6
	/// and 2.5 seconds.
	/// </summary>
	private const int MAX_RETRIES = 5;

	/// <summary>
	/// Passed through AsyncException to BindSecondaryIdentity's callback when the current identity
	/// already has a facebook binding.
	/// </summary>
	public class FacebookAlreadyLinkedException : Exception
	{
		public FacebookAlreadyLinkedException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Selects which service client GetServiceInfo sends to.
	/// </summary>
	public enum TGServiceTypes { FINGERPRINT, VAULT, VORTEX }

	public IEnvironment EnvTarget;
	public static string Env;
	public EVDEFEN.TGClient Client;
	private TGLogonStrategy logonStrategy;

	public BackendConfigHelper ConfigHelper;

	/// <summary>
	/// The first two flags become true after either a successful login or the offline fallback,
	/// while bLoggedIn is set only on success.
	/// </summary>
	private static bool bFingerprintInit;
	private static bool bVaultInit;
	private static bool bLoggedIn;

	/// <summary>
	/// Last network status; WebExceptionStatus.Success is the enum's zero value, so IsOffline reads
	/// false until another status is stored here.
	/// </summary>
	public static WebExceptionStatus ConnectionStatus;

	/// <summary>
	/// Cached public-vault object: refreshed from the "public" entry while reading the vault,
	/// rebuilt from the profile on each save and edited by SetPublicVaultData.
	/// </summary>
	private JObject currentPublicVaultData = new JObject();
	/// <summary>
	/// Guards LocalProfile and ProtectedSaveLocalData so swapping the profile reference and writing
	/// it to disk do not interleave.
	/// </summary>
	private object localProfileLock = new object();

	public PlayerProfile _localProfile = new PlayerProfile();

	private TGClient.PersistenceManager localProfilePersistence;
	/// <summary>
	/// Last remote profile announced by RetrieveVault through OnPlayerProfileRetrieved.
	/// </summary>
	public object PendingRemotePlayerProfile = null;

	private TGClient.PersistenceManager localConfigPersistence;
	private TGClient.PersistenceManager localFilesPersistence;

	/// <summary>
	/// Count of level downloads still outstanding; _downloadsCoroutine is non-null while
	/// OnDownloadsCompleted waits for it to reach zero, and that doubles as the guard against
	/// overlapping CheckForNewLevelVersions runs.
	/// </summary>
	private int _downloadsInProgress;
	private Coroutine _downloadsCoroutine = null;

	public static string AppVersion = null;
	/// <summary>
	/// Non-null while a vault merge is being built or sent; HandleVaultMerge returns early while it
	/// is set.
	/// </summary>
	private Merge _pendingMerge;
	public float lastSaveTime;
	/// <summary>
	/// JSON of the last profile sent to or read from the server; CreateDataUpdate diffs against it
	/// so only changed top-level fields are uploaded.
	/// </summary>
	private JObject lastServerSave = null;
	/// <summary>
	/// Profiles parsed from each vault entry during a merge, keyed by vault key.
	/// </summary>
	private Dictionary<string, PlayerProfile> _mergeProfiles = new Dictionary<string, PlayerProfile>();

	/// <summary>
	/// Static table of pending callbacks keyed by request id, filled by WaitForResponse and drained
	/// by ResponseReceived.
	/// </summary>
	private static NiceDictionary<string, Action<object, AsyncException>> _responseCallbacks = new NiceDictionary<string, Action<object, AsyncException>>();

	/// <summary>
	/// Level manifest keyed by level number, shared by CheckForNewLevelVersions, its download
	/// callbacks and ConfigDownloadsCompleted.
	/// </summary>
	private static NiceDictionary<int, LevelManifest> _localFiles;
	/// <summary>
	/// Stays -1 until CheckForNewLevelVersions records a config version.
	/// </summary>
	public static int CurrentConfigVersion = -1;

	/// <summary>
	/// Per-method retry state: the pending backoff coroutine, or null, and how many retries have
	/// been scheduled.
	/// </summary>
	private class RetryInfo
	{
		public Coroutine timer;
		public int retries;
	}
	/// <summary>
	/// Keyed by the Action delegate; delegates compare equal when they share method and target, so
	/// StartRetry(PerformLogin) and StopRetry(PerformLogin) hit the same entry even though each
	/// call creates a new delegate.
	/// </summary>
	private Dictionary<Action, RetryInfo> retryMethods = new Dictionary<Action, RetryInfo>();

	/// <summary>
	/// Deletes every .tg store in persistent data, which covers the credentials, request queue,
	/// profile, config and level-manifest files created in this class, plus the experiments folder.
	/// PlayerPrefs entries are left untouched.
	/// </summary>
	public static void WipeAllState()
	{
		string[] files = Directory.GetFiles(Application.persistentDataPath, "*.tg");
		foreach (string file in files)
		{
            File.Delete(file);
        }
        
        string folder = Application.persistentDataPath + "/experiments";
        if(Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

	public static bool IsForceNewPrimaryId { get { return false; } }

	/// <summary>
	/// Event names are the type name plus a suffix, such as "BackendService.OnLoggedIn", so
	/// listeners subscribe through these properties to get the same string.
	/// </summary>
	static public string OnFacebookLoggedIn { get { return typeof(BackendService) + ".OnFacebookLoggedIn"; } }
	static public string OnPlayerProfileRetrieved { get { return typeof(BackendService) + ".OnPlayerProfileRetrieved"; } }
	static public string OnNoRemotePlayerProfileFound { get { return typeof(BackendService) + ".OnNoRemotePlayerProfileFound"; } }
	static public string OnSecondaryIdentityLinked { get { return typeof(BackendService) + ".OnSecondaryIdentityLinked"; } }
	static public string OnGetAppConfig { get { return typeof(BackendService) + ".OnGetAppConfig"; } }
	static public string OnConfigDownloadsCompleted { get { return typeof(BackendService) + ".OnConfigDownloadsCompleted"; } }
	static public string OnLocalProfileLoaded { get { return typeof(BackendService) + ".OnLocalProfileLoaded"; } }
	static public string OnLoggedIn { get { return typeof(BackendService) + ".OnLoggedIn"; } }
	static public string OnPurchaseValidated { get { return typeof(BackendService) + ".OnPurchaseValidated"; } }
	static public string OnUpdateGameVersion { get { return typeof(BackendService) + ".OnUpdateGameVersion"; } }

	/// <summary>
	/// Every event name above is passed to Messenger.MarkAsPermanent; a newly added event name
	/// needs a line here to be treated the same way.
	/// </summary>
	private void MarkEventsPermanent()
	{
		Messenger.MarkAsPermanent(OnFacebookLoggedIn);
		Messenger.MarkAsPermanent(OnPlayerProfileRetrieved);
		Messenger.MarkAsPermanent(OnNoRemotePlayerProfileFound);
		Messenger.MarkAsPermanent(OnSecondaryIdentityLinked);
		Messenger.MarkAsPermanent(OnGetAppConfig);
		Messenger.MarkAsPermanent(OnConfigDownloadsCompleted);
		Messenger.MarkAsPermanent(OnLocalProfileLoaded);
		Messenger.MarkAsPermanent(OnLoggedIn);
		Messenger.MarkAsPermanent(OnPurchaseValidated);
		Messenger.MarkAsPermanent(OnUpdateGameVersion);
	}

	/// <summary>
	/// True once login has finished either way, since both LoginSuccessCallback and
	/// HandleOfflineInit set both flags; it does not mean the player is logged in.
	/// </summary>
	public static bool IsInit
	{
		get { return bFingerprintInit && bVaultInit; }
	}

	/// <summary>True once the login has succeeded or fallen back to the offline state.</summary>
	public static bool IsLoginAttemptDone { get { return bFingerprintInit; } }

	/// <summary>
	/// True when no login has succeeded yet or the last network status counts as offline;
	/// BindSecondaryIdentity uses it to refuse binding.
	/// </summary>
	public static bool IsOfflineNotLoggedIn
	{
		get { return !bLoggedIn || IsOffline; }
	}

	/// <summary>
	/// The statuses listed mean a server answered, even with an error, so only transport-level
	/// failures such as timeouts or failed name resolution count as offline.
	/// </summary>
	public static bool IsOffline
	{
		get
		{
			return ConnectionStatus != WebExceptionStatus.Success &&
			ConnectionStatus != WebExceptionStatus.ProtocolError &&
			ConnectionStatus != WebExceptionStatus.ServerProtocolViolation &&
			ConnectionStatus != WebExceptionStatus.MessageLengthLimitExceeded;
		}
	}

	/// <summary>
	/// Locked accessor for the profile reference; it does not lock the profile's own contents.
	/// </summary>
	public PlayerProfile LocalProfile
	{
		get
		{
			lock (localProfileLock)
			{
				return _localProfile;
			}
		}
		set
		{
			lock (localProfileLock)
			{
				_localProfile = value;
			}
		}
	}

	/// <summary>
	/// Always targets the production environment.
	/// </summary>
	private void InitEnvironment()
	{
		EnvTarget = new TGEnv.Prod();
		Env = string.Empty;
	}

	/// <summary>
	/// AppVersion is set before Init so later config checks can compare against it, and the helper
	/// components are attached before Init because GetAppConfig goes through ConfigHelper.
	/// </summary>
	protected override void Awake()
	{
		ProfilingHelper.BeginAwake("BackendService");
		base.Awake();

		AppVersion = Application.version;
		IconSyncStatus.Show();
		MarkEventsPermanent();
		InitEnvironment();
		if (!gameObject.GetComponent<UnityMainThreadDispatcher>())
		{
			gameObject.AddComponent<UnityMainThreadDispatcher>();
		}
		ConfigHelper = gameObject.GetOrAddComponent<BackendConfigHelper>();
		if (!gameObject.GetComponent<ABTestManager>())
		{
			gameObject.AddComponent<ABTestManager>();
		}
		Init();
		ProfilingHelper.FinishAwake("BackendService");
	}

	private void OnEnable()
	{
		RegisterListeners();
	}

	private void OnDisable()
	{
		DeregisterListeners();
	}

	private void RegisterListeners()
	{

	}
	private void DeregisterListeners()
	{

	}

	public void Init()
	{
		// Installs RemoteCertificateValidationCallback process-wide through ServicePointManager,
		// so it applies to requests beyond the backend calls made here.
		ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;

		ProtocolPolicy.Instance = new LogProtocolPolicy();
		SyleRex.TG.TGApi.Init();

		// The same key protects every .tg store below.
		string encryptionKey = AppId;

		TGClient.PersistenceManager credentialsPersistence =
			new TGClient.PersistenceManager(Application.persistentDataPath, "credentials.tg", encryptionKey);
		TGClient.StateManager stateManager = new TGClient.StateManager(AppId, credentialsPersistence);

		TGClient.PersistenceManager requestsPersistence =
			new TGClient.PersistenceManager(Application.persistentDataPath, "requestsV002.tg", encryptionKey);
		logonStrategy = new TGLogonStrategy();

		Client = new EVDEFEN.TGClient(EnvTarget, new TGResponseListener(), stateManager, requestsPersistence, logonStrategy);

		// Config and level-manifest stores are created only after the profile has loaded, and
		// before GetAppConfig, which writes to localConfigPersistence; login begins only after the
		// client's saved state has been restored.
		LoadLocalProfile(delegate
		{
			localConfigPersistence = new TGClient.PersistenceManager(Application.persistentDataPath, "octopus_config.tg", encryptionKey);
			localFilesPersistence = new TGClient.PersistenceManager(Application.persistentDataPath, "files.tg", encryptionKey);

			GetAppConfig(false);

			this.AsyncAndContinue(
				() => Client.RestoreState(),
				PerformLogin
			);
		});
	}

	/// <summary>
	/// Registers an offline fallback under PerformLoginRequestId, then starts authentication; its
	/// success and failure callbacks are queued onto the main thread through
	/// UnityMainThreadDispatcher so flag updates and coroutines run there.
	/// </summary>
	private void PerformLogin()
	{
		WaitForResponse(PerformLoginRequestId, delegate(object response, AsyncException exception)
			{
				if (exception != null)
				{
					Log.ErrorThreadSafe("Fingerprint login failed, using offline state: " + exception + " " + exception.Exception);
					HandleOfflineInit();
				}
			});

		this.AsyncAndContinue(
			delegate
			{
				Client.AuthenticateAsync(
					delegate { UnityMainThreadDispatcher.Instance().Enqueue(LoginSuccessCallback()); },
					delegate { UnityMainThreadDispatcher.Instance().Enqueue(LoginFailureCallback()); });
			},
			() => {}
		);
	}

	/// <summary>
	/// Clears any pending login retry, marks the service initialized and logged in, fetches the
	/// vault and tags crash reports with the primary id.
	/// </summary>
	private IEnumerator LoginSuccessCallback()
	{
		StopRetry(PerformLogin);
		bFingerprintInit = true;
		bLoggedIn = true;
		bVaultInit = true;

		RetrieveVault();

		SetCrashlyticsUserId(Client.StateManager.PrimaryId);
		CrashlyticsInit.SetUserIdentifier();

		yield return null;
	}

	/// <summary>
	/// Enters the offline state at once so IsInit becomes true, then schedules another PerformLogin
	/// with backoff; once MAX_RETRIES is reached StartRetry stops scheduling.
	/// </summary>
	private IEnumerator LoginFailureCallback()
	{
		Log.WarningThreadSafe("Failed to AuthenticateAsync. Attempting Retry.");
		HandleOfflineInit();
		StartRetry(PerformLogin);

		yield return null;
	}

	/// <summary>
	/// Also caches the id in PlayerPrefs under CachedPqIdKey and saves PlayerPrefs immediately.
	/// </summary>
	public static void SetCrashlyticsUserId(string userPrimaryId)
	{
		Crashlytics.SetKeyValue("PQID", userPrimaryId);
		PlayerPrefs.SetString(CachedPqIdKey, userPrimaryId);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Sets the init flags without bLoggedIn, so IsInit becomes true while IsOfflineNotLoggedIn
	/// stays true.
	/// </summary>
	private void HandleOfflineInit()
	{
		bFingerprintInit = true;
		bVaultInit = true;

		IconSyncStatus.Hide();
    }

	/// <summary>
	/// Creates the profile store on first call and reuses it afterwards. A fresh PlayerProfile is
	/// passed as loadState's default; OnLocalProfileLoaded is broadcast before PostLoad runs, and
	/// continueWith runs last, even when the loaded profile is null.
	/// </summary>
	public void LoadLocalProfile(Action continueWith = null)
	{
		if (localProfilePersistence == null)
		{
			localProfilePersistence = new TGClient.PersistenceManager(Application.persistentDataPath, "profile.tg", AppId);
		}

		this.AsyncAndContinue(
			delegate
			{
				LocalProfile = localProfilePersistence.loadState<PlayerProfile>(new PlayerProfile());
			},
			delegate
			{
				Messenger.Broadcast(OnLocalProfileLoaded);
				if (LocalProfile == null)
				{
					Log.WarningThreadSafe("ProfileAssistant LoadLocalProfile()  NULL");
				}
				else
				{
					LocalProfile.PostLoad();
				}

				if (continueWith != null)
				{
					continueWith();
				}
			}
		);
	}

	/// <summary>
	/// Coroutine wrapper so a vault refetch can be queued as an IEnumerator; it needs a live
	/// Instance.
	/// </summary>
	public static IEnumerator VersionsDivergedHandler()
	{
		Instance.RetrieveVault();

    	yield return null;
    }

	/// <summary>
	/// Fetches the data, metadata and payments entries for every vault entry the server returns for
	/// this player. Zero entries means no remote profile; exactly one entry under "default/" plus
	/// the current primary id is parsed and announced; anything else, including a single entry
	/// under another key, goes to HandleVaultMerge. A failed fetch schedules a retry.
	/// </summary>
	private void RetrieveVault()
	{
		IconSyncStatus.Show();

        List<string> vaultKeys = new List<string>
		{
			"data",
			"metadata",
			"payments",
		};

		CompositeGetRequest request = new CompositeGetRequest(vaultKeys);
		WaitForResponse(request.RequestId, delegate(object response, AsyncException exception)
		{
			if (exception == null)
			{
				StopRetry(RetrieveVault);

				var vaultResponse = (AsyncResponse<Dictionary<string, CompositeGetResponse>>)response;
				var compositeData = vaultResponse.HttpResponse.content;
				if (compositeData.Count < 1)
				{
					Messenger.Broadcast(OnNoRemotePlayerProfileFound);
				}
				else
				{
					var currentId = Realm + Client.StateManager.PrimaryId;

					if (compositeData.Count == 1 && compositeData.ContainsKey(currentId))
					{
						var jObProfile = new ReferenceValue<JObject>(new JObject());
						var playerProfile = new ReferenceValue<PlayerProfile>();
						this.AsyncAndContinue(
							delegate
							{
								// ConstructPlayerProfileJObject also refreshes
								// currentPublicVaultData, so it must run before
								// DeserializePublicVaultData reads it below. The parsed JSON
								// becomes the diff baseline for the next SaveData.
								jObProfile.Value = ConstructPlayerProfileJObject(compositeData[currentId].data);
								if (jObProfile.Value.Count > 0)
								{
									lastServerSave = jObProfile.Value;
									playerProfile.Value = jObProfile.Value.ToObject<PlayerProfile>();
									playerProfile.Value.DeserializePublicVaultData(currentPublicVaultData);
								}
							},
							delegate
							{
								// playerProfile stays null when the entry held no fields, and then
								// nothing is broadcast.
								if (playerProfile.Value != null)
								{
									PendingRemotePlayerProfile = playerProfile.Value;
									Messenger.Broadcast(OnPlayerProfileRetrieved, playerProfile.Value);
								}
							}
						);
					}
					else
					{
						HandleVaultMerge(compositeData);
					}
				}

				IconSyncStatus.SyncCompleted();
			}
			else
			{
				StartRetry(RetrieveVault);
				IconSyncStatus.Hide();
			}

		});
		Client.Vault.CompositeGet(request);
	}

	/// <summary>
	/// Flattens one vault entry into profile JSON. The "public" key is not copied but stored in
	/// currentPublicVaultData. Object values are unwrapped from a "v" property, else from a
	/// property named like the key, else kept whole: {"coins":{"v":10}} and {"coins":{"coins":10}}
	/// both give coins 10, and {"coins":5} stays 5.
	/// </summary>
	private JObject ConstructPlayerProfileJObject(Dictionary<string, JToken> data)
	{
		JObject playerProfileData = new JObject();
		foreach (var keyValuePair in data)
		{
			if (keyValuePair.Key == PublicVaultReservedKey)
			{
				currentPublicVaultData = keyValuePair.Value as JObject;
				continue;
			}
			JToken value = null;

			// Backwards compatibility for vault data
			JObject obj = keyValuePair.Value as JObject;
			if (obj != null)
			{
				if (!obj.TryGetValue("v", out value))
				{
					obj.TryGetValue(keyValuePair.Key, out value);
				}
			}

			if (value == null)
			{
				value = keyValuePair.Value;
			}

			playerProfileData.Add(keyValuePair.Key, value);
		}
		return playerProfileData;
	}

	/// <summary>
	/// Schedules method again after a squared backoff. Returns false without counting when the
	/// device has no network or a retry is already pending, and also once MAX_RETRIES retries have
	/// been scheduled; in that last case the entry is dropped, so the next failure starts counting
	/// from zero again.
	/// </summary>
	public bool StartRetry(System.Action method)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}

		if (!retryMethods.ContainsKey(method))
		{
			retryMethods[method] = new RetryInfo();
		}

		if (retryMethods[method].timer != null)
		{
			Log.WarningThreadSafe("Retry already in progress for " + method.Method.Name);
			return false;
		}

		if (retryMethods[method].retries >= MAX_RETRIES)
		{
			Log.WarningThreadSafe("Hit max retries for " + method.Method.Name + ", ending retries.");
			retryMethods.Remove(method);
			return false;
		}

		// Counted before WaitRetry reads it, so the first retry waits 1*1*0.1 = 0.1 seconds and
		// the fifth 5*5*0.1 = 2.5 seconds.
		retryMethods[method].retries++;

		retryMethods[method].timer = StartCoroutine(WaitRetry(method));
		return true;
	}

	private IEnumerator WaitRetry(System.Action method)
	{
		float expBackoff = Mathf.Pow(retryMethods[method].retries, 2) * 0.1f;
		yield return new WaitForSeconds(expBackoff);

		// Cleared before the call so that, if method fails again and calls StartRetry, the
		// pending-timer check does not block the next retry.
		retryMethods[method].timer = null;
		// Retries are only added to the dictionary on fail,
		// so if this gets called directly it will reset the retry count.
		method();
	}

	/// <summary>
	/// Cancels a pending retry and forgets its count; success paths call this so a later failure
	/// starts again at one.
	/// </summary>
	public void StopRetry(System.Action method)
	{
		if (retryMethods.ContainsKey(method))
		{
			if (retryMethods[method].timer != null)
			{
				StopCoroutine(retryMethods[method].timer);
			}
			retryMethods.Remove(method);
		}
	}

	/// <summary>
	/// Builds one Merge whose destination is the current primary id's vault key and whose sources
	/// are every returned key, the destination included. Each entry is parsed into _mergeProfiles;
	/// an entry for which LocalProfile.SyncCompare returns true becomes the priority, the last such
	/// one winning when several do, and the UI is cleared for a restore popup. With no match the
	/// destination keeps priority.
	/// </summary>
	private void HandleVaultMerge(Dictionary<string, CompositeGetResponse> compositeData)
	{
		if (_pendingMerge != null)
		{
			return;
		}

		var currentId = Realm + Client.StateManager.PrimaryId;

		_pendingMerge = new Merge();
		_mergeProfiles.Clear();
		_pendingMerge.destination = currentId;
		_pendingMerge.priority = null;
		this.AsyncAndContinue(
			delegate
			{
				foreach (var keyValuePair in compositeData)
				{
					JObject playerProfileData = ConstructPlayerProfileJObject(keyValuePair.Value.data);
					if (playerProfileData.Count > 0)
					{
						var playerProfile = playerProfileData.ToObject<PlayerProfile>();
						_mergeProfiles[keyValuePair.Key] = playerProfile;
					}
					// Keys with no parsable fields are still added as sources even though they
					// have no profile in _mergeProfiles.
					_pendingMerge.sources.Add(keyValuePair.Key);
				}
			},
			delegate
			{
				if (_pendingMerge.sources.Count > 0)
				{
					foreach (var keyValuePair in _mergeProfiles)
					{
						if (LocalProfile.SyncCompare(keyValuePair.Value))
						{
							_pendingMerge.priority = keyValuePair.Key;
						}
					}

					if (string.IsNullOrEmpty(_pendingMerge.priority))
					{
						_pendingMerge.priority = _pendingMerge.destination;
					}
					else
					{
						// Get things out of the way so the player can handle this.
						Messenger.Broadcast("HideAllUI");
						Messenger.Broadcast("RestoreSavePopup");
					}

					PerformVaultMerge();
				}
				else
				{
					_pendingMerge = null;
				}
			}
		);
	}

	/// <summary>
	/// Saves the local profile to disk and sends it with the merge as a forced full update. The
	/// pending merge is cleared on any response, and on success the vault is read again to pick up
	/// the merged result.
	/// </summary>
	private void PerformVaultMerge()
	{
		if (_pendingMerge == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(_pendingMerge.destination) && _pendingMerge.sources.Count > 0)
		{
			this.AsyncAndContinue(
				delegate
				{
					ProtectedSaveLocalData(LocalProfile);
					// force is true, so CreateDataUpdate puts every field regardless of
					// lastServerSave.
					_pendingMerge.composite = CreateDataUpdate(LocalProfile, true);
				},
				delegate
				{
					var request = new MergeRequest(_pendingMerge);

					WaitForResponse(request.RequestId, delegate(object mResponse, AsyncException mException)
					{
						_pendingMerge = null;
						if (mException == null)
						{
							RetrieveVault();
						}
					});

					Client.Vault.Merge(request);
				}
			);
		}
	}

	/// <summary>
	/// Unity calls this on focus changes; regaining focus refetches the vault, which can also start
	/// a merge.
	/// </summary>
	private void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus) //Application is gaining focus
		{
			RetrieveVault();
		}
	}

	/// <summary>
	/// Writes under localProfileLock so a save cannot interleave with a LocalProfile swap.
	/// </summary>
	private void ProtectedSaveLocalData(PlayerProfile data)
	{
		lock (localProfileLock)
		{
			localProfilePersistence.saveState(data);
		}
	}

	/// <summary>
	/// Disk-only save with no server request.
	/// </summary>
	public void SaveLocalData(PlayerProfile data)
	{
		this.AsyncAndContinue(
			() => ProtectedSaveLocalData(data),
			() => {}
		);
	}

	/// <summary>
	/// Assigns the vault key from the primary id when the profile has none and the device is
	/// online, builds a diff against lastServerSave, and always writes the profile to disk. If the
	/// diff is empty no request is sent and callback is never called; otherwise callback runs only
	/// when the server answers without an exception.
	/// </summary>
	public void SaveData(PlayerProfile data, System.Action callback = null, bool force = false)
	{
		var update = new ReferenceValue<CompositeUpdate>();
		this.AsyncAndContinue(
			delegate
			{
				if (string.IsNullOrEmpty(data.VaultKey) && !IsOffline)
				{
					data.VaultKey = Realm + Client.StateManager.PrimaryId;
				}
				update.Value = CreateDataUpdate(data, force);
				ProtectedSaveLocalData(data);
			},
			delegate
			{
				if (update.Value == null)
				{
					return;
				}

				// Request label made of the changed keys joined with '-', including the "public"
				// key that CreateDataUpdate always adds.
				var keys = string.Join("-", update.Value.put.data.Keys.ToArray());
				var req = new CompositeUpdateRequest(update.Value, keys);

				var time = Game.TimeSinceStartup;
				// Saves less than one second apart only log a warning; the request is still sent.
				if ((time - lastSaveTime) <= 1)
				{
					Log.WarningThreadSafe("SaveData called in quick succession! Did you mean to do this?");
				}

				lastSaveTime = time;
				WaitForResponse(req.RequestId, delegate(object response, AsyncException exception)
				{
					if (exception == null)
					{
						if (callback != null)
						{
							callback();
						}
					}
				});
				this.AsyncAndContinue(
					() => Client.Vault.CompositeUpdate(req),
					() => {}
				);
			}
		);
	}

	/// <summary>
	/// Serializes data with PlayerProfile.ServerSaveSerializer and keeps each top-level field whose
	/// string form differs from lastServerSave or is missing from it, or every field when force is
	/// set. With a baseline {coins:10, level:3} and a profile {coins:12, level:3} only coins is
	/// put. Returns null when nothing changed; otherwise adds the public vault data and a metadata
	/// entry keyed by the profile's type name, and makes the new JSON the baseline.
	/// </summary>
	private CompositeUpdate CreateDataUpdate(PlayerProfile data, bool force = false)
	{
		// Prepare and send data update to Backend
		var update = new CompositeUpdate();
		var json = JObject.FromObject(data, PlayerProfile.ServerSaveSerializer);

		foreach (var item in json)
		{
			JToken output;

			// A null lastServerSave means no baseline, so the first save uploads every field.
			if (lastServerSave == null || !lastServerSave.TryGetValue(item.Key, out output) || output.ToString() != item.Value.ToString() || force)
			{
				update.put.data[item.Key] = item.Value;
			}
		}

		if (update.put.data.Count < 1)
		{
			return null;
		}

		// Always send public vault data with regular save requests.
		currentPublicVaultData = data.SerializePublicVaultData();
		update.put.data[PublicVaultReservedKey] = currentPublicVaultData;

		lastServerSave = json;

		var profileType = data.GetType().ToString();
		// InvariantCulture keeps '.' as the decimal separator, so the metadata string parses the
		// same under any device locale.
		var metaData = new Meta {tpe = profileType, meta = JObject.Parse("{version:" + 0.4f.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}"), timestamp = DateTime.UtcNow};
		update.put.metadata[profileType] = metaData;
		return update;
	}

	/// <summary>
	/// Edits one key of the cached public data and uploads the whole public object as the request's
	/// only entry; failures are only logged and the cached change is kept.
	/// </summary>
	public void SetPublicVaultData(string key, JObject value)
	{
		currentPublicVaultData[key] = value;

		var update = new CompositeUpdate();
		update.put.data[PublicVaultReservedKey] = currentPublicVaultData;

		var request = new CompositeUpdateRequest(update);

		WaitForResponse(request.RequestId, delegate (object response, AsyncException exception)
		{
			if (exception == null)
			{

			}
			else
			{
				Log.ErrorThreadSafe("SetPublicVaultData failed.");
			}
		});
		this.AsyncAndContinue(
			() => Client.Vault.CompositeUpdate(request),
			() => {}
		);
	}

	/// <summary>
	/// Resolves facebook friend ids to primary ids and then fetches their public vault data.
	/// Unresolved ids are turned into facebook secondary ids and mapped through Fingerprint; each
	/// returned mapping is cached in PlayerPrefs under the id with the "facebook:" prefix removed.
	/// The callback receives null if mapping fails, and DoPublicGet may not call it at all.
	/// </summary>
	public void GetPublicVaultData(List<string> secondaryIDs, Action<Dictionary<string, Dictionary<string, JToken>>> callback)
	{
		List<String> primaryIds = null;
		Dictionary<string, System.Object> mappingsCached = null;

		PlayerPrefs.DeleteKey(CachedFriendIdMappingsKey);
		var cachedMappingJson = PlayerPrefs.GetString(CachedFriendIdMappingsKey);

		if (!string.IsNullOrEmpty(cachedMappingJson))
		{
			// skip out on secondary id -> primary id mapping for previously saved mappings.
			mappingsCached = Json.Deserialize(cachedMappingJson) as Dictionary<string, System.Object>;
			if (mappingsCached != null && mappingsCached.Count > 0)
			{
				primaryIds = secondaryIDs.Where(id => mappingsCached.ContainsKey(id) && !string.IsNullOrEmpty(mappingsCached[id].ToString())).ToList();
				secondaryIDs = secondaryIDs.Except(primaryIds).ToList();
				primaryIds = primaryIds.Select(id => mappingsCached[id].ToString()).ToList();
			}
		}

		if (secondaryIDs.Count > 0)
		{
			for (int i = 0; i < secondaryIDs.Count; i++)
			{
				secondaryIDs[i] = SecondaryIdentifier.CreateSecondaryId(SecondaryIdType.IDP_FACEBOOK, secondaryIDs[i]);
			}

			var request = new MappingRequest(secondaryIDs);

			WaitForResponse(request.RequestId, delegate (object response, AsyncException exception)
			{
				if (exception == null)
				{
					var mappingResponse = ((AsyncResponse<Dictionary<string, AllPrimaryIds>>)response).HttpResponse.content;
					if (mappingResponse != null && mappingResponse.Count > 0)
					{
						if (mappingsCached == null)
						{
							mappingsCached = new Dictionary<string, System.Object>();
						}
						if (primaryIds == null)
						{
							primaryIds = new List<string>();
						}
						foreach (KeyValuePair<string, AllPrimaryIds> pair in mappingResponse)
						{
							// Ids the server cannot map come back with a null value and are
							// skipped.
							if (pair.Value == null)
							{
								continue;
							}
							primaryIds.Add(pair.Value.id);
							mappingsCached[pair.Key.Replace("facebook:", string.Empty)] = pair.Value.id;
						}

						PlayerPrefs.SetString(CachedFriendIdMappingsKey, Json.Serialize(mappingsCached));
					}

					DoPublicGet(primaryIds, callback);
				}
				else
				{
					Log.ErrorThreadSafe("MapSecondaryIds failed.");
					callback(null);
				}
			});

			Client.Fingerprint.MapSecondaryIdsAsync(request);
		}
		else
		{
			DoPublicGet(primaryIds, callback);
		}
	}

	/// <summary>
	/// Returns without calling callback when there are no primary ids, and a failed request is only
	/// logged, so callers get no callback in either case.
	/// </summary>
	private void DoPublicGet(List<string> primaryIds, Action<Dictionary<string, Dictionary<string, JToken>>> callback)
	{
		if (primaryIds == null || primaryIds.Count < 1)
		{
			return;
		}

		var allIds = new AllPrimaryIds(primaryIds);

		var request = new PublicGetRequest(allIds);

		WaitForResponse(request.RequestId, delegate (object response, AsyncException exception)
		{
			if (exception == null)
			{
				var publicGetResult = ((AsyncResponse<Dictionary<string, Dictionary<string, JToken>>>)response).HttpResponse.content;
				callback(publicGetResult);
			}
			else
			{
				Log.ErrorThreadSafe("PublicGet failed.");
			}
		});
		Client.Vault.PublicGet(request);
	}

	/// <summary>
	/// Records the purchase as a vault payment keyed by its transactionId, or by a new GUID when
	/// there is none, with the store's data under meta[store + ".data"]. The vault write and
	/// VerifyPurchaseReceipt run independently, and only the receipt check decides
	/// OnPurchaseValidated.
	/// </summary>
	public void VerifyPurchaseData(string store, JObject purchaseData, PurchaseEventArgs purchaseEvent)
	{
		var update = new CompositeUpdate();
		var payment = new Payment();
		payment.provider = store;
		payment.meta = new JObject();
		payment.meta[store + ".data"] = purchaseData;
		var transactionId = purchaseData["transactionId"] != null ? purchaseData["transactionId"].ToString() : string.Empty;
		var paymentId = !string.IsNullOrEmpty(transactionId) ? transactionId : Guid.NewGuid().ToString();
		update.put.payments.Add(paymentId, payment);
		var req = new CompositeUpdateRequest(update);

		WaitForResponse(req.RequestId, delegate(object result, AsyncException exception)
		{
			if (exception == null)
			{
			}
			else
			{
				Log.ErrorThreadSafe("CompositeUpdate PURCHASE VALIDATION FAILED: [" + req.RequestId + "] " + exception.Exception);
				if (!IsOffline)
				{
					Log.ErrorThreadSafe("CompositeUpdate: Player " + Client.StateManager.PrimaryId +
						" has invalid purchase: " + ((CompositeUpdateRequest)exception.Request).Update.put.ToString());
				}
			}
		});
		this.AsyncAndContinue(
			() => Client.Vault.CompositeUpdate(req),
			() => {}
		);

		VerifyPurchaseReceipt(payment, paymentId, purchaseEvent);
	}

	/// <summary>
	/// Broadcasts OnPurchaseValidated with true on success, and also when the failure came with a
	/// non-success network status or an INTERNAL_FAILURE code, so the purchase is accepted when
	/// verification itself could not complete. Other failures broadcast false and log the player
	/// and payment.
	/// </summary>
	public void VerifyPurchaseReceipt(Payment payment, string paymentId, PurchaseEventArgs purchaseEvent)
	{
		var req = new VerifySinglePaymentRequest();
		req.Payment = payment;
		req.PaymentId = paymentId;

		WaitForResponse(req.RequestId, delegate(object result, AsyncException exception)
		{
			if (exception == null)
			{
				Messenger.Broadcast(OnPurchaseValidated, purchaseEvent, true);
			}
			else
			{
				// Exceptions that are not HandledHttpException keep the OK code, so they reach the
				// false branch unless the connection status shows a network failure.
				var code = ExceptionCode.OK;
				var e = exception.Exception as HandledHttpException;
				if (e != null)
				{
					code = e.Code;
				}
				Log.ErrorThreadSafe("SINGLE PURCHASE VALIDATION FAILED: [" + req.RequestId + "] " + exception.Exception);
				if (ConnectionStatus != WebExceptionStatus.Success ||
					code == ExceptionCode.INTERNAL_FAILURE)
				{
					Messenger.Broadcast(OnPurchaseValidated, purchaseEvent, true);
				}
				else
				{
					Messenger.Broadcast(OnPurchaseValidated, purchaseEvent, false);
					var pqid = string.Empty;
					// PrimaryId can throw here; the literal name is logged in its place.
					try {
						pqid = Client.StateManager.PrimaryId;
					} catch {
						pqid = "MissingCredentialsException";
					}
					Log.ErrorThreadSafe("VerifySinglePayment: Player " + pqid +
						" has invalid purchase: " + ((VerifySinglePaymentRequest)exception.Request).Payment.ToString());
				}
			}
		});

		Client.Vault.VerifySinglePayment(req);
	}

	/// <summary>
	/// Links a secondary id to the current primary identity and then logs in by it. Returns
	/// silently when offline, not logged in or already bound; a second facebook binding is refused
	/// through callback with FacebookAlreadyLinkedException. Pending Fingerprint requests are
	/// cancelled before binding and pending Vault requests after the login, then the vault is
	/// refetched and OnSecondaryIdentityLinked carries the type, the old primary id and the
	/// bindings from before the bind.
	/// </summary>
	public void BindSecondaryIdentity(SecondaryIdType type, string secondaryId, string key = "", string token = "", Action<object, AsyncException> callback = null)
	{
		if (IsOfflineNotLoggedIn)
		{
			return;
		}

		if(!CanBindSecondaryId(type, secondaryId))
		{
			return;
		}

		secondaryId = SecondaryIdentifier.CreateSecondaryId(type, secondaryId);

		if (type == SecondaryIdType.IDP_FACEBOOK)
		{
			if (Client.StateManager.CurrentIdentity.secondaryBindings.Keys.Any(sid => sid.Contains("facebook:")))
			{
				var e = new AsyncException(new FacebookAlreadyLinkedException("This PrimaryID already has a FBID linked, not binding."));
				if (callback != null)
				{
					callback(null, e);
				}
				return;
			}
		}

		var id = logonStrategy.CreateSID(secondaryId, null);
		// Meta is set only when both key and token are given.
		if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(token))
		{
			id.data.meta[key] = token;
		}

		var request = new BindIdentityRequest(id, allowAutoSwitch: false);
		var oldPQId = Client.StateManager.PrimaryId;
		// Stored in PlayerPrefs before the request is sent, so both ids persist even if the bind
		// does not complete in this session.
		PlayerPrefs.SetString("PreBindPQID", oldPQId);
		PlayerPrefs.SetString("LoginSecondaryId", id.id);

		// Cache the existing secondary ids before merging into actual player profile for trouble shooting.
		var cachedSecondaryBindings = Client.StateManager.CurrentIdentity.secondaryBindings.Keys.ToList();

		this.AsyncAndContinue(
			() => Client.RetryPolicy.CancelPendingRequests(Client.Fingerprint.RequestQueueName()),
			delegate
			{
				WaitForResponse(request.RequestId, delegate(object response, AsyncException exception)
				{
					if (exception == null)
					{
						var loginRequest = new SecondaryIdLoginRequest(id.id);
						WaitForResponse(loginRequest.RequestId, delegate(object r, AsyncException e)
						{
							if (e == null)
							{
								this.AsyncAndContinue(
									() => Client.RetryPolicy.CancelPendingRequests(Client.Vault.RequestQueueName()),
									delegate
									{
										RetrieveVault();
										Messenger.Broadcast(OnSecondaryIdentityLinked, type, oldPQId, cachedSecondaryBindings);
									}
								);
							}

							if (callback != null)
							{
								// After a successful login the bind response is passed on; after a
								// failed login the login response and its exception are.
								callback(e == null ? response : r, e);
							}
						});
						Client.Fingerprint.LoginBySecondaryId(loginRequest);
					}
					else
					{
						if (callback != null)
						{
							callback(response, exception);
						}
					}
				});
				Client.Fingerprint.BindIdentity(request);
			}
		);
	}

	/// <summary>
	/// False when the identity or its bindings are not loaded yet, or when the id, after
	/// CreateSecondaryId formatting, is already bound.
	/// </summary>
	public bool CanBindSecondaryId(SecondaryIdType type, string secondaryId)
	{
		if (Client.StateManager.CurrentIdentity == null || Client.StateManager.CurrentIdentity.secondaryBindings == null)
		{
			return false;
		}

		secondaryId = SecondaryIdentifier.CreateSecondaryId(type, secondaryId);
		return !Client.StateManager.CurrentIdentity.secondaryBindings.ContainsKey(secondaryId);
	}

	/// <summary>
	/// Drops the event with a warning when there is no event or Vortex client; no response callback
	/// is registered.
	/// </summary>
	public void SubmitVortexEvent(VortexEvent _event)
	{
		if (_event == null || Client == null || Client.Vortex == null)
		{
			Log.WarningThreadSafe("SubmitVortexEvent null, quitting");
			return;
		}

		var request = new VortexEventRequest(_event);

		this.AsyncAndContinue(
			() => Client.Vortex.Submit(request),
			() => {}
		);
	}

	/// <summary>
	/// Returns the named context of the current identity, or null when there is no identity or no
	/// such section.
	/// </summary>
	public ContextData GetCurrentContext(string section = "identity")
	{
		return (Client.StateManager.CurrentIdentity != null && Client.StateManager.CurrentIdentity.identity.data.contexts.ContainsKey(section)) ?
			Client.StateManager.CurrentIdentity.identity.data.contexts[section] : null;
	}

	/// <summary>
	/// Sends data nested under key as the identity context for AppId; callback gets the raw
	/// response and exception either way.
	/// </summary>
	public void SetFingerprintContext(string key, Dictionary<string, object> data, Action<object, AsyncException> callback = null)
	{
		var contextData = new Dictionary<string, object>();
		contextData[key] = data;

		var request = new SetContextRequest(AppId, contextData);

		WaitForResponse(request.RequestId, delegate (object response, AsyncException exception)
		{
			if (exception == null)
			{
			}
			else
			{
				Log.ErrorThreadSafe("Fingerpint SetContext failed.");
			}

			if (callback != null)
			{
				callback(response, exception);
			}
		});
		Client.Fingerprint.SetContext(request);
	}

	/// <summary>
	/// Sends to the service client that matches service; callback gets the content, or null when no
	/// response object arrives.
	/// </summary>
	public void GetServiceInfo(TGServiceTypes service, Action<ServiceInfo> callback)
	{
		var request = new ServiceInfoRequest();

		if (service != TGServiceTypes.FINGERPRINT && service != TGServiceTypes.VAULT && service != TGServiceTypes.VORTEX)
		{
			Log.ErrorThreadSafe("GetServiceInfo not sent, valid service not provided.");
			return;
		}

		WaitForResponse(request.RequestId, delegate (object response, AsyncException exception)
		{
			if (callback != null)
			{
				callback(response != null ? ((AsyncResponse<ServiceInfo>)response).HttpResponse.content : null);
			}
		});

		if (service == TGServiceTypes.FINGERPRINT)
		{
			Client.Fingerprint.GetServiceInfo(request);
		}
		else if (service == TGServiceTypes.VAULT)
		{
			Client.Vault.GetServiceInfo(request);
		}
		else if (service == TGServiceTypes.VORTEX)
		{
			Client.Vortex.GetServiceInfo(request);
		}
	}

	/// <summary>
	/// Must be called before the request is sent so a fast response finds its callback. Empty ids
	/// are ignored, and a second registration for an id already pending is dropped with a warning,
	/// keeping the first callback.
	/// </summary>
	void WaitForResponse(string requestId, Action<object, AsyncException> callback = null)
	{
		if (string.IsNullOrEmpty(requestId))
		{
			return;
		}

		if (_responseCallbacks.ContainsKey(requestId))
		{
			Log.WarningThreadSafe("Already waiting for request: " + requestId);
			return;
		}

		_responseCallbacks[requestId] = callback;
	}

	/// <summary>
	/// Runs the callback registered for requestId, then removes it; unknown ids are ignored. msg is
	/// logged only when isError is set.
	/// </summary>
	public static IEnumerator ResponseReceived(string requestId, object response, AsyncException exception, string msg = "", bool isError = false)
	{
		if (!string.IsNullOrEmpty(msg))
		{
			if (isError)
			{
				Log.ErrorThreadSafe(msg);
			}
		}
		Action<object, AsyncException> rc = _responseCallbacks.ContainsKey(requestId) ? _responseCallbacks[requestId] : null;
		if (rc != null)
		{
			rc(response, exception);
			_responseCallbacks.Remove(requestId);
		}

		yield return null;
	}

	public void Logout()
	{
	}

	/// <summary>
	/// Returns true when the TLS handshake reported no policy errors. A missing chain or
	/// certificate, a name mismatch or no remote certificate returns false. For other errors, each
	/// chain status other than RevocationStatusUnknown rebuilds the chain with online revocation
	/// checks over the entire chain, a one-minute retrieval timeout and unknown-revocation results
	/// ignored; any failed rebuild makes the result false, while a chain whose only statuses are
	/// unknown revocation passes.
	/// </summary>
	public static bool RemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		bool isOk = true;
		
		if (sslPolicyErrors != SslPolicyErrors.None)
		{
			if (chain == null || certificate == null ||
				(sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
			{
				return false;
			}

			for (int i = 0; i < chain.ChainStatus.Length; i++)
			{
				if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
				{
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown |
						X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
						X509VerificationFlags.IgnoreRootRevocationUnknown |
						X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
					bool chainIsValid = chain.Build((X509Certificate2)certificate);
					if (!chainIsValid)
					{
						isOk = false;
					}
				}
			}
		}
		return isOk;
	}

	/// <summary>
	/// Remote mode downloads config.json; on success it is parsed into a case-insensitive
	/// dictionary, stored in localConfigPersistence, broadcast, and checked for app updates and
	/// newer levels. If the download yields nothing, the bundled streaming-assets copy is used
	/// instead. Local mode replaces the streaming-assets launch folder with the config from
	/// GetLocal and extracts levels there without contacting the backend.
	/// </summary>
	public static void GetAppConfig(bool bLocalFile = false)
	{
		if (!bLocalFile)
		{
			Instance.ConfigHelper.GetAsync("config.json", BackendConfigHelper.EConfigType.APPCONFIG,
				delegate(byte[] result)
				{
					if (result != null)
					{
						var textData = Encoding.UTF8.GetString(result);
						var config = new ReferenceValue<NiceDictionary<string, object>>();
						Instance.ConfigHelper.AsyncAndContinue(
							delegate
							{
								config.Value = Json.Deserialize(textData).CreateIgnoreCaseDictionary();
								Instance.localConfigPersistence.saveState(config.Value);
							},
							delegate
							{
								Messenger.Broadcast(OnGetAppConfig, config.Value);
								CheckForAppUpdate(config.Value);
								CheckForNewLevelVersions(config.Value);
							}
						);
					}
					else	//try local file (UI asset bundle)
					{
						string path = Path.Combine(Application.streamingAssetsPath, "levels/launch/" + "config.json");
						Instance.StartCoroutine(Instance.LoadStreamingAssetsConfig(path, delegate(NiceDictionary<string, object> config)
						{
							Instance.ConfigHelper.AsyncAndContinue(
								() => Instance.localConfigPersistence.saveState(config),
								delegate
								{
									Messenger.Broadcast(OnGetAppConfig, config);
									// Passing a null remote config limits the check to the bundled
									// config's version bookkeeping.
									CheckForNewLevelVersions(null, config);
									Instance.ConfigDownloadsCompleted();
								});
						}));
					}
				});
		}
		else
		{
			// Just copy the config over from streaming assets
			var bytes = BackendConfigHelper.GetLocal("config.json");
			if (bytes != null)
			{
				var textData = Encoding.UTF8.GetString(bytes);
				var config = new ReferenceValue<NiceDictionary<string, object>>();
				config.Value = Json.Deserialize(textData).CreateIgnoreCaseDictionary();

				// Destroy the previous downloaded files
				var folder = Path.Combine(Application.streamingAssetsPath, "levels/launch/");
				// The whole launch folder is deleted and recreated so files from earlier runs do
				// not remain.
				Directory.Delete(folder, true);
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(Path.Combine(folder, "config.json"), bytes);

				// Don't download from backend
				CheckForNewLevelVersions(config.Value, null, true);
			}
		}
	}

	/// <summary>
	/// Rebuilds the level manifest from a config's map.regions: each "level_*" child with a "value"
	/// inside a "region_*" entry gives one LevelManifest. For example "level_12" with version 3
	/// gives levelNumber 12, version 3 and path &lt;dir&gt;/map/12, where a streaming-assets
	/// directory is stored as the literal token "streamingAssetsPath". Missing versions count as 0.
	/// The previous manifest is discarded and the new one saved.
	/// </summary>
	public void PopulateLevelVersions(NiceDictionary<string, object> config, string configPath)
	{
		string path = configPath.Replace("config.json", string.Empty);
		if (path.Contains(Application.streamingAssetsPath))
		{
			path = path.Replace(Application.streamingAssetsPath, "streamingAssetsPath");
		}

		var map = config["map"].CreateIgnoreCaseDictionary();
		if (!map.ContainsKey("regions"))
		{
			return;
		}

		NiceDictionary<int, LevelManifest> localFiles = localFilesPersistence.loadState<NiceDictionary<int, LevelManifest>>(new NiceDictionary<int, LevelManifest>());
		localFiles.Clear();
        
		var regions = map["regions"].CreateIgnoreCaseDictionary();
		foreach (var pair in regions)
		{
			if (!pair.Key.Contains("region_"))
			{
				// this is not a region!
				continue;
			}
            
			var region = pair.Value.CreateIgnoreCaseDictionary();
			if (!region.ContainsKey("levels"))
			{
				continue;
			}

			var levels = region["levels"].CreateIgnoreCaseDictionary();
			foreach (var level in levels)
			{
				if (!level.Key.Contains("level_"))
				{
					continue;
				}

				// Assumes everything after "level_" is an integer; int.Parse throws otherwise.
				var levelNumber = int.Parse(level.Key.Replace("level_", string.Empty));

				var locations = level.Value.CreateIgnoreCaseDictionary();
				if (locations.ContainsKey("value"))
				{
					var levelData = locations["value"].CreateIgnoreCaseDictionary();
					var remoteVer = levelData.ContainsKey("version") ? int.Parse(levelData["version"].ToString()) : 0;
					var levelManifest = new LevelManifest();
					levelManifest.levelNumber = levelNumber;
					levelManifest.version = remoteVer;
					levelManifest.path = Path.Combine(path, "map/" + levelNumber);
					localFiles[levelNumber] = levelManifest;
				}
			}
		}
		localFilesPersistence.saveState(localFiles);
	}

	/// <summary>
	/// Waits until a Level instance exists, because the file is read through Level.Instance, then
	/// parses the text and passes the dictionary to callback.
	/// </summary>
	private IEnumerator LoadStreamingAssetsConfig(string path, System.Action<NiceDictionary<string, object>> callback)
	{
		var result = new LoadResult();

		while (!Level.HasInstance())
		{
			yield return null;
		}

		yield return StartCoroutine(Level.Instance.LoadFromStreamingAssets(path, result));

		// Check local config
		var config = new ReferenceValue<NiceDictionary<string, object>>();
		this.AsyncAndContinue(
			delegate
			{
				config.Value = Json.Deserialize(result.text).CreateIgnoreCaseDictionary();
			},
			delegate
			{
				if (callback != null)
				{
					callback(config.Value);
				}
			}
		);
	}

	/// <summary>
	/// In remote mode the bundled streaming-assets config is loaded first by calling this method
	/// again with it as saConfig; when its version is newer than lastSaConfigVer or the manifest is
	/// empty, the manifest is rebuilt from it. Then each level whose remote version is above the
	/// manifest's is downloaded, or in local mode extracted from GetLocal into streaming assets.
	/// ConfigDownloadsCompleted follows when no download starts, or from OnDownloadsCompleted once
	/// all downloads finish.
	/// </summary>
	public static void CheckForNewLevelVersions(NiceDictionary<string, object> config, NiceDictionary<string, object> saConfig = null, bool bLocalFiles = false)
	{
		ProfilingHelper.StartEvent("CheckForNewLevelVersions");
		if (!bLocalFiles)
		{
			if (Instance._downloadsCoroutine != null)
			{
				return;	// Obviously we can't have two instances of this check at the same time, or we'll conflict on downloads
			}
			// Reset only in remote mode; local mode does not use the counter.
			Instance._downloadsInProgress = 0;
		}

		string persistentLevelsPath = Path.Combine(Application.persistentDataPath, "levels/launch/");
		_localFiles = !bLocalFiles ? Instance.localFilesPersistence.loadState<NiceDictionary<int, LevelManifest>>(new NiceDictionary<int, LevelManifest>()) : null;

		// Verify the version
		if (!bLocalFiles)
		{
			string path = Path.Combine(Application.streamingAssetsPath, "levels/launch/" + "config.json");
			if (saConfig == null)
			{
				Instance.StartCoroutine(Instance.LoadStreamingAssetsConfig(path, delegate(NiceDictionary<string, object> loadedConfig)
				{
					if (loadedConfig != null)
					{
						CheckForNewLevelVersions(config, loadedConfig);
					}
				}));
				return;
			}

			// GetInt returns 0 when the key was never set, so a bundled config with version 1 or
			// more counts as newer on first run.
			var localConfigVer = PlayerPrefs.GetInt("lastSaConfigVer");
			var serverSaConfigVer = saConfig.ContainsKey("version") ? int.Parse(saConfig["version"].ToString()) : 0;
			var configOutOfDate = serverSaConfigVer > localConfigVer;
			if (configOutOfDate || (_localFiles != null && _localFiles.Count == 0))
			{
				CurrentConfigVersion = serverSaConfigVer;
				Instance.PopulateLevelVersions(saConfig, path);
				_localFiles = Instance.localFilesPersistence.loadState<NiceDictionary<int, LevelManifest>>(new NiceDictionary<int, LevelManifest>());
				PlayerPrefs.SetInt("lastSaConfigVer", serverSaConfigVer);
				PlayerPrefs.SetInt("LastDownloadedConfigVersion", serverSaConfigVer);
				CurrentConfigVersion = PlayerPrefs.GetInt("LastDownloadedConfigVersion");
				Instance.localConfigPersistence.saveState(saConfig);
			}
		}

		if (config == null)
		{
			Instance.ConfigDownloadsCompleted();
			return;
		}

		// When set, no level is checked and completion is signalled immediately.
		var bRedownload = false;
		// Comparing builds is only done in production
		if (!bLocalFiles && config.ContainsKey("build_version"))
		{
			var build = config["build_version"].CreateIgnoreCaseDictionary();
			var requiredVer = build["value"].ToString();
			var reqVerSpl = requiredVer.Split('.');
			var curVerSpl = Application.version.Split('.');
			// Only major and minor are compared: required "2.5" against app version "2.4.1" gives
			// 2 == 2 and 4 < 5, so downloads are skipped for this build.
			if (reqVerSpl.Length > 0 && curVerSpl.Length > 0)
			{
				var reqMajorVer = int.Parse(reqVerSpl[0]);
				var curMajorVer = int.Parse(curVerSpl[0]);
				var reqMinorVer = reqVerSpl.Length > 1 ? int.Parse(reqVerSpl[1]) : 0;
				var curMinorVer = curVerSpl.Length > 1 ? int.Parse(curVerSpl[1]) : 0;
				if (curMajorVer < reqMajorVer || (curMajorVer == reqMajorVer && curMinorVer < reqMinorVer))
				{
					bRedownload = true;
				}
			}
		}

		// Shouldn't happen, but still...
		if (!config.ContainsKey("map"))
		{
			Log.Error("Config is missing expected map directory!");
			bRedownload = true;
		}

		var map = config["map"].CreateIgnoreCaseDictionary();
		// Shouldn't happen, but still...
		if (!map.ContainsKey("regions"))
		{
			Log.Error("Config is missing regions list");
			bRedownload = true;
		}

		bool bDownloading = false;

		if (!bRedownload)
		{
			if (config.ContainsKey("version"))
			{
				PlayerPrefs.SetInt("LastDownloadedConfigVersion", int.Parse(config["version"].ToString()));
				CurrentConfigVersion = PlayerPrefs.GetInt("LastDownloadedConfigVersion");
			}

			var regions = map["regions"].CreateIgnoreCaseDictionary();
			foreach (var pair in regions)
			{
				if (!pair.Key.Contains("region_"))
				{
					// this is not a region!
					continue;
				}

				var region = pair.Value.CreateIgnoreCaseDictionary();
				if (!region.ContainsKey("levels"))
				{
					continue;
				}

				var levels = region["levels"].CreateIgnoreCaseDictionary();
				foreach (var level in levels)
				{
					if (!level.Key.Contains("level_"))
					{
						continue;
					}

					var levelNumber = int.Parse(level.Key.Replace("level_", string.Empty));

					var locations = level.Value.CreateIgnoreCaseDictionary();
					if (locations.ContainsKey("value"))
					{
						var levelData = locations["value"].CreateIgnoreCaseDictionary();
						// In local mode localVer is 0, so every level with a positive version and
						// a location is extracted.
						var localVer = !bLocalFiles && _localFiles.ContainsKey(levelNumber) ? _localFiles[levelNumber].version : 0;
						var remoteVer = levelData.ContainsKey("version") ? int.Parse(levelData["version"].ToString()) : 0;
						if (localVer < remoteVer && levelData.ContainsKey("location"))
						{
							var path = levelData["location"].ToString();
							var curRemoteVer = remoteVer;
							if (!string.IsNullOrEmpty(path))
							{
								var fileName = levelData.ContainsKey("name") ? levelData["name"].ToString() : string.Empty;

								if (!bLocalFiles)
								{
									// The counter goes up before the request starts and every
									// callback path below brings it down once, so
									// OnDownloadsCompleted finishes only after all of them return.
									Instance._downloadsInProgress++;
									if (Instance._downloadsCoroutine == null)
									{
										Instance._downloadsCoroutine = Instance.StartCoroutine(Instance.OnDownloadsCompleted());
									}
									bDownloading = true;

									Instance.ConfigHelper.GetAsync(path, BackendConfigHelper.EConfigType.APPCONFIG,
										delegate(byte[] result)
										{
											if (result != null)
											{
												if (!_localFiles.ContainsKey(levelNumber))
												{
													_localFiles[levelNumber] = new LevelManifest();
												}
												// Zip payloads are extracted into persistent
												// levels/launch/map/<level> before the manifest
												// entry changes; manifest paths store the token
												// "persistentDataPath" in place of the real
												// directory.
												if (fileName.Contains(".zip"))
												{
													Instance.StartCoroutine(UnzipLevelDownload(result, levelNumber.ToString(), delegate	{
														_localFiles[levelNumber].levelNumber = levelNumber;
														_localFiles[levelNumber].version = curRemoteVer;
														_localFiles[levelNumber].path = persistentLevelsPath.Replace(Application.persistentDataPath, "persistentDataPath") + "map/" + levelNumber;

														Instance._downloadsInProgress--;
													}, false));
												}
												else
												{
													_localFiles[levelNumber].levelNumber = levelNumber;
													_localFiles[levelNumber].version = curRemoteVer;
													_localFiles[levelNumber].path = persistentLevelsPath.Replace(Application.persistentDataPath, "persistentDataPath") + "map/" + levelNumber;

													Instance._downloadsInProgress -= 1;
												}
											}
											else
											{
												// A failed download keeps the old manifest entry, so
												// the level is tried again on the next check.
												Instance._downloadsInProgress -= 1;
											}
										});
								}
								else
								{
									// Load into simulated persistent storage
									byte[] data = BackendConfigHelper.GetLocal(path);
									if (data != null)
									{
										string subpath = "map/" + levelNumber;
										subpath = Path.Combine(Application.streamingAssetsPath, "levels/launch/" + subpath);
										data.ExtractZipFileSynch(subpath);
									}
								}
							}
						}
					}
				}
			}
		}

		// Remote mode with downloads pending leaves completion to OnDownloadsCompleted; local mode
		// without a version problem does not signal completion here.
		if (bRedownload || (!bLocalFiles && !bDownloading))
		{
			Instance.ConfigDownloadsCompleted();
		}
		ProfilingHelper.FinishEvent("CheckForNewLevelVersions", true, false, ProfilingHelper.VerboseLevel.DEBUG);
	}

	/// <summary>
	/// In remote mode the extraction coroutine is awaited; otherwise its enumerator is advanced
	/// once directly. callback runs afterwards in both cases.
	/// </summary>
	static private IEnumerator UnzipLevelDownload(byte[] bytes, string level, System.Action callback, bool bLocalFiles = false)
	{
		string path = "map/" + level;
		if (!bLocalFiles)
		{
			yield return Instance.StartCoroutine(bytes.ExtractZipFile(Path.Combine(Application.persistentDataPath, "levels/launch/" + path)));
		}
		else
		{
			bytes.ExtractZipFile(Path.Combine(Application.streamingAssetsPath, "levels/launch/" + path)).MoveNext();
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Polls once per frame until every download callback has decremented the counter, then clears
	/// the coroutine handle so a new CheckForNewLevelVersions can start, and finalizes the
	/// manifest.
	/// </summary>
	private IEnumerator OnDownloadsCompleted()
	{
		while (_downloadsInProgress > 0)
		{
			yield return null;
		}

		_downloadsCoroutine = null;
		_downloadsInProgress = 0;

		ConfigDownloadsCompleted();
	}

	/// <summary>
	/// Loads the stored manifest if none is in memory, saves it, publishes it as Level.Manifest and
	/// broadcasts OnConfigDownloadsCompleted.
	/// </summary>
	public void ConfigDownloadsCompleted()
	{
		if (_localFiles == null)
		{
			_localFiles = localFilesPersistence.loadState<NiceDictionary<int, LevelManifest>>(new NiceDictionary<int, LevelManifest>());
		}
		localFilesPersistence.saveState(_localFiles);

		Level.Manifest = _localFiles;

		Messenger.Broadcast(OnConfigDownloadsCompleted);
	}

	/// <summary>
	/// Shows the update popup when the installed AppVersion is below build_version's value;
	/// build_force_update's value decides whether the update is forced, and without that key it is
	/// not.
	/// </summary>
	private static void CheckForAppUpdate(NiceDictionary<string, object> config)
	{
		if (!config.ContainsKey("build_version"))
		{
			Log.ErrorThreadSafe("Config does not have build_version!");
			return;
		}

		var build = config["build_version"].CreateIgnoreCaseDictionary();
		var requiredVer = build["value"].ToString();
		var required = CompareSemanticVersions(AppVersion, requiredVer);

		if (!required)
		{
			bool bForceUpdate = false;
			if (config.ContainsKey("build_force_update"))
			{
				build = config["build_force_update"].CreateIgnoreCaseDictionary();
				bForceUpdate = bool.Parse(build["value"].ToString());
			}
			Instance.ShowAppUpdate(bForceUpdate);
		}
	}

	public void ShowAppUpdate(bool bForceUpdate)
	{
		StartCoroutine(WaitShowAppUpdate(bForceUpdate));
	}

	/// <summary>
	/// Waits for the popup to initialize so it is there to receive OnUpdateGameVersion.
	/// </summary>
	private IEnumerator WaitShowAppUpdate(bool bForceUpdate)
	{
		while (!UpdateGameVersionPopup.IsInit)
		{
			yield return null;
		}

		Messenger.Broadcast(OnUpdateGameVersion, bForceUpdate);
	}

	/// <summary>
	/// True when installed is at least required. Both must be two or three dot-separated integers,
	/// and a missing patch part counts as 0. For example "1.2" against "1.2.0" is true, and
	/// "1.10.0" against "1.9.5" is true because parts compare as numbers, not text.
	/// </summary>
	public static bool CompareSemanticVersions(string installed, string required)
	{
		var instSpl = installed.Split('.');
		var reqSpl = required.Split('.');

		var instVer = new List<int>();
		var reqVer = new List<int>();

		foreach (string part in instSpl)
		{
			instVer.Add(int.Parse(part));
		}

		foreach (string part in reqSpl)
		{
			reqVer.Add(int.Parse(part));
		}

		if (instVer.Count == 2) { instVer.Add(0); }
		if (reqVer.Count == 2) { reqVer.Add(0); }

		if (instVer[0] > reqVer[0])
		{
			return true;
		}
		else if (instVer[0] < reqVer[0])
		{
			return false;
		}	// Don't bother checking anything else

		if (instVer[1] > reqVer[1])
		{
			return true;
		}
		else if (instVer[1] < reqVer[1])
		{
			return false;
		}	// Don't bother checking anything else

		if (instVer[2] > reqVer[2])
		{
			return true;
		}
		else if (instVer[2] < reqVer[2])
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Logs both Unity data paths and every manifest path for debugging.
	/// </summary>
	static public void PrintSA()
	{
		Debug.Log("persistentDataPath: " + Application.persistentDataPath);
		Debug.Log("streamingAssetsPath: " + Application.streamingAssetsPath);
		if (_localFiles != null)
		{
			foreach (KeyValuePair<int, LevelManifest> kvp in _localFiles)
			{
				Debug.Log(kvp.Value.path);
			}
		}
	}
}

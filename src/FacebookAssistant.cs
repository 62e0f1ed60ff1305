/*
 * Connects the game to Facebook through the Facebook Unity SDK: it initializes the SDK, logs the
 * player in and links the Facebook id to the game backend, then loads app requests, friend lists
 * and the player's own profile. Linking waits in a coroutine until BackendService is initialized
 * and either finds the id already bindable-free or binds it with the access token, retrying on
 * most failures. The friend lists fill two shared dictionaries through paged Graph queries, and
 * two readiness flags gate the friends-ready broadcast and the follow-up public vault fetch. App
 * requests are grouped by their data string in PendingFacebookRequests, and send_gold entries are
 * pruned before FbRequestsRetrievedEvent is broadcast. Other components learn of results through
 * Messenger events and read the public dictionaries directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SharedCore;
using Facebook.Unity;
using System.Linq;
using MiniJSON;
using Newtonsoft.Json.Linq;
using System.Text;
using EVDEFEN.Model;

/// <summary>
/// Other code reaches the single instance through MonoService&lt;FacebookAssistant&gt;.Instance,
/// and the static helpers below use the same accessor.
/// </summary>
public class FacebookAssistant : MonoService<FacebookAssistant>
{
	/// <summary>
	/// Marked permanent in OnEnable and wired to SignInFacebook, so broadcasting this event starts
	/// a login.
	/// </summary>
	public const string FbSignInEvent = "FacebookAssistant.FbSignIn";

	/// <summary>
	/// Broadcast after GetAppRequests has stored new requests and pruned the send_gold list.
	/// </summary>
	public const string FbRequestsRetrievedEvent = "FacebookAssistant.FbRequestsRetrievedEvent";
	/// <summary>
	/// Broadcast inside the login callback before the Facebook id is linked to the backend.
	/// </summary>
	public const string OnFacebookLoginSuccess = "FacebookAssistant.OnFacebookLoginSuccess";
	/// <summary>
	/// Broadcast from OnAllFriendsReady only when both the in-app and the invitable friend flags
	/// are set.
	/// </summary>
	public const string OnFacebookFriendsReady = "OnFacebookFriendsReady";
	public const string OnPublicVaultsReady = "FacebookAssistant.OnPublicVaultsReady";
	public const string OnFbLoginReward = "FacebookAssistant.OnFbLoginReward";
	public const string OnFbLogout = "FacebookAssistant.OnFbLogout";

	private const string LastPromptDatestamp = "LastPromptDatestamp";
	private const string LastPromptCheckDatestamp = "LastPromptCheckDatestamp";
	private const string DaysPlayedSinceLastPrompt = "DaysPlayedSinceLastPrompt";
	/// <summary>
	/// PlayerPrefs key for the email last stored by AddMetaDataToFingerprint; while it is non-empty
	/// and the backend context has a birthday, that method returns early.
	/// </summary>
	private const string FbEmailPrefs = "FbEmail";

	/// <summary>
	/// PlayerPrefs key that receives FB_IngameFriends.Count whenever the in-app friends flag is
	/// set.
	/// </summary>
	public const string InAppFriendsCount = "InAppFriendsCount";
	/// <summary>
	/// Sent as the limit parameter of both friend queries; anything beyond one page is loaded by
	/// following paging.next in OnGetFriends.
	/// </summary>
	public int friendsRequestPageSize = 200;
	public int friendsListMaxLenght;

	/// <summary>
	/// Requested picture size in pixels, sent as picture.width and picture.height for the player
	/// and for every friend.
	/// </summary>
	public int ProfilePictureWidth = 32;
	public int ProfilePictureHeight = 32;

	public int IntervalDaysPlayedBetweenPrompts = 3;
	public int IntervalDaysNotPlayedBetweenPrompts = 7;
	/// <summary>
	/// CanShowLoginPrompt needs MaxLevel above this value, and ReactToAvatarAboutToMove fires only
	/// at exactly this value plus one, so with 12 the prompt page opens on reaching level 13.
	/// </summary>
	public int LevelThresholdToPromptForLogin = 12;
	/// <summary>
	/// A send_gold request that comes from the same sender less than this many hours after that
	/// sender's previous request is deleted; with 24, requests at 10:00 and 20:00 on the same day
	/// are 10 hours apart, so the second is removed.
	/// </summary>
	public float HourHackRange = 24;
	/// <summary>
	/// Keyed by each request's "data" string, such as "send_gold"; every list holds the raw request
	/// dictionaries, and a request with an id is stored only once.
	/// </summary>
	public Dictionary<string, List<Dictionary<string, object>>> PendingFacebookRequests = new Dictionary<string, List<Dictionary<string, object>>>();

	// Logged-in user's Facebook ID
	public string MyFacebookId = string.Empty;

	// Friends, which are not invitable
	public Dictionary<string, FacebookFriendData> FB_IngameFriends = new Dictionary<string, FacebookFriendData>();

	// Friends who can be invited to play the game using the app
	public Dictionary<string, FacebookFriendData> FB_InvitableFriends = new Dictionary<string, FacebookFriendData>();

	// Profile photos cache
	public Dictionary<string, Texture2D> FB_FriendsProfilePhotosCache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Keyed by the user id recovered from the "cachedFriendIds" mapping; each value is the
	/// "public" token of that friend's vault.
	/// </summary>
	public Dictionary<string, JToken> FriendsPublicVaultData = new Dictionary<string, JToken>();

	/// <summary>
	/// Cleared at the start of each SendAppRequest and then passed to its callback by reference, so
	/// a caller that keeps the list sees it emptied by the next send.
	/// </summary>
	private List<IAppRequestResult> _pendingAppRequestResults = new List<IAppRequestResult>();
	/// <summary>
	/// Holds only the recipients of pages whose dialog returned without error and without cancel.
	/// </summary>
	private List<string> _idGoldSentRecipients = new List<string> ();
	/// <summary>
	/// Kept so that a new LinkFacebookId call stops a wait that is still pending; the coroutine
	/// sets it to null itself once the backend is ready.
	/// </summary>
	private Coroutine _waitLinkFbCoro;
	/// <summary>
	/// Both reward values come from the OnFbLoginReward event and are passed to analytics on login;
	/// the source stays -1 until that event arrives.
	/// </summary>
	private int _fbLoginRewardChange;
	private int _fbLoginRewardSource = -1;

	/// <summary>
	/// A struct field, so FetchMyData writes its members in place; copying Me to a local first
	/// would drop those writes.
	/// </summary>
	public FacebookFriendData Me;

	/// <summary>
	/// Built on the first read of FB_AllFriends and reused after that; nothing in this class clears
	/// it.
	/// </summary>
	private Dictionary<string, FacebookFriendData> _allFriends;

	/// <summary>
	/// Reset by GetAllFriends and set once each list's first response has been processed, whether
	/// or not that response succeeded.
	/// </summary>
	private bool isAppFriendsReady;
	private bool isInvitableFriendsReady;
	public bool IsAppFriendsReady { get { return isAppFriendsReady; } }
	public bool IsInvitableFriendsReady { get { return isInvitableFriendsReady; } }
	/// <summary>
	/// Set to the page count in SendAppRequest and decremented for pages that have no recipients.
	/// </summary>
	private int _pendingAppRequests;

	/// <summary>
	/// Each listener added here is removed in OnDisable with the same delegate and type arguments;
	/// the two lists must stay matched.
	/// </summary>
	void OnEnable()
	{
		Messenger.MarkAsPermanent(FbSignInEvent);
        
        Messenger.AddListener(FbSignInEvent, SignInFacebook);
		Messenger.AddListener (RegionsAssistant.AboutToMoveAvatar, ReactToAvatarAboutToMove);
		Messenger.AddListener<int, int>(OnFbLoginReward, OnFacebookLoginRewardGranted);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(FbSignInEvent, SignInFacebook);
		Messenger.RemoveListener (RegionsAssistant.AboutToMoveAvatar, ReactToAvatarAboutToMove);
		Messenger.RemoveListener<int, int>(OnFbLoginReward, OnFacebookLoginRewardGranted);
	}

	/// <summary>
	/// A login kept from an earlier session is linked with silent set, so no status popup appears;
	/// the callback runs only if this call is the one that initializes the SDK.
	/// </summary>
	void Start()
	{
		InitFacebook(delegate {			
			if (FB.IsLoggedIn)
			{
				FB.Mobile.RefreshCurrentAccessToken();
				LinkFacebookId(true);
			}
		});
	}

	void OnApplicationPause(bool paused)
	{		
		if (!paused)
		{
		}
	}

	/// <summary>
	/// The callback is invoked only from the init delegate; when the SDK is already initialized,
	/// only ActivateApp runs and postInitCallback is ignored.
	/// </summary>
	public static void InitFacebook(Action postInitCallback = null)
	{
		if (!FB.IsInitialized)
		{
			// Initialize the Facebook SDK
			InitDelegate initDelegate = new InitDelegate(delegate()
			{
				FB.ActivateApp();

				if (postInitCallback != null)
				{
					postInitCallback();
				}
			});

			HideUnityDelegate hideUnityDelegate = new HideUnityDelegate(delegate(bool isGameShown)
			{
				// Do nothing
			});

            FB.Init(FacebookSettings.AppId, true, true, true, false, true, null, "en_US", hideUnityDelegate, initDelegate);
		}
		else
		{
			// Already initialized, signal an app activation App Event
			FB.ActivateApp();
		}
	}

	/// <summary>
	/// Does nothing while already logged in; otherwise it asks for read permissions, and the
	/// callback decides between the linking path and the failure popup.
	/// </summary>
	public void SignInFacebook()
	{
		if (FB.IsLoggedIn)
		{
			return;
		}

		FB.LogInWithReadPermissions(new List<string>()
		                            {
			"public_profile",
			"user_friends",
			"email"
		                            },
		                            delegate(ILoginResult result)
		                            {
			// Shown in both branches, and ShowFacebookStatusPopup later hides it when it shows a
			// result page.
			ShowFacebookConnectionPopup();

			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				Messenger.Broadcast(OnFacebookLoginSuccess);

				LinkFacebookId();

				// The analytics event is registered when the key is missing or holds 0; this class
				// never writes that key.
				if (!PlayerPrefs.HasKey("FACEBOOKEVENTSENT") || PlayerPrefs.GetInt("FACEBOOKEVENTSENT") == 0)
				{
					MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<FacebookLoginEvent>(_fbLoginRewardSource,
					                                                                                  _fbLoginRewardChange);
				}
				NanigansPlugin.SendUserEvent("facebook_login");
			}
			else
			{
				Log.ErrorThreadSafe("Facebook login failed. Cancelled: " + result.Cancelled + ", error: " + result.Error);
				ShowFacebookStatusPopup("FacebookLoginFailed");
				// Logs out when the raw result carries the token-invalid marker checked in
				// HandleResultError.
				HandleResultError(result);
			}
		});
	}	

	#region Link Facebook id

	// The retry entry (BackendService retries an Action).
	void LinkFacebookId() { LinkFacebookId(false); }

	/// <summary>
	/// Only one wait coroutine runs at a time, because any earlier one is stopped before the new
	/// one starts.
	/// </summary>
	void LinkFacebookId(bool silent)
	{
		if (_waitLinkFbCoro != null)
		{
			StopCoroutine(_waitLinkFbCoro);
		}
		
		_waitLinkFbCoro = StartCoroutine(WaitLinkFacebookId(silent));
	}

	/// <summary>
	/// Polls once per frame until BackendService.IsInit is true. If CanBindSecondaryId returns
	/// false, the account counts as linked and the post-login work runs at once; otherwise the id
	/// and token are bound first.
	/// </summary>
	IEnumerator WaitLinkFacebookId(bool silent=false)
	{
		while (!BackendService.IsInit)
		{
			yield return null;
		}
		_waitLinkFbCoro = null;
		if (!MonoService<BackendService>.Instance.CanBindSecondaryId(EVDEFEN.Model.SecondaryIdType.IDP_FACEBOOK, AccessToken.CurrentAccessToken.UserId))
		{
			if (!silent)
			{
				ShowFacebookStatusPopup("FacebookLoginSuccess");
			}
            AddMetaDataToFingerprint();
			DoFacebookPostLoginRequests();
		}
		else
		{
			// A reference box lets the callback clear the flag; a new box is made for each linking
			// attempt.
			var verboseLog = new ReferenceValue<bool>(true);
			MonoService<BackendService>.Instance.BindSecondaryIdentity(EVDEFEN.Model.SecondaryIdType.IDP_FACEBOOK, AccessToken.CurrentAccessToken.UserId, "facebook_token", AccessToken.CurrentAccessToken.TokenString, delegate (object response, EVDEFEN.AsyncException exception) 
			{
				if (exception == null)
				{
					// Names the parameterless LinkFacebookId overload, the same one passed to
					// StartRetry, so the delegates match and the retry stops.
					MonoService<BackendService>.Instance.StopRetry(LinkFacebookId);

					if (!silent)
					{
						ShowFacebookStatusPopup("FacebookLoginSuccess");
					}

                    AddMetaDataToFingerprint();
					DoFacebookPostLoginRequests();
				}
				else
				{
					// The id is already bound to another account, so the Facebook session is ended
					// and OnFbLogout follows once FB reports logged out.
					if (exception.Exception is BackendService.FacebookAlreadyLinkedException)
					{
						if (!silent)
						{
							ShowFacebookStatusPopup("FacebookLoginFailed");
						}

						Logout();
					}
					else
					{
						// For other errors the player still gets the success path, with popup and
						// post-login requests, before any retry.
						if (verboseLog.Value)
						{
							if (!silent)
							{
								ShowFacebookStatusPopup("FacebookLoginSuccess");
							}
							verboseLog.Value = false;
							
							DoFacebookPostLoginRequests();
						}
						
						// An exception that is not a HandledHttpException leaves the code at OK,
						// so it is retried; only PERMISSION_DENIED skips the retry.
						var code = ExceptionCode.OK;
						var processed = exception.Exception as HandledHttpException;
						if (processed != null)
						{
							code = processed.Code;
						}
						if (code != ExceptionCode.PERMISSION_DENIED)
						{
						    if (FB.IsLoggedIn) // otherwise do not retry if Facebook logout occurred
						    {
						        MonoService<BackendService>.Instance.StartRetry(LinkFacebookId);
						    }
						}

						Log.ErrorThreadSafe("Facebook linking failed! " + exception.Exception);
					}
				}
			});
		}
	}

	#endregion

	/// <summary>
	/// Starts three independent Graph queries without waiting between them; each one handles its
	/// own callback.
	/// </summary>
	void DoFacebookPostLoginRequests()
	{
		GetAppRequests();

		GetAllFriends();
  
		FetchMyData();
	}

	/// <summary>
	/// Only stores the values; the next successful SignInFacebook uses them.
	/// </summary>
	void OnFacebookLoginRewardGranted(int currency_source, int currency_change)
	{
		_fbLoginRewardSource = currency_source;
		_fbLoginRewardChange = currency_change;
	}

    /// <summary>
    /// Sends the player's Facebook email and birthday to the backend's "facebook" fingerprint
    /// context, but only the values that differ from what that context already holds.
    /// </summary>
    void AddMetaDataToFingerprint()
    {
		var context = MonoService<BackendService>.Instance.GetCurrentContext("f5edb4e6-09b7-4b31-74fd-c922805c3e2d");
		var meta_ctx = context?.rwMeta["facebook"];
		var contextEmail = meta_ctx?["email"];
		var contextBday = meta_ctx?["birthday"];
		var contextName = meta_ctx?["name"];
		var contextFirstName = meta_ctx?["name"];
		var contextLastName = meta_ctx?["name"];


		// The fetch is skipped once an email is stored locally and the backend context already has
		// a birthday.
		if (!String.IsNullOrEmpty(PlayerPrefs.GetString(FbEmailPrefs)) && null != contextBday) return;

		var param = string.Empty;
		var fieldValues = new List<string>();
		// Only granted fields are requested: with both permissions the list is email then
		// birthday, passed to ToCsvString with a comma separator; with neither, nothing is
		// fetched.
		if (AccessToken.CurrentAccessToken.Permissions.Contains("email"))
    	{
    	    fieldValues.Add("email");
    	}
    	if (AccessToken.CurrentAccessToken.Permissions.Contains("user_birthday"))
    	{
    	    fieldValues.Add("birthday");
    	}

    	if (fieldValues.Count > 0)
    	{
    	    param = fieldValues.ToCsvString(",");
    	}

		if (string.IsNullOrEmpty(param))
		{
			Log.Warning("Player hasn't given FB meta data related permissions");
			return;
		}

		FB.API("/me?fields=" + param, HttpMethod.GET, delegate(IGraphResult result)
		{
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				var resultData = new Dictionary<string, object>();
				// The literal "null" marks a field that the response did not include.
				string fbEmail = result.ResultDictionary.ContainsKey("email") ? result.ResultDictionary["email"].ToString() : "null";
				if (fbEmail != "null" && ( null == contextEmail || contextEmail.ToString() != fbEmail) ) 
				{
						resultData["email"] = fbEmail;
				}
				else
				{

					// Reached when the email is absent or already equals the context value, so the
					// stored string can be "null"; it is non-empty and still counts for the early
					// return.
					PlayerPrefs.SetString(FbEmailPrefs, fbEmail);
				}

				string fbBday = result.ResultDictionary.ContainsKey("birthday") ? result.ResultDictionary["birthday"].ToString() : "null";
				if (fbBday != "null" && ( null == contextBday || contextBday.ToString() != fbBday))
				{
						resultData["birthday"] = fbBday;
				}

				if ( resultData.Count > 0 ) {
					// The email is stored locally only after the backend accepts the update.
					MonoService<BackendService>.Instance.SetFingerprintContext("facebook", resultData, delegate (object response, EVDEFEN.AsyncException exception) {
						if (null == exception) {
							PlayerPrefs.SetString(FbEmailPrefs, fbEmail);
						}
					});
				}
			}
			else
			{
				HandleResultError(result);
			}
		});
    }

	/// <summary>
	/// Fills MyFacebookId and Me from one Graph call; a missing id becomes "null" and a missing
	/// name becomes "Noname".
	/// </summary>
	public void FetchMyData()
	{
		FB.API(String.Format("me?fields=id,name,first_name,picture.width({0}).height({1})", 
		                     ProfilePictureWidth, ProfilePictureHeight), HttpMethod.GET, 
		       delegate(IGraphResult result)
		       {
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				var resultData = new Dictionary<string, object>();
                string fb_id = result.ResultDictionary.ContainsKey("id") ? result.ResultDictionary["id"].ToString() : "null";
                string fb_name = result.ResultDictionary.ContainsKey("name") ? result.ResultDictionary["name"].ToString() : "Noname";
				string fb_firstName = result.ResultDictionary.ContainsKey("first_name") ? result.ResultDictionary["first_name"].ToString() : "null";

				string fb_photoUrl = string.Empty;
				// Walks picture.data.url; if any level is missing, the URL stays empty and
				// DoSetProfilePicture will not download a photo for the player.
				if (result.ResultDictionary.ContainsKey("picture"))
				{
					var resultPicture = result.ResultDictionary["picture"];
					var pictureDetails = resultPicture as Dictionary<string, object>;
					if (pictureDetails != null && pictureDetails.ContainsKey("data"))
					{
						var pictureData = pictureDetails["data"] as Dictionary<string, object>;
						if (pictureData != null && pictureData.ContainsKey("url"))
						{
							fb_photoUrl = pictureData["url"].ToString();
						}
					}
				}

                MyFacebookId = fb_id;
				Me.name = fb_name;
				Me.first_name = fb_firstName;
				Me.profile_photo = fb_photoUrl;
                    
			}
			else
			{
				HandleResultError(result);
			}                  
		});

	}

	/// <summary>
	/// Union drops pairs that are equal in both key and value, but an id present in both lists with
	/// different data reaches ToDictionary twice and makes it throw.
	/// </summary>
	public Dictionary<string, FacebookFriendData> FB_AllFriends
    {
		get
		{
			if (_allFriends == null)
			{
				_allFriends = FB_IngameFriends.Union(FB_InvitableFriends).ToDictionary(k => k.Key, v => v.Value);
			}
			return _allFriends;
		}
    }

	public Dictionary<string, FacebookFriendData> GetAllInviteableFriends()
	{
		return FB_InvitableFriends;
	}

	/// <summary>
	/// Builds a new dictionary on each call, holding the friends from FB_AllFriends that
	/// GoldGiftAssistant.CanSendGoldToFriend accepts.
	/// </summary>
	public Dictionary<string, FacebookFriendData> GetAllSendableFriends()
	{
		Func<string, bool> canSend = key => GoldGiftAssistant.CanSendGoldToFriend(key);
		var friends = FB_AllFriends.Where(friend => canSend(friend.Key)).ToDictionary(k => k.Key, v => v.Value);
		return friends;
	}

	void GetAllFriends()
	{
		// Both flags are cleared before either query starts, so OnAllFriendsReady cannot see a
		// flag left from an earlier load.
		isAppFriendsReady = isInvitableFriendsReady = false;
        
		GetFriends();
		GetInvitibleFriends();
	}

	/// <summary>
	/// Called after each list's first response. The first caller saves the count or just returns,
	/// and the second one broadcasts and fetches vaults. Further pages may still be loading, so
	/// both reflect the pages received so far.
	/// </summary>
	void OnAllFriendsReady()
	{
		if (isAppFriendsReady)
		{
			PlayerPrefs.SetInt(InAppFriendsCount, FB_IngameFriends.Count);
			PlayerPrefs.Save();
		}
        
		if (isAppFriendsReady && isInvitableFriendsReady)
		{
			Messenger.Broadcast(OnFacebookFriendsReady);

			GetPublicVaultData();
		}
	}

	/// <summary>
	/// With no in-app friends it broadcasts OnPublicVaultsReady at once. Otherwise each result
	/// key's part after the first '/' is matched against the values of the cached id map, so a key
	/// "a/b" with cache {"123":"b"} stores the vault under "123".
	/// </summary>
	void GetPublicVaultData()
	{
		var friends = FB_IngameFriends.Keys.ToList();
		if (friends.Count < 1)
		{
			Messenger.Broadcast(OnPublicVaultsReady);
			return;
		}

		MonoService<BackendService>.Instance.GetPublicVaultData(friends, result =>
		{
			var tempStorageString = PlayerPrefs.GetString("cachedFriendIds");
			// OnPublicVaultsReady is broadcast from inside this block, so it only fires when a
			// cached id map exists.
			if (!string.IsNullOrEmpty(tempStorageString))
			{
				var typeResolver = MiniJSON.Json.Deserialize(tempStorageString) as Dictionary<string, object>;

				// protocol to user id mapping
				foreach (var publicVaultPair in result)
				{
					// Every result key needs at least one '/', or indexing [1] fails.
					var pid = publicVaultPair.Key.Split('/')[1];
					KeyValuePair<string, object>? match = typeResolver.FindKeyValuePair(m => m.Value.ToString() == pid);
					if (match != null && publicVaultPair.Value.ContainsKey("public"))
					{
						FriendsPublicVaultData[match.Value.Key] = publicVaultPair.Value["public"];
					}
				}

				Messenger.Broadcast(OnPublicVaultsReady);
			}
		});
	}
    
	/// <summary>
	/// The flag is set after the first response is processed, even when that response failed.
	/// </summary>
	void GetFriends()
	{
		FB.API(String.Format("me/friends?fields=id,name,first_name,picture.width({0}).height({1})&limit={2}", ProfilePictureWidth, ProfilePictureHeight, friendsRequestPageSize), HttpMethod.GET,
               delegate(IGraphResult IGraphResultParam)
		       {
                   OnGetFriends(IGraphResultParam, FB_IngameFriends);
                   isAppFriendsReady = true;
                   OnAllFriendsReady();
		       });
	}
    
	void GetInvitibleFriends()
	{
		FB.API(String.Format("me/invitable_friends?fields=id,name,first_name,picture.width({0}).height({1})&limit={2}", ProfilePictureWidth, ProfilePictureHeight, friendsRequestPageSize), HttpMethod.GET,
               delegate(IGraphResult IGraphResultParam)
		       {
                   OnGetFriends(IGraphResultParam, FB_InvitableFriends);
                   isInvitableFriendsReady = true;
                   OnAllFriendsReady();
		       });
	}

	void OnGetFriendResponse(IGraphResult result)
	{
		if (!result.Cancelled && string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult))
		{
			foreach (var item in result.ResultDictionary)
			{
				Log.Error(item.ToString() + " ## " + item.Key.ToString() + " ## " + item.Value.ToString());
			}
			HandleResultError(result);
		}
	}

	void PrintInvitableFriend()
	{
		foreach (var pair in FB_InvitableFriends)
		{
			Debug.LogError(" id: " + pair.Key + " name: " + pair.Value);
		}
	}
    
	/// <summary>
	/// Stores every entry that has an id and a name into the given collection, keyed by id, then
	/// follows paging.next by calling itself with the same collection; a page without next ends the
	/// chain.
	/// </summary>
	void OnGetFriends(IGraphResult result, Dictionary<string, FacebookFriendData> friendsCollection)
	{
		if (!result.Cancelled && string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult))
		{
			var jsonData = Json.Deserialize(result.RawResult) as Dictionary<string, object>;

			if (jsonData != null && jsonData.ContainsKey("data"))
			{
				var data = jsonData["data"] as List<object>;
				if (data != null && data.Count > 0)
				{
					foreach (var friendData in data)
					{
						var friend = friendData as Dictionary<string, object>;

						if (friend != null && friend.Count > 0 && friend.ContainsKey("id") && friend.ContainsKey("name"))
						{
							string fb_id = friend["id"].ToString();
							string fb_name = friend["name"].ToString();
							string fb_firstName = friend["first_name"].ToString();

							string fb_photoUrl = string.Empty;
							if (friend.ContainsKey("picture"))
							{
								var pictureDetails = friend["picture"] as Dictionary<string, object>;
								if (pictureDetails != null && pictureDetails.ContainsKey("data"))
								{
									var pictureData = pictureDetails["data"] as Dictionary<string, object>;
									if (pictureData != null && pictureData.ContainsKey("url"))
									{
										fb_photoUrl = pictureData["url"].ToString();
									}
								}
							}

							// Assigning by id means a repeated load refreshes an entry instead of
							// duplicating it; entries missing from a new load stay in the
							// collection.
							friendsCollection[fb_id] = new FacebookFriendData()
							{
								name = fb_name,
								first_name = fb_firstName,
								profile_photo = fb_photoUrl,
							};
						}
					}
				}
			}

			if (jsonData != null && jsonData.ContainsKey("paging"))
			{
				var paging = jsonData["paging"] as Dictionary<string, object>;
				if (paging != null && paging.ContainsKey("next"))
				{
					var nextAddress = paging;
					string next = nextAddress["next"].ToString();
					// The next URL is absolute and is passed to FB.API as it is; the return after
					// it ends processing of this page.
					FB.API(next, HttpMethod.GET, delegate(IGraphResult IGraphResultParam)
                           {
						OnGetFriends(IGraphResultParam, friendsCollection);      
					});
					return;
				}                          
			}
		}
		else
		{
			HandleResultError(result);
		}
	}

	/// <summary>
	/// Groups incoming requests by their data string and skips ids already stored; a request
	/// without an id is always added.
	/// </summary>
	void GetAppRequests()
	{
		FB.API("/me/apprequests", HttpMethod.GET, delegate(IGraphResult result)
		       {
                   
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				if (!string.IsNullOrEmpty(result.RawResult))
				{
					var jsonData = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                        
					if (jsonData != null && jsonData.ContainsKey("data"))
					{
						var data = jsonData["data"] as List<object>;
						if (data != null && data.Count > 0)
						{
							foreach (var requestData in data)
							{
								var request = requestData as Dictionary<string, object>;

								if (request != null && request.Count > 0 && request.ContainsKey("data"))
								{
									var type = request["data"].ToString();

									if (!PendingFacebookRequests.ContainsKey(type) ||
										       PendingFacebookRequests[type] == null)
									{
										PendingFacebookRequests[type] = new List<Dictionary<string, object>>();
									}

									var requestId = request.ContainsKey("id") ? request["id"].ToString() : null;
									if (requestId == null || !PendingFacebookRequests[type].Any(r => r.ContainsKey("id") && r["id"].ToString() == requestId))
									{
										PendingFacebookRequests[type].Add(request);
									}
								}
							}

							// Counts request types, including types kept from earlier fetches, so
							// pruning and the broadcast can follow a fetch that added nothing.
							if (PendingFacebookRequests.Count > 0)
							{
								RemoveRequests();
								RemoveCheatRequests();
								Messenger.Broadcast(FbRequestsRetrievedEvent);								
							}
						}
						else
						{
						}
					}
				}
				else
				{
				}
			}
			else
			{
				Log.ErrorThreadSafe("GetAppRequests failed: cancelled " + result.Cancelled + " error: " + result.Error);
				HandleResultError(result);
			}
               
		});
	}

	/// <summary>
	/// Treats a send_gold request without a "from" entry as coming from a deleted account. The ids
	/// are collected first, because RemoveClaimRequest removes from the list being walked.
	/// </summary>
	public void RemoveRequests(bool fromDeletedUser = true)
	{
		if (PendingFacebookRequests.Count > 0 && PendingFacebookRequests.ContainsKey("send_gold"))
		{
			var adjustGoldAray = new List<string>();
			foreach (var request in PendingFacebookRequests["send_gold"])
			{
				if (!request.ContainsKey("id"))
				{
					continue;
				}

				var id = request["id"].ToString();
				var DeletedAccount = fromDeletedUser && !request.ContainsKey("from");

				if (DeletedAccount)
				{   
					adjustGoldAray.Add(id);
				}
			}
			foreach (var deletedUserReq in adjustGoldAray)
			{
				RemoveClaimRequest(deletedUserReq, true);
			}
		}
	}
	/// <summary>
	/// Sorts send_gold in place, newest first, then groups by sender id; a "from" that is not a
	/// dictionary is grouped under an empty id. Returns true if any request was deleted.
	/// </summary>
	public bool RemoveCheatRequests()
	{
		var cheater = false;
		if (PendingFacebookRequests.Count > 0 && PendingFacebookRequests.ContainsKey("send_gold"))
		{
			var toProcess = PendingFacebookRequests["send_gold"];

			toProcess.Sort((r1, r2) => Convert.ToDateTime(r2["created_time"]).CompareTo(Convert.ToDateTime(r1["created_time"])));

			Dictionary<string, List<KeyValuePair<string, string>>> groupedByUser = new Dictionary<string, List<KeyValuePair<string, string>>>();
			foreach (var request in toProcess)
			{
				if (!request.ContainsKey("id") || !request.ContainsKey("from") | !request.ContainsKey("created_time"))
				{
					continue;
				}

				var id = request["id"].ToString();
				var FbUser = request["from"] as Dictionary<string, object>;
				var date = request["created_time"].ToString();

				var FbId = FbUser != null ? FbUser["id"].ToString() : string.Empty;

				if (!groupedByUser.ContainsKey(FbId))
				{
					groupedByUser[FbId] = new List<KeyValuePair<string, string>>();
				}

				groupedByUser[FbId].Add(new KeyValuePair<string, string>(date, id));
			}

			foreach (var pair in groupedByUser)
			{
				if (pair.Value != null && pair.Value.Count > 1)
				{
					// Within one sender the times ascend and each gap is measured from the request
					// just before, even a deleted one: 09:00, 15:00 and 10:00 two days later
					// deletes 15:00 (6 h) and keeps the last (43 h).
					List<KeyValuePair<string, string>> idsDates = pair.Value.OrderBy(date => Convert.ToDateTime(date.Key)).ToList();
					List<string> RequestsToDel = new List<string>(); 
					KeyValuePair<string, string> previousDate = idsDates[0];
					for (int i = 1; i < idsDates.Count(); i++)
					{
						DateTime first = Convert.ToDateTime(previousDate.Key);
						DateTime second = Convert.ToDateTime(idsDates[i].Key);
						TimeSpan elapsed = (second - first);
						previousDate = idsDates[i];
						if (elapsed.TotalHours < HourHackRange)
						{
							RequestsToDel.Add(idsDates[i].Value);
							idsDates[i] = new KeyValuePair<string, string>(idsDates[i].Value, idsDates[i].Key);
							cheater = true;
							Log.Warning("[sent_gift] Cheater detected " + pair.Key + "The request " + idsDates[i].Value + " will be deleted!");
						}                                                                      
					}
					foreach(var requests in RequestsToDel)
					{
						RemoveClaimRequest(requests, true);
					}
				}
			}
		}
		return cheater;
	}

	#region Facebook requests

	/// <summary>
	/// The callback runs only after the loop ends, and never when not logged in or when no ids are
	/// given. With 120 ids, CeilToInt(120/50) gives 3 pages, each sent and awaited in turn.
	/// </summary>
	public IEnumerator SendAppRequest(List<string> IDs, string message, string title, string data, Action<List<IAppRequestResult>, List<string>> callback)
	{
		if (!FB.IsLoggedIn)
		{
			Log.ErrorThreadSafe("SendAppRequest: Not logged in to Facebook! Please login.");
			yield break;
		}

		if (IDs == null || IDs.Count < 1)
		{
			Log.ErrorThreadSafe("SendAppRequest: IDs not provided.");
			yield break;
		}

		var maxRecipients = 50;
		var numPages = Mathf.CeilToInt((float)IDs.Count / (float)maxRecipients);

		_pendingAppRequests = numPages;
		_pendingAppRequestResults.Clear();
		_idGoldSentRecipients.Clear();
		bool waitForTheCallback = true;
		bool AppRequestCanceled = false;
		for (int i = 0; i < numPages; ++i)
		{
			var recipients = IDs.GetPage(i, maxRecipients);

			if (recipients != null && recipients.Count > 0)
			{				
				waitForTheCallback = true;
				FB.AppRequest(message, // message displayed to user
					          recipients, // optional: list of accounts to invite
					          null, // optional: filters based on declared locations, Android/iOS only.
					          null, // optional: filters based on test groups
					          maxRecipients, // max of 50 recipients
					          data, // optional: parameter that will be passed back from the invite dialog. passed back within the callback.
					          title, // optional: title of the invite dialog
				              delegate(IAppRequestResult result)
				              {				
								AppRequestCanceled = result.Cancelled;
								_pendingAppRequestResults.Add(result);
								if (string.IsNullOrEmpty(result.Error) && !AppRequestCanceled)
									_idGoldSentRecipients.AddRange(recipients);
							if (!string.IsNullOrEmpty(result.Error))
							{
								HandleResultError(result);
							}
							waitForTheCallback = false;
					});
				// Waits for the dialog callback to clear the flag, then one more frame; a
				// cancelled page ends the loop so the remaining pages are not sent.
				yield return new WaitWhile(() => waitForTheCallback);
				yield return null;
				if (AppRequestCanceled)
				{
					break;
				}
			}
			else
			{
				_pendingAppRequests--;
			}
		}
		callback(_pendingAppRequestResults, _idGoldSentRecipients);
		
	}

	/// <summary>
	/// Deletes by sending an HTTP DELETE to the request id path; the callback receives true only
	/// when the call was not cancelled and had no error.
	/// </summary>
	public void DeleteAppRequest(string requestId, Action<bool> callback=null)
	{
		FB.API(requestId, HttpMethod.DELETE, delegate(IGraphResult result)
		       {
			if (callback != null)
			{
				callback(!result.Cancelled && string.IsNullOrEmpty(result.Error));
			}
			if (!string.IsNullOrEmpty(result.Error))
			{
				HandleResultError(result);
			}
		});
	}

	/// <summary>
	/// Removes the first send_gold entry with a matching id, and can also delete it on Facebook;
	/// the loop breaks right after Remove, so the shifted indexes are never used.
	/// </summary>
	public void RemoveClaimRequest(string requestId, bool deleteFacebookAppRequest)
	{
		if (PendingFacebookRequests.Count > 0 && PendingFacebookRequests.ContainsKey("send_gold"))
		{
			var sendGoldRequests = PendingFacebookRequests["send_gold"];

			for (int i = 0; i < sendGoldRequests.Count; i++)
			{
				if (sendGoldRequests[i].ContainsKey("id") && sendGoldRequests[i]["id"].ToString() == requestId)
				{
					PendingFacebookRequests["send_gold"].Remove(sendGoldRequests[i]);
					if (deleteFacebookAppRequest)
					{
						DeleteAppRequest(requestId);
					}
					break;
				}
			}
		}
	}

	#endregion

	#region Facebook share

	public void FeedShare(string link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
	                      string picture = null, string mediaSource = "", string toId = "", Action<bool> callback = null)
	{
		// A null or empty link or picture is sent as a null Uri instead of being parsed.
		FB.FeedShare(toId, !string.IsNullOrEmpty(link) ? new Uri(link) : null, linkName, linkCaption, linkDescription,
		             !string.IsNullOrEmpty(picture) ? new Uri(picture) : null, mediaSource,
		             delegate (IShareResult result)
		             {
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				if (callback != null)
				{
					callback(true);
				}
			}
			else
			{
				Log.ErrorThreadSafe("FB.FeedShare failure for: " + link);
				HandleResultError(result);
				
				if (callback != null)
				{
					callback(false);
				}
			}
		});
	}

	/// <summary>
	/// Shows the same success and failure pages as login, but runs no linking or post-login
	/// requests.
	/// </summary>
	public void FacbookRequestPublishActions()
	{
		FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" },
		                               delegate(ILoginResult result)
		                               {
			if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				ShowFacebookStatusPopup("FacebookLoginSuccess");
			}
			else
			{
				Log.ErrorThreadSafe("Facebook request publish actions failed. Cancelled: " + result.Cancelled + ", error: " + result.Error);
				ShowFacebookStatusPopup("FacebookLoginFailed");
				HandleResultError(result);
			}
		});
	}

	#endregion
 
	#region UI

	public void ShowFacebookConnectionPopup()
	{
		MonoService<UIAssistant>.Instance.ShowPopup("ConnectingPopup");
	}

	/// <summary>
	/// The page name is also broadcast as a Messenger event, so "FacebookLoginSuccess" and
	/// "FacebookLoginFailed" double as event names.
	/// </summary>
	public void ShowFacebookStatusPopup(string page)
	{
		MonoService<UIAssistant>.Instance.HidePage("ConnectingPopup");
		MonoService<UIAssistant>.Instance.ShowPage(page, false, true);

		Messenger.Broadcast(page);
	}

	#endregion

	public bool FacebookHasPublishActions()
	{
		return AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions");
	}

	/// <summary>
	/// FB.LogOut does not clear IsLoggedIn right away here, so the coroutine polls each frame and
	/// broadcasts OnFbLogout once it is false.
	/// </summary>
	void Logout()
	{
		if (FB.IsLoggedIn)
		{
			FB.LogOut();
            
			StartCoroutine(WaitBroadcastLogout());
		}
	}

	IEnumerator WaitBroadcastLogout()
	{
		while (FB.IsLoggedIn)
		{
			yield return null;
		}
		Messenger.Broadcast(OnFbLogout);
	}

	public void SetProfilePicture(string id, Image image, Action onSet = null)
	{
		// The download is asynchronous, so the Unity null check skips a target destroyed in the
		// meantime.
		StartCoroutine(DoSetProfilePicture(id, sprite => { if (image) image.overrideSprite = sprite; }, onSet));
	}

	public void SetProfilePicture(string id, SpriteRenderer renderer, Action onSet)
	{
		StartCoroutine(DoSetProfilePicture(id, sprite => { if (renderer) renderer.sprite = sprite; }, onSet));
	}

	/// <summary>
	/// Looks first in the texture cache, then among the friends' URLs, then at the player's own
	/// URL, downloads and caches a texture if needed, and makes a sprite from the full texture with
	/// a centred pivot. onSet runs only when a texture was found.
	/// </summary>
	IEnumerator DoSetProfilePicture(string id, Action<Sprite> apply, Action onSet)
	{
		Texture2D texture = null;
		string photoUrl = string.Empty;

		if (FB_FriendsProfilePhotosCache.ContainsKey(id))
		{
			texture = FB_FriendsProfilePhotosCache[id];
		}
		else if (FB_AllFriends.ContainsKey(id))
		{
			photoUrl = FB_AllFriends[id].profile_photo;
		}
		// support myself
        else if (id == MyFacebookId)
        {
            photoUrl = Me.profile_photo;
        }

		if (!string.IsNullOrEmpty(photoUrl))
		{
			var www = new WWW(photoUrl);

			yield return www;

			if (www.isDone && string.IsNullOrEmpty(www.error))
			{
				texture = www.texture;

				FB_FriendsProfilePhotosCache[id] = texture;
			}
		}

		if (texture != null)
		{
			apply(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
			if (onSet != null)
				onSet();
		}
		
		yield return null;
	}

	/// <summary>
	/// With the threshold at 12 this is true from MaxLevel 13 onward, while no Facebook session
	/// exists.
	/// </summary>
	public bool CanShowLoginPrompt()
	{
		return !FB.IsLoggedIn && MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel > LevelThresholdToPromptForLogin;
	}

	void ReactToAvatarAboutToMove()
	{
		// Matches only the exact level after the threshold, so the prompt is offered once on
		// reaching it rather than on every later move.
		if (MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel == LevelThresholdToPromptForLogin + 1 && // just reached the level
			!FB.IsLoggedIn)
		{
			// Cancels the child tasks queued under PostAvatarMovementTask and chains the login
			// prompt page in their place.
			MapTiming.Instance.root
				.task.getDeep("PostAvatarMovementTask", true)
				.cancelChildren()
				.then(MonoService<UIAssistant>.Instance.ShowPageUntilInactiveTask("FacebookLoginPrompt"));			
		}
	}

	void HandleResultError(IResult result)
	{
		var rawResult = result.RawResult;
		if (string.IsNullOrEmpty (rawResult))
		{
			return;
		}

		// A raw result containing "190," is treated as an invalidated token: it is logged and the
		// session is logged out.
		if (rawResult.Contains ("190,"))
		{
			Log.ErrorThreadSafe ("FB Token has been invalidated for ID " + AccessToken.CurrentAccessToken.UserId);
			Logout ();
		}
	}

	public static void TestSendGold()
	{
		var ass = MonoService<FacebookAssistant>.Instance;
		var testIds = new List<string>();
		testIds.Add("1234567890123");
		// Uses "send_gold" as the data value, the request type that the pruning methods look for.
		ass.SendAppRequest(testIds, "msg", "title", "send_gold",
		                   (List<IAppRequestResult> resultList, List<string> recipientIds) =>
		{
			foreach (var item in resultList)
			{
			}
		});
	}

	/// <summary>
	/// A value type: assigning it copies it, so entries in the friend dictionaries are replaced as
	/// a whole, never edited in place.
	/// </summary>
	public struct FacebookFriendData
	{
		public string name;
		public string first_name;
		public string profile_photo;
	}
}

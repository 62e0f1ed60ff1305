/*
 * Keeps a player profile in sync between local files and a remote vault, and exposes identity,
 * purchase, public-data and exchange calls on top of one shared client. The constructor reads
 * settings, restores the last-saved snapshot and any pending payment records from disk, picks an
 * environment and builds the client. Login then authenticates, loads and reconciles vault data,
 * and marks login complete. If authentication fails it applies local data and keeps retrying.
 * SaveData writes the profile locally, then sends only the top-level fields that differ from the
 * last-saved snapshot, plus pending payments, allowing one deferred repeat while a save is in
 * flight. Many network callbacks go through MainThreadDispatcher before they touch profile or save
 * state.
 */
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core;
using SyleRex.TG.Core.Credentials;
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Extentions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Core.Stateful;
using SyleRex.TG.Mediator.LogonStrategy;
using SyleRex.TG.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Purchasing;


namespace SyleRex.TG.Mediator
{
    /// <summary>
    /// This class provide whole TG SDK functionall.
    /// </summary>
    public class BackendController
    {
        /// <summary>
        /// Vault keys are this prefix plus a primary ID. For user "abc", LoadData, MergeVault and
        /// GetPublicVaultData all look for "default/abc".
        /// </summary>
        private const string REALM = "default/";
        /// <summary>
        /// Passed as the portal host to the Dev, Stg and Prod environments; the CUSTOM environment
        /// takes its addresses from settings instead. Because it is public and static, it has to be
        /// assigned before construction to have any effect.
        /// </summary>
        public static string PORTAL_ADRESS = "s3-us-west-2.amazonaws.com";

        /// <summary>
        /// The constructor overwrites this from settings before CheckInitConditions tests it.
        /// Because the field is static, a second construction replaces it even though that
        /// constructor then returns early.
        /// </summary>
        private static string appId = "YOUR_APP_ID";
        public static string AppId => appId;

        /// <summary>
        /// Becomes true either after authentication, vault load and notification init all finish,
        /// or after the first authentication failure once local data is applied. It does not by
        /// itself mean the server accepted the user. No shown code sets it back to false.
        /// </summary>
        public bool LogInComplete { get; private set; }

        /// <summary>
        /// Assigned only in the constructor's environment switch; it stays null on an instance
        /// whose constructor returned early.
        /// </summary>
        public readonly IEnvironment EnvTarget;

        public TGClient Client { get; private set; }

        /// <summary>
        /// Primary ID of current user
        /// </summary>
        public string UserId => Client.CredentialManager.PrimaryId;

        /// <summary>
        /// The host's profile object. Load and Merge change it in place; the reference itself is
        /// set only in the constructor.
        /// </summary>
        public IPlayerProfile PlayerProfile { get; private set; }

        /// <summary>
        /// Baseline for diffs: the profile as last stored in the vault, or as restored from the
        /// last-saved file. SaveData and CreateDataUpdate send nothing when PlayerProfile matches
        /// it.
        /// </summary>
        private IPlayerProfile lastSave;
        /// <summary>
        /// Overwritten from settings in the constructor and handed to the environment constructor.
        /// An empty or null value makes CheckInitConditions refuse initialization.
        /// </summary>
        private string salt = "PUT_RANDOM_SALT_HERE";

        /// <summary>
        /// Set only on LoadData's empty-vault and single-vault success paths, and never cleared.
        /// Until then CheckLoadingComplete makes SaveData do nothing.
        /// </summary>
        private bool dataLoadingComplete = false;

        /// <summary>
        /// All three stores are keyed by AppId: one for the working profile, one for the last-saved
        /// snapshot, and one for payments waiting to be written to the vault.
        /// </summary>
        private PersistenceManager localProfilePersistence;
        private PersistenceManager lastSavedProfilePersistence;
        private PersistenceManager transactionToSavePersistence;

        /// <summary>
        /// Set by the first constructor that passes CheckInitConditions; once it is non-null, every
        /// later construction returns early.
        /// </summary>
        public static BackendController Instance { get; private set; }

        /// <summary>
        /// Invoked after PlayerProfile content is replaced or merged, so the UI can refresh.
        /// </summary>
        public System.Action OnProfileUpdate;

        /// <summary>
        /// Verified payments not yet written to the vault, keyed by store transaction ID. They are
        /// persisted on every change so they survive restarts, and are removed only after a
        /// successful CompositeUpdate that included them.
        /// </summary>
        private Dictionary<string, PaymentModel> transactionToSave = new Dictionary<string, PaymentModel>();
        /// <summary>
        /// Transaction keys included in the update currently in flight. On success they are removed
        /// from transactionToSave; on failure the list is cleared and the payments stay pending for
        /// the next save.
        /// </summary>
        private readonly List<string> savingTransaction = new List<string>();
        /// <summary>
        /// Holds the content of the latest successful CompositeGet.
        /// </summary>
        public static CompositeGetResponse result;


        public BackendController(IPlayerProfile playerProfile)
        {
            // Settings are read and the log flags applied before the checks, because
            // CheckInitConditions tests the AppId and salt that come from settings.
            var settings = TGSettings.Load();
            appId   = settings.AppId;
            salt    = settings.Salt;
            ProtocolPolicy.LogEnable = settings.Logs;
            ProtocolPolicy.WarningEnable = settings.Warnings;
            ProtocolPolicy.ErrorEnable = settings.Errors;

            // On an early return, Instance, Client, EnvTarget and the persistence managers of this
            // object stay unset.
            if (CheckInitConditions())
            {
                return;
            }

            ProtocolPolicy.Log("BackendController:: SDK begin Init()");

            // Set before the environment switch, so if that switch throws, Instance already points
            // at this object.
            Instance = this;

            this.PlayerProfile = playerProfile;

            // This is the process-wide ServicePointManager callback, so it governs TLS validation
            // for every ServicePoint connection in the app, not only this SDK's.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

            var credentialManager       = new CredentialManager(AppId);

            localProfilePersistence     = new PersistenceManager(TGFilesPaths.Profile, AppId);
            lastSavedProfilePersistence = new PersistenceManager(TGFilesPaths.LastSavedProfile, AppId);
            transactionToSavePersistence = new PersistenceManager(TGFilesPaths.TransactionsToSave, AppId);

            // With no saved file, lastSave starts as an empty profile from New() and the pending
            // payments start as the empty dictionary from the field initializer.
            lastSave = lastSavedProfilePersistence.Load<IPlayerProfile>(playerProfile.New());
            transactionToSave = transactionToSavePersistence.Load<Dictionary<string, PaymentModel>>(transactionToSave);

            // Unknown enum values throw. CUSTOM is the only case that takes both service and
            // portal addresses from settings.
            switch (settings.Environment)
            {
                case EnvironmentEnum.DEVELOPMENT:
                    EnvTarget = new Dev(salt, PORTAL_ADRESS);
                    break;
                case EnvironmentEnum.STAGING:
                    EnvTarget = new Stg(salt, PORTAL_ADRESS);
                    break;
                case EnvironmentEnum.PRODUCTION:
                    EnvTarget = new Prod(salt, PORTAL_ADRESS);
                    break;
                case EnvironmentEnum.CUSTOM:
                    EnvTarget = new Custom(salt, settings.ServicesAddress, settings.PortalAddress);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Client combines the environment, the credential manager and the logon strategy
            // chosen in settings; every later network call goes through it.
            var logonStrategy = BaseLogonStrategy.GetStrategy(settings.LogonStratege);
            Client = new TGClient(EnvTarget, credentialManager, logonStrategy);
        }

        #region Init

        /// <summary>
        /// Returns true when initialization must stop, the inverted sense the other Check methods
        /// share. The already-initialized check runs first, so a repeat construction only logs
        /// info, even with bad settings.
        /// </summary>
        private bool CheckInitConditions()
        {
            if (Instance != null)
            {
                ProtocolPolicy.Log("BackendController:: SDK already initialized");
                return true;
            }

            if (string.IsNullOrEmpty(AppId))
            {
                ProtocolPolicy.LogError("BackendController:: Incorrect AppId!");
                return true;
            }

            if (string.IsNullOrEmpty(salt))
            {
                ProtocolPolicy.LogError("BackendController:: Incorrect salt!");
                return true;
            }

            return false;
        }

        /// <summary>
        /// True means not initialized; callers return early when it is true.
        /// </summary>
        public static bool CheckInit()
        {
            if (Instance == null)
                ProtocolPolicy.LogWarning("BackendController:: BackendController not initialized. Maybe you don't call TGApi.Init() yet.");

            return Instance == null;
        }

        /// <summary>
        /// True means not logged in, matching the inverted convention of the other checks.
        /// </summary>
        public bool CheckLogin()
        {
            if (!LogInComplete)
                ProtocolPolicy.LogError("BackendController:: Used not logged in.");

            return !LogInComplete;
        }

        /// <summary>
        /// True means the first remote load has not finished, which keeps SaveData from diffing
        /// against an unreconciled baseline.
        /// </summary>
        private bool CheckLoadingComplete()
        {
            if (!dataLoadingComplete)
                ProtocolPolicy.LogError("BackendController:: User DataManager not loaded.");

            return !this.dataLoadingComplete;
        }

        public void Login(System.Action callback = null)
        {
            if (CheckInit()) return;

            // Repeat calls after completion are ignored. LogInComplete is set only at the end of
            // the chain, so a call while authentication is still pending starts another chain.
            if (LogInComplete)
            {
                ProtocolPolicy.Log("BackendController:: Used already logged in");
                return;
            }

            // Clears both save flags so no deferred or in-flight state carries into the new
            // session.
            saveAgain = false;
            savingInProcess = false;

            ProtocolPolicy.Log("BackendController:: Fingerprint initializing, environment: " + EnvTarget.EnvironmentType);

            if (Client.CredentialManager.CurrentIdentity != null)
            {
                ProtocolPolicy.Log("BackendController:: Existing Fingerprint Identity found: " +
                    Client.CredentialManager.CurrentIdentity.Identity.Id);
            }
            else
            {
                ProtocolPolicy.Log("BackendController:: Creating new Fingerprint Identity...");
            }

            LogInDirect(callback);
        }

        /// <summary>
        /// Login to server
        /// </summary>
        /// <param name="callback">Call back after login complete.</param>
        /// <param name="reconection">Set this param for repeating connect try.</param>
        private void LogInDirect(Action callback = null, bool reconection = false)
        {

            // On success: main thread, LoadData, NotificationController.Init, set LogInComplete,
            // then main thread again for the analytics event and the caller's callback. On
            // failure, the first attempt applies local data and reports login, then a retry chain
            // starts.
            Client.Authenticate(
                () =>
                {
                    MainThreadDispatcher.Enqueue(() =>
                    {
                        ProtocolPolicy.Log("BackendController:: Fingerprint credentials receipt success: " + UserId);
                        // reconection is passed as LoadData's retry flag, so after a reconnect the
                        // local file is not re-applied over the edits made while offline.
                        LoadData(() =>
                        {
                            ProtocolPolicy.Log("BackendController:: DataManager loaded");
                            NotificationController.Init(() =>
                            {
                                // Set only once NotificationController.Init calls back; until then
                                // CheckLogin keeps rejecting linked-identity calls.
                                LogInComplete = true;
                                MainThreadDispatcher.Enqueue(() =>
                                {
                                    TGAnalyticsEvents.SubmitCustomVortexEvent();
                                    if (callback != null) callback();

                                });
                            });
                        }, reconection);

                    });
                },
                () =>
                {
                    MainThreadDispatcher.Enqueue(() =>
                    {
                        // On the first failure only, the caller still gets a usable profile from
                        // the local file and a completed login, so play can continue offline.
                        if (!reconection)
                        {   // only for first time 
                            ProtocolPolicy.Log("BackendController:: Fingerprint credentials receipt Fail. We have not connection and credentials are outstanding or empty.");
                            LoadLocalData();
                            LogInComplete = true;
                            if (callback != null) callback();
                        }
                        // Each failure schedules another attempt at once, with no callback and
                        // reconection true. Retries continue until authentication succeeds, and
                        // the later success then loads the vault without calling anyone back.
                        LogInDirect(null, true);

                    });
                });
        }

        #endregion

        /// <summary>
        /// Load data from server and merge it with local version. If something went wrong will be try reconnect
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="retry"></param>
        private void LoadData(System.Action callback, bool retry = false, bool ignoreLocalSave = false)
        {
            // With no profile object, the callback runs at once and dataLoadingComplete stays
            // false, so saving stays disabled.
            if (PlayerProfile == null)
            {
                if(callback != null) callback();
                return;
            }
            // The first load applies the local file so the comparisons below start from the
            // device's state. Retries skip this to keep the edits made in memory since then.
            if (!retry)
            {
                LoadLocalData();
            }

           // Requests the profile data, its metadata and the payment records in a single composite
           // read.
           var inputData = new List<string>(){"data","metadata","payments"};
            Client.Vault.CompositeGet(inputData,
                success =>
                MainThreadDispatcher.Enqueue(() =>
                {
                    result = success.Content;
                    bool needSave = false;
                    ProtocolPolicy.Log("BackendController:: RetrieveVault success!");

                    // An empty vault changes nothing and does not trigger a save; the local
                    // profile is uploaded on the next SaveData because lastSave differs from it.
                    if (success.Content.Count < 1)
                    {    // vault is empty
                        ProtocolPolicy.LogWarning("BackendController:: No remote Vault data.");
                    }
                    else
                    {
                        ProtocolPolicy.Log("BackendController:: Existing Vault data found!");

                        string key = REALM + UserId;
                        // This branch needs exactly one entry stored under this user's own key.
                        // More entries, or a single entry under another key, go to MergeVault.
                        if (success.Content.Count == 1 && success.Content.ContainsKey(key))
                        {   // One Vault with player progress
                            ProtocolPolicy.Log("BackendController:: Initializing existing player profile data...");

                            var currentData = PlayerProfile.Parse(success.Content[key].data);

                            // Set after an InvalidVaultVersionException during a save: the cloud
                            // copy replaces both the profile and the baseline, discarding unsaved
                            // local changes.
                            if (ignoreLocalSave)
                            {   // Forced load cloud data.
                                SetLastSave(currentData);

                                PlayerProfile.Load(currentData);

                                if (OnProfileUpdate != null) OnProfileUpdate();
                            }
                            else
                            {   // Normal load. Try to merge if load from cloud after save to cloud
                                // Decision table. Local edits with a cloud copy that differs from
                                // the baseline only flag a save. Local edits with the cloud equal
                                // to the baseline set the baseline to the cloud copy, merge it in
                                // and save. No local edits with a changed cloud copy load it
                                // wholesale. Equal copies leave everything unchanged.
                                if (!PlayerProfile.IsJsonEquel(this.lastSave))
                                {  // we have not saved data here, try to save it again for merge
                                    if (!PlayerProfile.IsJsonEquel(this.lastSave, currentData))
                                    {   // cloud post different data for Server needed merge
                                        needSave = true;
                                    }
                                    else
                                    {   // we have equel data in cloud but not in save on saved on local device,
                                        // we should apply cloud data and update last save
                                        SetLastSave(currentData);

                                        try
                                        {
                                            if (PlayerProfile.Merge(currentData))
                                            {
                                                if (OnProfileUpdate != null) OnProfileUpdate();
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A failed merge is only logged; needSave is still
                                            // set, so the local profile is pushed as it stands.
                                            ProtocolPolicy.LogError("BackendController:: Merge fail: " + e.Message);
                                        }

                                        needSave = true;
                                    }
                                }
                                else
                                {
                                    if (!this.lastSave.IsJsonEquel(currentData))
                                    {
                                        SetLastSave(currentData);

                                        PlayerProfile.Load(currentData);

                                        if (OnProfileUpdate != null) OnProfileUpdate();
                                    }
                                }
                            }
                            
                        }
                        else
                        {   // There are more than one Vault - merge needed
                            // This path returns before dataLoadingComplete is set and before the
                            // callback runs; MergeVault's success handler is the only place the
                            // callback is invoked from here.
                            ProtocolPolicy.Log("BackendController:: Multiple Vaults, trigger merge prompt...");

                            MergeVault(success.Content, callback);
                            return;
                        }

                    }

                    // The flag must be set before SaveData, which refuses to run otherwise. force
                    // lets this save proceed even if another save is marked in progress.
                    dataLoadingComplete = true;
                    if (needSave) SaveData(true);
                    if (callback != null) callback();

                }), fault =>
                MainThreadDispatcher.Enqueue(() =>
                {
                    if (!retry) ProtocolPolicy.Log("BackendController:: RetrieveVault fail!");

                    // A version lock invalidates the token and retries while keeping the callback,
                    // so login waits for the reload. Any other fault calls back at once, letting
                    // login finish, and retries in the background with no callback. Both branches
                    // retry immediately until a load succeeds.
                    if (fault is LockedVaultVersionException)
                    {   // Profile updated from other place.
                        Client.CredentialManager.InvalidateToken();
                        LoadData(callback, retry:true);
                    }
                    else
                    {
                        if (callback != null) callback();
                        LoadData(null, retry:true);
                    }
                })
            );
        }

        /// <summary>
        /// Update info of last save Profile.
        /// </summary>
        /// <param name="data"></param>
        private void SetLastSave(IPlayerProfile data)
        {
            // The snapshot is written to disk, and lastSave is then taken from what the store
            // loads back, with a new empty profile as fallback, not from the reference passed in.
            // Callers pass PlayerProfile itself after successful saves.
            lastSavedProfilePersistence.Save(data);
            lastSave = lastSavedProfilePersistence.Load<IPlayerProfile>(this.lastSave.New());
        }

        private void LoadLocalData()
        {
            // Replaces the profile content with the local file, or with an empty profile when the
            // file is missing, and always raises OnProfileUpdate.
            PlayerProfile.Load(localProfilePersistence.Load<IPlayerProfile>(PlayerProfile.New()));
            if (OnProfileUpdate != null) OnProfileUpdate();
        }

        private void MergeVault(Dictionary<string, CompositeGetData> compositeData, Action callback)
        {
            // The merge writes into this user's own vault key, which also takes priority. Every
            // returned vault key, this user's included, is listed as a source.
            string key = REALM + UserId;
            var merge = new Merge();

            merge.destination = key;
            merge.priority = merge.destination;

            bool changed = false;
            foreach (var vaultResponse in compositeData)
            {
                try
                {
                    // Each vault's data is merged into the live profile in turn. A vault whose
                    // parse or merge throws is logged and skipped, but its key is still added to
                    // sources.
                    if (PlayerProfile.Merge(PlayerProfile.Parse(vaultResponse.Value.data)))
                    {
                        changed = true;
                    }
                }
                catch (Exception e)
                {
                    ProtocolPolicy.LogError("BackendController:: Merge fail: " + e.Message);;
                }

                merge.sources.Add(vaultResponse.Key);
            }

            // The merged result is kept locally right away, before the server confirms, so it
            // survives a restart.
            if (changed)
            {
                if (OnProfileUpdate != null) OnProfileUpdate();
                SaveLocal();
            }

            // A forced update carries every top-level profile field plus all pending payments, not
            // just the changed fields. As a side effect it adds those payment keys to
            // savingTransaction.
            merge.composite = CreateDataUpdate(true);
            Client.Vault.Merge(merge, 
                success =>
            {
                ProtocolPolicy.Log("BackendController:: Vault merge success.");
                   
                // After the server confirms, the merged profile becomes the new diff baseline
                // before the caller is notified; a failure is only logged.
                SetLastSave(PlayerProfile);
                callback();
                
            }, fail =>
            {
                ProtocolPolicy.LogError("BackendController:: Merge fail!");
            });
        }

        /// <summary>
        /// At most one non-forced save is in flight. Requests made meanwhile set saveAgain, and the
        /// success handler runs one follow-up SaveDirect for all of them.
        /// </summary>
        private bool saveAgain, savingInProcess;

        /// <summary>
        /// Launch data sycn with server. If data not changed data will not be send.
        /// If save data in process method set "SaveAgain" and save again after this saving complete
        /// </summary>
        /// <param name="force"></param>
        public void SaveData(bool force = false)
        {
            // A local write happens on every call that gets past the loading check, even when
            // nothing differs from the baseline, so the device copy is always current.
            if (CheckLoadingComplete()) return;

            SaveLocal();

            if (PlayerProfile.IsJsonEquel(lastSave))
            {
                ProtocolPolicy.Log("BackendController:: No new Vault data to save");
                return;
            }

            // force skips deferral and can start a second request while one is in flight; LoadData
            // uses it after reconciling.
            if (savingInProcess && !force)
            {
                saveAgain = true;
                return;
            }

            SaveDirect();
        }

        /// <summary>
        /// start data save on Server, if saving is completed and "SaveAgain" set we onsult repeat.
        /// on fail reload data from server
        /// </summary>
        private void SaveDirect()
        {
            ProtocolPolicy.Log("BackendController:: Starting save to server...");

            // Null means no field differs and no payment is pending, so no request is made and
            // savingInProcess stays false.
            var compositeUpdate = CreateDataUpdate();
            if (compositeUpdate == null)
            {
                ProtocolPolicy.Log("BackendController:: No new Vault data to save.");
                return;
            }

            // The changed top-level field names, joined with hyphens, are passed with the update:
            // changes to "coins" and "level" give "coins-level". With only payments pending this
            // is an empty string.
            string updatedData = string.Join("-", compositeUpdate.put.data.Keys.ToArray());
            // Set before the request starts, so SaveData calls that arrive before the response are
            // deferred.
            savingInProcess = true;

            Client.Vault.CompositeUpdate(compositeUpdate, updatedData,
                success =>
                    MainThreadDispatcher.Enqueue(() =>
                    {
                        savingInProcess = false;
                        // The profile as it is now, including any edits made while the request was
                        // in flight, becomes the new diff baseline.
                        SetLastSave(PlayerProfile);

                        // Only the transactions sent in this request are removed. Payments
                        // verified while it was in flight stay in transactionToSave for the next
                        // save.
                        if (savingTransaction.Count > 0)
                        {
                            foreach (var item in savingTransaction)
                            {
                                transactionToSave.Remove(item);
                            }
                            savingTransaction.Clear();
                            transactionToSavePersistence.Save(transactionToSave);
                        }

                        // The follow-up goes straight to SaveDirect, skipping SaveData's local
                        // write and equality check; CreateDataUpdate returns null if nothing is
                        // left.
                        if (saveAgain)
                        {
                            saveAgain = false;
                            SaveDirect();
                        }

                        ProtocolPolicy.Log("BackendController:: Saving success");

                    }),
                fault =>
                    MainThreadDispatcher.Enqueue(() =>
                    {
                        // On failure the sent payments stay pending, both flags are cleared and
                        // any deferred request is dropped; the reload that follows decides whether
                        // another save is needed.
                        savingTransaction.Clear();
                        ProtocolPolicy.LogWarning("BackendController:: Saving fail!");
                        savingInProcess = false;
                        saveAgain = false;

                        // if this error - profile changed in othet place, we should not save it
                        if (fault is InvalidVaultVersionException)
                        {
                            // A version conflict reloads with ignoreLocalSave, so the cloud copy
                            // overwrites local state. Other faults reload normally, and the
                            // reconciliation may flag a new save.
                            LoadData(null, retry: true, ignoreLocalSave: true);
                        }
                        else
                        {
                            LoadData(null,retry: true);
                        }

                    }));
        }

        private void SaveLocal()
        {
            ProtocolPolicy.Log("BackendController:: Save local...");
            localProfilePersistence.Save(PlayerProfile);
        }

        #region Data

        /// <summary>
        /// Compares only top-level keys of curData, by their JSON text. A key that is new or
        /// changed is included, and with force every key is. Keys that exist only in lastData are
        /// never reported. Example: cur {coins:10, level:2} against last {coins:5, level:2} gives
        /// {coins:10}.
        /// </summary>
        private Dictionary<string, JToken> GetDifference(JObject curData, JObject lastData, bool force = false)
        {
            var differences = new Dictionary<string, JToken>();

            foreach (var o in curData)
            {
                JToken value;
                lastData.TryGetValue(o.Key, out value);

                if (value == null || value.ToString() != o.Value.ToString() || force)
                    differences[o.Key] = o.Value;
            }

            return differences;
        }

        private CompositeUpdate CreateDataUpdate(bool force = false)
        {
            // Returns null when the profile matches the baseline and force is off, or when the
            // diff is empty and no payment is pending. force bypasses only the first of these
            // checks.
            if (PlayerProfile.IsJsonEquel(lastSave) && !force)
                return null;

            var compositeUpdate = new CompositeUpdate();
            var curData = PlayerProfile.GetJson();
            var lastData = this.lastSave.GetJson();

            compositeUpdate.put.data = GetDifference(curData, lastData, force);
            
            // Every pending payment is sent with every update, and its key is recorded so the
            // success handler knows which ones to remove.
            foreach (var trans in transactionToSave)
            {
                compositeUpdate.put.payments.Add(trans.Key, trans.Value);
                savingTransaction.Add(trans.Key);
            }

            if (compositeUpdate.put.data.Count == 0 && compositeUpdate.put.payments.Count == 0)
                return null;


            // Metadata is keyed by the profile's runtime type name and carries version 1 and the
            // current UTC time. Newtonsoft's parser accepts the unquoted property name.
            string metadataKey = this.PlayerProfile.GetType().ToString();

            compositeUpdate.put.metadata[metadataKey] = new Meta
            {
                tpe = metadataKey,
                meta = JObject.Parse("{version: 1}"),
                timestamp = DateTime.UtcNow
            };

            return compositeUpdate;
        }

        #endregion

        private bool RemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A host-name mismatch or a missing certificate is rejected outright; with no policy
            // errors at all, the certificate is accepted.
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
                return false;

            bool isOk = true;
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                // Chain errors with no chain status entries to inspect are rejected.
                if (chain == null || chain.ChainStatus == null || chain.ChainStatus.Length == 0)
                    return false;

                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    // Revocation-unknown entries are tolerated: if every status is
                    // RevocationStatusUnknown, the certificate is accepted. Any other status
                    // rebuilds the chain with an online revocation check over the whole chain and
                    // a one-minute timeout, and one failed build rejects it.
                    if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlags;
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





        public void VerifyPurchase(string store, string package, PurchaseEventArgs purchaseEvent, Action<bool> callback)
        {
            if (purchaseEvent == null)
            {
                ProtocolPolicy.LogWarning("BackendController:: Purchase is null.");
                if (callback != null) callback(false);
                return;
            }
            // Unwraps a Google Play receipt in three steps: the receipt JSON, then its Payload
            // string, then that payload's json string, which holds purchaseToken. A receipt
            // missing any of these keys makes the dictionary indexer throw KeyNotFoundException.
            var x = ProtocolPolicy.Json.Deserialize<Dictionary<string, object>>(purchaseEvent.purchasedProduct.receipt);
            var y = ProtocolPolicy.Json.Deserialize<Dictionary<string, object>>((string)x["Payload"]);
            var z = ProtocolPolicy.Json.Deserialize<Dictionary<string, object>>((string)y["json"]);
            var r = z["purchaseToken"];
            var payment = PaymentModel.createGooglePayment(package, purchaseEvent.purchasedProduct.definition.id, (string)r);
            
            // On success the payment is queued under its store transaction ID, persisted and
            // pushed with a normal SaveData. Dictionary.Add throws if that transaction ID is
            // already pending.
            Client.Vault.VerifySinglePayment(payment, purchaseEvent.purchasedProduct.transactionID,
                success =>
                MainThreadDispatcher.Enqueue(() =>
                {
                    ProtocolPolicy.Log("BackendController:: Ok");
                    transactionToSave.Add(purchaseEvent.purchasedProduct.transactionID, payment);
                    transactionToSavePersistence.Save(transactionToSave);
                    SaveData();
                }),
                fail =>
                {
                    // Failures are reported as false on the main thread.
                    if (callback != null) MainThreadDispatcher.Enqueue(() => callback(false));
                });
        }

        /// <summary>
        /// Request actual sevice (Vault, Vortex, Fingerprint) IPs.
        /// </summary>
        /// <param name="type">Service type.</param>
        /// <param name="callback">Call back after success. Contain actual service info.</param>
        public void GetServiceInfo(StatefulClientBase.ServiceType type, Action<ServiceInfo> callback)
        {
            // Without a callback nothing happens, not even the type check. Failures reach the
            // callback as null, and neither path is dispatched to the main thread.
            if(callback != null)
            {

                StatefulClientBase selectedService = null;
                switch (type)
                {
                    case StatefulClientBase.ServiceType.Fingerprint:
                        selectedService = Client.Fingerprint;
                        break;
                    case StatefulClientBase.ServiceType.Sonar:
                        selectedService = Client.Sonar;
                        break;
                    case StatefulClientBase.ServiceType.Vault:
                        selectedService = Client.Vault;
                        break;
                    case StatefulClientBase.ServiceType.Vortex:
                        selectedService = Client.Vortex;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }

                selectedService.GetServiceInfo(
                    success =>
                    {
                        callback(success.Content);
                    },
                    fail =>
                    {
                        callback(null);
                    });


            }
        }

        /// <summary>
        /// Link secondary ID (Facebook, Google)
        /// </summary>
        /// <param name="type">Type of secondary ID (Facebook/Google).</param>
        /// <param name="secondaryId">External system ID (facebook/google).</param>
        /// <param name="key">(Optional): key for save token.</param>
        /// <param name="token">(Optional): token for save as secondary id metadata.</param>
        /// <param name="callback">Call back after login success.</param>
        /// <param name="onFail">Call after fail.</param>
        public void LinkSecondaryIdentity(SecondaryIdType type, string secondaryId, string key, string token, Action callback, Action<Exception> onFail)
        {
            // The checks run in order: logged in, an identity exists, then the ID is not already
            // bound. Each failure goes to onFail with its own exception.
            if (CheckLogin())
            {
                if (onFail != null) onFail(new UserNotLoggedInException());
                return;
            }
            var secondaryIdentifier = new SecondaryIdentifier(type, secondaryId);
            if(Client.CredentialManager.CurrentIdentity == null)
            {
                if (onFail != null) onFail(new TGException("Login not success"));
                return;
            }

            // Prevent relogin if account already bind
            if (Client.CredentialManager.CurrentIdentity.ContainsSecondaryIdentifier(secondaryIdentifier.FullId))
            {
                ProtocolPolicy.LogWarning("BackendController:: Can't bind " + secondaryId + ", it already exists.");
                if (onFail != null) onFail(new IdentytyAlreadyLinkedException());
                return;
            }

            var finalIdentifires = secondaryIdentifier;

            // Metadata is attached only when both key and token are non-empty; passing just one of
            // them is silently ignored.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(token))
            {   // set optional params
                finalIdentifires.Data.Meta[key] = token;
            }

            Client.Fingerprint.BindIdentity(finalIdentifires, 
                success =>
                {
                    ProtocolPolicy.Log("BackendController:: Link secondary ID (" + secondaryId + ") success.");
                    // After binding, the vault is reloaded with retry true, so the local file is
                    // not re-applied, and the callback waits for that reload.
                    LoadData(() =>
                    {
                        if(callback != null) callback();
                    }, retry:true);
                }, 
                fail =>
                {
                    if (onFail != null) onFail(fail);
                });
        }

        /// <summary>
        /// Request public data about other user profile 
        /// </summary>
        /// <param name="type">Type of secondary ID (Facebook/Google).</param>
        /// <param name="secondaryIDs">List of secondary IDs.</param>
        /// <param name="callback">Call back after success.</param>
        /// <param name="onFail">Call back after fail.</param>
        public void GetPublicVaultData(SecondaryIdType type, List<string> secondaryIDs, Action<Dictionary<string, IPlayerProfile>> callback, Action<Exception> onFail)
        {
            // Needs onFail for a null list; an empty list returns an empty result without any
            // network call.
            if (secondaryIDs == null)
            {
                onFail(new ArgumentNullException());
                return;
            }

            if (secondaryIDs.Count == 0)
            {
                callback(new Dictionary<string, IPlayerProfile>());
                return;
            }


            GetPrimaryId(type, secondaryIDs,
                            ids =>
                            {
                                if (ids == null || ids.Count == 0)
                                {
                                    callback(new Dictionary<string, IPlayerProfile>());
                                    return;
                                }

                                // Secondary IDs that mapped to no primary ID are dropped before
                                // the public-data request.
                                GetPublicData(ids.Values.Where(x => x != null).ToList(),
                                    userdata =>
                                    {
                                        MainThreadDispatcher.Enqueue(() =>
                                        {
                                            if (userdata == null || userdata.Count == 0)
                                            {
                                                callback(new Dictionary<string, IPlayerProfile>());
                                                return;
                                            }

                                            var outDictionary = new Dictionary<string, IPlayerProfile>();

                                            // The result is keyed by the bare secondary ID.
                                            // Example: mapping {"111":"p1"} and a response with
                                            // "default/p1" holding a "public" section yields
                                            // {"111": that section parsed through
                                            // PlayerProfile.Parse}. Users without a "public"
                                            // section are left out.
                                            foreach (var id in ids)
                                            {
                                                string key = REALM + id.Value;
                                                if (userdata.ContainsKey(key) &&
                                                    userdata[key].ContainsKey("public"))
                                                {
                                                    outDictionary.Add(id.Key, PlayerProfile.Parse(userdata[key]["public"] as JObject));
                                                }
                                            }
                                            callback(outDictionary);
                                        });
                                    }, onFail);
                            }, onFail);
        }

        /// <summary>
        /// Request Primary id for secondary id (Facebook, Google..)
        /// </summary>
        /// <param name="type">Vaild type</param>
        /// <param name="secondaryIDs">List of Secondary IDs to map.</param>
        /// <param name="callback">Call back after success.</param>
        /// <param name="OnFail">Call back after fail.</param>
        public void GetPrimaryId(SecondaryIdType type, List<string> secondaryIDs, Action<Dictionary<string, string>> callback, Action<Exception> OnFail)
        {
            // Each ID is expanded to its full typed form for the lookup, then mapped back below.
            var formatedSecondaryIDs = new List<string>();
            // create full secondary id (type:id)
            foreach (var secondaryID in secondaryIDs)
            {
                formatedSecondaryIDs.Add(new SecondaryIdentifier(type, secondaryID).FullId);
            }

            Client.Fingerprint.MapSecondaryIds(formatedSecondaryIDs, 
                primaryIds =>
                MainThreadDispatcher.Enqueue(() =>
                {
                    ProtocolPolicy.Log("BackendController:: MapSecondaryIds success!");

                    // A null or empty response yields an empty dictionary rather than one entry
                    // per ID with null values.
                    if (primaryIds == null || primaryIds.Content.Count == 0)
                    {
                        callback(new Dictionary<string, string>());
                        return;
                    }

                    var outDictionary = new Dictionary<string, string>();
                    foreach (var secondaryID in formatedSecondaryIDs)
                    {
                        // The key is the segment after the first ':' of the full ID. A repeated
                        // secondary ID keeps its first entry, and an ID with no mapping gets a
                        // null value.
                        var id = secondaryID.Split(':')[1];

                        if (outDictionary.ContainsKey(id))
                            continue;

                        string value = null;
                        if (primaryIds.Content.ContainsKey(secondaryID) && primaryIds.Content[secondaryID] != null)
                        {
                            value = primaryIds.Content[secondaryID].id;
                        }

                        outDictionary.Add(id, value);
                    }

                    callback(outDictionary);

                }), fail=>
                    MainThreadDispatcher.Enqueue(()=>
                    {
                        ProtocolPolicy.LogWarning("BackendController:: MapSecondaryIds failed.");
                        OnFail(fail);
                    })
            );
        }


        /// <summary>
        /// Callbacks are not dispatched to the main thread here; GetPublicVaultData does that
        /// itself. The warning is logged on the failure path.
        /// </summary>
        private void GetPublicData(List<string> primaryIds, Action<Dictionary<string, Dictionary<string, JToken>>> callback, Action<Exception> onFail)
        {
            var allPrimaryIds = new AllPrimaryIds(primaryIds);
            Client.Vault.PublicGet(allPrimaryIds,
                success =>
                {
                    ProtocolPolicy.Log("BackendController:: PublicGet success!");

                    callback(success.Content);
                },
                fail =>
                {
                    ProtocolPolicy.LogWarning("BackendController:: PublicGet success!");
                    onFail(fail);
                }
            );
        }


        public void DeleteExchange(List<ExchangeKey> exchanges, Action success, Action<Exception> fail)
        {
            // A null list is reported through fail; an empty list succeeds at once without a
            // request.
            if (exchanges == null)
            {
                if (fail != null) fail(new ArgumentNullException());
                return;
            }

            if (exchanges.Count == 0)
            {
                if (success != null) success();
                return;
            }
            Client.Vault.DeleteExchange(exchanges, result =>
             {
                 if (success != null) success();
             }, fail);
        }

        public void PutToExchange(string identifier, string targetUser, string group, JObject data, Action success, Action<Exception> fail)
        {
            // Any null argument is reported through fail before a request is made; the SDK's app
            // ID is always sent with the entry.
            if (identifier == null || targetUser == null || group == null || data == null)
            {
                if (fail != null) fail(new ArgumentNullException());
                return;
            }
            Client.Vault.PutExchange(identifier, targetUser, group, appId,  data, result =>
            {
                if (success != null) success();
            },fail);
        }

        public void GetExchange(string targetUser, string group, Action<GetExchangeResponse> success, Action<Exception> fail)
        {
            // Arguments are not validated here; the response content is unwrapped before it
            // reaches success.
            Client.Vault.GetExchange(targetUser, group, AppId, result =>
            {
                if (success != null) success(result.Content);
            },fail);
        }
    
    }
}

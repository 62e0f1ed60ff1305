/*
 * Client credential state and how it is stored. ClientState holds the signing key, JWT, primary
 * id, vault version, identity and key maps. PersistenceManager writes that state as JSON to a
 * file, optionally encrypted, while NullPersistenceManager stores nothing and always returns the
 * default. StateManager owns one ClientState behind synchronized members: CatchState folds each
 * server response into it and saves, its getters throw MissingCredentialsException for unset
 * fields, Status derives the credential phase, and HandleHttpException drops the token or the
 * whole state on particular errors. The constructor starts with empty state; saved state is
 * restored only when LoadCredentials is called.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using EVDEFEN;
using SyleRex.TG.Tools.JWT;
using static SyleRex.TG.Tools.CollectionUtils;
using GuidUtils = SyleRex.TG.Tools.GuidUtils;
using TGException = SyleRex.TG.Core.Exceptions.TGException;
using HttpException = SyleRex.TG.Core.Exceptions.HttpException;
using UnhandledHttpException = SyleRex.TG.Core.Exceptions.UnhandledHttpException;
using EVDEFEN.Model;
using System.IO;
using System.Collections.Generic;
using EVDEFEN.Net;

namespace TGClient {
   [Serializable]
    public class ClientState {
        public string CurrentKey;
        public string CurrentJwt;
        public string CurrentPrimaryId;
        public string LastKnownVaultVersion;
        public FullIdentity CurrentIdentity;
        public IDictionary<string, string> Keys;
        public IDictionary<string, string> Reserved;

        public ClientState(){}

        /// <summary>
        /// Keys and Reserved go through Clone and stay null when the source's are null;
        /// CurrentIdentity is assigned the same reference.
        /// </summary>
        public ClientState(ClientState other) {
            CurrentKey = other.CurrentKey;
            CurrentJwt = other.CurrentJwt;
            LastKnownVaultVersion = other.LastKnownVaultVersion;
            CurrentPrimaryId = other.CurrentPrimaryId;
            CurrentIdentity = other.CurrentIdentity;
            if(other.Keys != null) {
                Keys = other.Keys.Clone();
            }
            if (other.Reserved != null) {
                Reserved = other.Reserved.Clone();
            }
        }
    }

   public abstract class IPersistenceManager {
        
        /// <summary>
        /// Never throws: any load failure is logged and defval is returned.
        /// </summary>
        public T loadState<T>(T defval) {
            try {
                return doLoadState<T>(defval);
            } catch(Exception ex) {
                ProtocolPolicy.Instance.Log("Failed to load state: {0}", ex);
                return defval;
            }
        }

        public abstract void saveState<T>(T state);

        protected abstract T doLoadState<T>(T defVal);
    }

   public class NullPersistenceManager : IPersistenceManager {
        public override void saveState<T>(T state) {
        }

        protected override T doLoadState<T>(T defVal) {
            return defVal;
        }
    }

   public class PersistenceManager : IPersistenceManager {
        string _dataPath;
        string _key;

        /// <summary>
        /// The state file is dataRoot combined with stateFileName; a null encryptionKey means the
        /// JSON is stored unencrypted.
        /// </summary>
        public PersistenceManager(string dataRoot, string stateFileName, string encryptionKey) {
            _dataPath = Path.Combine(dataRoot, stateFileName);
            _key = encryptionKey;
        }

        public override void saveState<T>(T state) {
            lock(this) {
                string content = ProtocolPolicy.Instance.Json().TypingSerialize(state);
                if (_key != null) {
                    content = ProtocolPolicy.Instance.Cryptography().Encrypt(content, _key);
                }

                // Each save replaces the whole file.
                File.WriteAllText(_dataPath, content);
            }
        }

        /// <summary>
        /// A missing file or a null deserialization result gives defVal. Decryption or parse
        /// exceptions propagate to loadState, which returns its default.
        /// </summary>
        protected override T doLoadState<T>(T defVal) {
            lock (this) {
                if (File.Exists(_dataPath)) {
                    string data = File.ReadAllText(_dataPath);
                    if (_key != null) {
                        data = ProtocolPolicy.Instance.Cryptography().Decrypt(data, _key);
                    }

                    T result = ProtocolPolicy.Instance.Json().TypingDeserialize<T>(data);
                    return result != null ? result : defVal;
                }

                return defVal;
            }
        }
    }

   public class StateManager {
        readonly String _appId;
        readonly IPersistenceManager _persistence;
        /// <summary>
        /// Replaced whole by SetCredentials, Invalidate and loadCredentials; changed field by field
        /// by CatchState, InvalidateToken and ResetLastKnownVaultVersion.
        /// </summary>
        protected ClientState State;
        
        public StateManager(String appId, IPersistenceManager persistenceManager) {
            _appId = appId;
            _persistence = persistenceManager;
            State = new ClientState();
            ClientBlocked = false;
        }

        #region client state
        private bool _clientBlocked;

        /// <summary>
        /// Kept in memory only and never saved with ClientState.
        /// </summary>
        public bool ClientBlocked {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return _clientBlocked;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _clientBlocked = value;
            }
        }

        /// <summary>
        /// Checks run in order: blocked, then identity, then token. For example, with app id,
        /// primary id and key present but a JWT that fails validation, the result is
        /// TOKEN_OUTDATED. That check also clears and saves the JWT as a side effect of
        /// HasValidToken.
        /// </summary>
        public CredentialsStatus Status {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                if(ClientBlocked) {
                    return CredentialsStatus.INITIALIZING;
                }

                if (!HasIdentity()) {
                    return CredentialsStatus.NO_CREDENTIALS;
                }
                if (HasAllCredentialsValid()) {
                    return CredentialsStatus.HAS_ALL_CREDENTIALS;
                }
                if (HasAllCredentialsWithOutdatedToken()) {
                    return CredentialsStatus.TOKEN_OUTDATED;
                }
                throw new TGException("Inconsistent client state");
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, leaving State as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoadCredentials(){
            try {
                loadCredentials();
            } catch(Exception e) {
                Log.ErrorThreadSafe("Exception thrown in StateManager.LoadCredentials: " + e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetCredentials(ClientState state) {
            // A new ClientState is built from the argument, so replacing fields on the caller's
            // object later does not change this manager.
            State = new ClientState(state);
        }

        #endregion

        /// <summary>
        /// Needs app id, primary id and key only; the JWT is not part of identity.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool HasIdentity() {
            try {
                checkPresence(_appId, CMFields.APP_ID);
                checkPresence(State.CurrentPrimaryId, CMFields.PRIMARY_ID);
                checkPresence(State.CurrentKey, CMFields.SIGNATURE_KEY);
                return true;
            } catch (MissingCredentialsException) {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool HasAllCredentialsWithOutdatedToken() {
            return HasIdentity() && !HasValidToken();
        }

        #region getters

        public String AppId {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return checkPresence(_appId, CMFields.APP_ID);
            }
        }

        /// <summary>
        /// Throws if the JWT is unset or fails ValidateJwt.
        /// </summary>
        public String Jwt {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                checkPresence(State.CurrentJwt, CMFields.JWT_TOKEN);
                JsonWebToken.ValidateJwt(State.CurrentJwt);
                return State.CurrentJwt;
            }
        }

        public String Key {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return checkPresence(State.CurrentKey, CMFields.SIGNATURE_KEY);
            }
        }

        public String PrimaryId {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return checkPresence(State.CurrentPrimaryId, CMFields.PRIMARY_ID);
            }
        }

        public FullIdentity CurrentIdentity {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return State.CurrentIdentity;
            }
        }

        public String LastKnownVaultVersion {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                return State.LastKnownVaultVersion;
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool HasAllCredentialsValid() {
            return HasIdentity() && HasValidToken();
        }

        /// <summary>
        /// Resets everything, including vault version, identity and keys; the empty state is saved
        /// through InvalidateToken.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Invalidate() {
            State = new ClientState();
            InvalidateToken();
        }

        /// <summary>
        /// Not a pure query: a failed validation clears the JWT and saves the state.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool HasValidToken() {
            try {
                JsonWebToken.ValidateJwt(State.CurrentJwt);
                return true;
            } catch (Exception) {
                InvalidateToken();
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InvalidateToken() {
            State.CurrentJwt = null;
            saveCredentials();
        }

        protected virtual void saveCredentials() {
            _persistence.saveState(State);
        }

        protected virtual void loadCredentials() {
            State = _persistence.loadState(new ClientState());
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TGResponse<R> CatchState<R>(TGResponse<R> response) {

            // A serverTime in the response meta seeds IndependentClock.
            JObject meta = response.httpResponse.content.meta;
            if (meta != null && meta["serverTime"] != null) {
                IndependentClock.Instance.SetInitialTime(TimeUtils.parseIso(meta["serverTime"].ToString(Newtonsoft.Json.Formatting.None)));
            }

            if (response.content is FullIdentity) {
                var fi = (response.content as FullIdentity);
                // A response for a different identity id resets the whole state first, so the
                // previous key, JWT and vault version are not kept alongside the new identity.
                if(CurrentIdentity != null && fi.identity.id != CurrentIdentity.identity.id) {
                    Invalidate();
                }
                State.Keys = fi.keys;
                State.CurrentIdentity = fi;

                var selfSecondaryId = fi.identity.id;
                // The signing key is looked up under the identity's own id. If it is absent,
                // CurrentKey keeps its previous value, or null after a reset.
                if (State.Keys.ContainsKey(selfSecondaryId)) {
                    State.CurrentKey = State.Keys[selfSecondaryId];
                }
            }

            // A response carrying a JWT also sets the primary id from the token's identity.
            if (response.jwt != null) {
                State.CurrentPrimaryId = response.tokenIdentity.identity.id;
                State.CurrentJwt = response.jwt;
            }

            if (response.content is WithVaultVersion) {
                State.LastKnownVaultVersion = (response.content as WithVaultVersion).GetVersion();
                ProtocolPolicy.Instance.Log("Got new vault version: {0}", State.LastKnownVaultVersion);
            }

            // Composite gets take the version from the entry keyed "default/" plus the primary id;
            // for example, primary id "p1" reads key "default/p1". This runs after the
            // WithVaultVersion step, so it overrides it if both apply.
            if (response.content is Dictionary<string, CompositeGetResponse> && State.CurrentPrimaryId != null) {
                Dictionary<string, CompositeGetResponse> compositeDict = response.content as Dictionary<string, CompositeGetResponse>;
                string key = "default/" + State.CurrentPrimaryId;
                if(compositeDict.ContainsKey(key)) {
                    State.LastKnownVaultVersion = compositeDict[key].version;
                }
            }

            // Every caught response saves the state, even when nothing in it changed.
            saveCredentials();
            return response;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public ClientState CredentialsManagerState() {
            return new ClientState(State);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public ClientState CredentialsManagerUnsafeState() {
            return State;
        }

        /// <summary>
        /// Returns the value unchanged, or throws MissingCredentialsException naming the field when
        /// it is null.
        /// </summary>
        private R checkPresence<R>(R value, CMFields vname) {
            if (value == null) {
                throw new MissingCredentialsException("Value not set: " + vname, vname);
            }

            return value;
        }

        /// <summary>
        /// This is usually not needed :) Use with care!
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ResetLastKnownVaultVersion() {
            // Not saved here; the cleared value reaches storage on the next save.
            State.LastKnownVaultVersion = null;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool LastKnownVaultVersionHasValue() {
            // ZERO_UUID counts as no version, the same as null.
            return State.LastKnownVaultVersion != null && State.LastKnownVaultVersion != GuidUtils.ZERO_UUID;
        }

        /// <summary>
        /// A raw 403 web response or a handled PERMISSION_DENIED clears only the JWT. A handled
        /// error that ProtocolPolicy reports as identity-broken resets the whole state. Any other
        /// exception changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void HandleHttpException(HttpException httpException) {
            if(httpException is UnhandledHttpException) {
                var unhandled = httpException as UnhandledHttpException;
                if(unhandled.InnerException is System.Net.WebException) {
                    var webResponse = ((System.Net.WebException)unhandled.InnerException).Response as System.Net.HttpWebResponse;
                    if(webResponse != null && webResponse.StatusCode == System.Net.HttpStatusCode.Forbidden) {
                        InvalidateToken();
                    }
                }
            } else if(httpException is HandledHttpException) {
                var handled = httpException as HandledHttpException;
                if (handled.Code == ExceptionCode.PERMISSION_DENIED) {
                    InvalidateToken();
                } else if(IsIdentityBroken(handled)) {
                    Invalidate();
                }
            } 
        }

        private bool IsIdentityBroken(HandledHttpException exception) {
            return ProtocolPolicy.Instance.IsIdentityBroken(exception);
        }
    }
}

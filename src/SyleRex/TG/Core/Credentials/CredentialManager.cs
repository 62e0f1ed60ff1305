/*
 * Holds the client's in-memory credentials (signing key, JWT, identity, key map, last vault
 * version) and writes every change to a persistence store. Server responses pass through
 * CatchState, which copies new identity, token and vault data into the credentials and saves them.
 * HTTP failures pass through HandleHttpException, which drops either the token or the whole
 * credential set. Status and HasAllCredentialsValid derive the client's state from what is held,
 * and checking the token can itself clear and save it. Most public members lock the instance
 * through MethodImplOptions.Synchronized.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Tools;
using SyleRex.TG.Tools.JWT;

namespace SyleRex.TG.Core.Credentials
{
    public sealed class CredentialManager
    {
        private readonly IPersistenceManager localCredentials;
        private UserCredentials credentials;
        private readonly string appId;
        private bool invalidating;

        /// <summary>
        /// Without a custom store, credentials go to the TGFilesPaths.Credentials file with appId
        /// passed as the encryption key. The held credentials start empty, and LoadCredentials must
        /// run to pick up saved ones.
        /// </summary>
        public CredentialManager(string AppId, IPersistenceManager customCredentials = null)
        {
            appId = AppId;
            localCredentials = customCredentials ??
                               new PersistenceManager(TGFilesPaths.Credentials, appId);
            credentials = new UserCredentials();
            ClientBlocked = false;
        }

        /// <summary>
        /// Backed by the invalidating field; while it is true, Status reports INITIALIZING whatever
        /// credentials are held.
        /// </summary>
        public bool ClientBlocked
        {
            [MethodImpl(MethodImplOptions.Synchronized)] get { return invalidating; }
            [MethodImpl(MethodImplOptions.Synchronized)] set { invalidating = value; }
        }

        /// <summary>
        /// Checks run in order (blocked, no identity, valid token, outdated token) and the first
        /// match wins. Reading this may clear and save the token through HasValidToken.
        /// </summary>
        public CredentialsStatus Status
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                if (ClientBlocked) {
                    return CredentialsStatus.INITIALIZING;
                }
                if (HasIdentity == false) {
                    return CredentialsStatus.NO_CREDENTIALS;
                }
                if (HasAllCredentialsValid) {
                    return CredentialsStatus.HAS_ALL_CREDENTIALS;
                }
                if (HasAllCredentialsWithOutdatedToken) {
                    return CredentialsStatus.TOKEN_OUTDATED;
                }
                throw new TGException("Inconsistent client state");
            }
        }

        /// <summary>
        /// The store's Load falls back to a fresh UserCredentials when reading throws, so an
        /// unreadable file does not raise here.
        /// </summary>
        public void LoadCredentials()
        {
            credentials = localCredentials.Load(new UserCredentials());
        }

        public string AppId
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return CheckPresence(appId, CMFields.APP_ID); }
        }

        /// <summary>
        /// Unlike HasValidToken, this calls ValidateJwt without catching, so whatever it throws
        /// reaches the caller and the stored token is left in place. A missing token raises
        /// MissingCredentialsException for JWT_TOKEN.
        /// </summary>
        public string Jwt
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get {
                CheckPresence(credentials.CurrentJwt, CMFields.JWT_TOKEN);
                JsonWebToken.ValidateJwt(credentials.CurrentJwt);
                return credentials.CurrentJwt;
            }
        }

        public string Key
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return CheckPresence(credentials.CurrentKey, CMFields.SIGNATURE_KEY); }
        }

        /// <summary>
        /// Comes from the JWT identity, not from CurrentIdentity, so it stays null until a token
        /// identity has been stored.
        /// </summary>
        public string PrimaryId
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return credentials.CurrentPrimaryId; }
        }

        public FullIdentity CurrentIdentity
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return credentials.CurrentIdentity; }
        }

        public string LastKnownVaultVersion
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return credentials.LastKnownVaultVersion; }
        }

        /// <summary>
        /// Needs the app id, a primary id (taken from the JWT identity) and a signing key; the
        /// token itself is not checked here.
        /// </summary>
        private bool HasIdentity
        {
            get { return appId != null && credentials.CurrentPrimaryId != null && credentials.CurrentKey != null; }
        }

        /// <summary>
        /// Has a side effect: any exception from validation clears CurrentJwt and writes the
        /// credentials to the store before returning false.
        /// </summary>
        private bool HasValidToken
        {
            get {
                try {
                    JsonWebToken.ValidateJwt(credentials.CurrentJwt);
                    return true;
                } catch (Exception) {
                    InvalidateToken();
                    return false;
                }
            }
        }

        private bool HasAllCredentialsWithOutdatedToken
        {
            get { return HasIdentity && !HasValidToken; }
        }

        public bool HasAllCredentialsValid
        {
            get { return HasIdentity && HasValidToken; }
        }

        /// <summary>
        /// Replaces everything with empty credentials; the InvalidateToken call is what persists
        /// the emptied state.
        /// </summary>
        public void Invalidate()
        {
            credentials = new UserCredentials();
            InvalidateToken();
        }

        public void InvalidateToken()
        {
            credentials.CurrentJwt = null;
            SaveCredentials();
        }

        private void SaveCredentials()
        {
            localCredentials.Save(credentials);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public TGResponse<R> CatchState<R>(TGResponse<R> response)
        {
            // A serverTime entry in the meta is serialized compactly, parsed with
            // TimeUtils.parseIso and used to reset IndependentClock.
            var meta = response.HttpResponse.Content.Meta;
            if (meta != null && meta["serverTime"] != null) {
                var serverTime = meta["serverTime"].ToString(Newtonsoft.Json.Formatting.None);
                IndependentClock.Instance.SetInitialTime(TimeUtils.parseIso(serverTime));
            }
            if (response.Content is FullIdentity) {
                var newFP = response.Content as FullIdentity;
                // When the server reports a different identity id from the one held, the old
                // credentials are wiped first. The keys and identity stored below then replace
                // them instead of mixing with them, and a JWT in this same response is still
                // stored afterwards.
                if (CurrentIdentity != null && newFP.Identity.Id != CurrentIdentity.Identity.Id) {
                    Invalidate();
                }
                credentials.Keys = newFP.Keys;
                credentials.CurrentIdentity = newFP;
                var identityKeyFromServer = newFP.Identity.Id;
                // CurrentKey is the key-map entry under the identity's id. If there is no such
                // entry, the previous key stays, which after a wipe means none.
                if (credentials.Keys.ContainsKey(identityKeyFromServer)) {
                    credentials.CurrentKey = credentials.Keys[identityKeyFromServer];
                }
            }
            if (response.Content is Identity) {
                credentials.CurrentIdentity.SetIdentity(response.Content as Identity);
            }
            if (response.Jwt != null) {
                credentials.JwtIdentity = response.TokenIdentity;
                credentials.CurrentJwt = response.Jwt;
            }
            if (response.Content is WithVaultVersion) {
                credentials.LastKnownVaultVersion = ((WithVaultVersion) response.Content).GetVersion();
                ProtocolPolicy.Log("CredentialManager:: Got new vault version: {0}", credentials.LastKnownVaultVersion);
            }
            // The vault version is read from the entry keyed by "default/" plus the primary id;
            // for example, primary id abc gives key default/abc. Other entries are ignored.
            if (response.Content is CompositeGetResponse && credentials.CurrentPrimaryId != null) {
                var compositeContent = response.Content as CompositeGetResponse;
                var key = "default/" + credentials.CurrentPrimaryId;
                if (compositeContent.ContainsKey(key)) {
                    credentials.LastKnownVaultVersion = compositeContent[key].version;
                }
            }
            // Saves on every call, even when nothing changed, and returns the same response so
            // callers can pass it on.
            SaveCredentials();
            return response;
        }

        private R CheckPresence<R>(R value, CMFields vname)
        {
            if (value == null) {
                throw new MissingCredentialsException("Value not set: " + vname, vname);
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void HandleHttpException(HttpException httpException)
        {
            // Only a 403 on the underlying WebException clears the token; other unhandled failures
            // leave credentials alone.
            if (httpException is UnhandledHttpException) {
                var unhandled = (httpException as UnhandledHttpException);
                var web = unhandled.InnerException as System.Net.WebException;
                if (web != null) {
                    var httpResp = web.Response as System.Net.HttpWebResponse;
                    if (httpResp != null && httpResp.StatusCode == System.Net.HttpStatusCode.Forbidden) {
                        //Forbidden request; cleanup
                        InvalidateToken();
                    }
                }
            } else if (httpException is HandledHttpException) {
                var handled = (httpException as HandledHttpException);
                // PERMISSION_DENIED costs only the token, while an InconsistentPrimaryRead failure
                // discards all credentials. Any other handled error changes nothing.
                if (handled.Code == ExceptionCode.PERMISSION_DENIED) {
                    InvalidateToken();
                } else if (IsIdentityBroken(handled)) {
                    Invalidate();
                }
            }
        }

        private bool IsIdentityBroken(HandledHttpException exception)
        {
            // Matches by substring of each failure's Class; a null failure list counts as not
            // broken.
            return exception.Failures == null
                ? false
                : exception.Failures.Any(x => x.Class.Contains("InconsistentPrimaryRead"));
        }

        public UserCredentials UserCredentials
        {
            // Returns a copy built by the copy constructor, so replacing its fields does not touch
            // the held state, though the identity objects are shared.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return new UserCredentials(credentials); }
        }

        public UserCredentials UnsafeUserCredentials
        {
            // The live instance: changes made through it are what the next SaveCredentials writes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return credentials; }
        }

        /// <summary>
        /// Stores a copy of state without saving it and without taking the instance lock.
        /// </summary>
        public void SetCredentials(UserCredentials state)
        {
            credentials = new UserCredentials(state);
        }
    }
}

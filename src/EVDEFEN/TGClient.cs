/*
 * Composes four stateful service clients that all share one ClientRetryPolicy and use this
 * instance as their IStateManagerMediator. It chooses between logging in again, creating an
 * identity, going ahead, or waiting, based on StateManager.Status. RestoreState, DestroyState and
 * AuthenticateAsync lock this, so credentials and retry state load or reset together. Async
 * success callbacks are queued while an identity is being created or the state is INITIALIZING.
 */
using System;
using System.Collections.Generic;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using TGException = SyleRex.TG.Core.Exceptions.TGException;
using TGClient;

namespace EVDEFEN
{
    public class TGClient : IClient, IStateManagerMediator
    {
        public TGClient(IEnvironment environment, IResponseListener listener, StateManager cm, IPersistenceManager persistenceManager, ILogonStrategy logonStrategy)
        {
            StateManager = cm;
            // RetryPolicy must be assigned before the service clients are built, because each
            // client's constructor receives it; moving this line lower would pass them null.
            RetryPolicy = new ClientRetryPolicy(this, persistenceManager, listener);
            Fingerprint = new StatefulFingerprintClient(environment, RetryPolicy, this);
            Vault = new StatefulVaultClient(environment, RetryPolicy, this);

            this.Vortex = new StatefulVortexClient(environment, RetryPolicy, this);
            this.Sonar = new StatefulSonarClient(environment, RetryPolicy, this);

            this.ResponseListener = listener;
            PersistenceManager = persistenceManager;

            this.LogonStrategy = logonStrategy;
        }

        public StatefulFingerprintClient Fingerprint { get; private set; }
        public StatefulVaultClient Vault { get; private set; }
        public StatefulVortexClient Vortex { get; private set; }
        public StatefulSonarClient Sonar { get; private set; }

        public StateManager StateManager { get; private set; }
        public ILogonStrategy LogonStrategy { get; private set; }
        public IPersistenceManager PersistenceManager { get; private set; }
        public IResponseListener ResponseListener { get; private set; }
        public ClientRetryPolicy RetryPolicy { get; private set; }

        /// <summary>
        /// Loads credentials first and then the retry policy's state, all under the same monitor as
        /// AuthenticateAsync.
        /// </summary>
        public void RestoreState() {
            lock (this) {
                StateManager.LoadCredentials ();
                RetryPolicy.LoadState ();
            }
        }

        public ClientState DestroyState() {
            lock (this) {
                // The snapshot is taken before Invalidate, so the returned state holds the
                // credentials as they were before the reset.
                ClientState state = StateManager.CredentialsManagerState ();
                StateManager.Invalidate ();
                RetryPolicy.Invalidate ();
                return state;
            }
        }
            
        /// <summary>
        /// Authenticates with empty success and failure actions.
        /// </summary>
        public void AuthenticateAsync() {
            AuthenticateAsync (() => {
            }, () => {
            });
        }

        /// <summary>
        /// Holds success callbacks queued during identity creation or INITIALIZING. They all run
        /// once creation succeeds, and the list is cleared as they are taken. On failure only the current
        /// onFailure runs, and the list is kept.
        /// </summary>
        private List<Action> waitingForIdentity = new List<Action>();
        public void AuthenticateAsync(Action onSuccess, Action onFailure)
        {
            lock (this) {
                // With an outdated token, onSuccess is called directly after the login and is
                // never queued.
                if (StateManager.Status == CredentialsStatus.TOKEN_OUTDATED) {
                    ProtocolPolicy.Instance.Log ("AA: Outdated token, updating...");
                    Fingerprint.LoginByPrimaryId (new PrimaryIdLoginRequest (), new AsyncCallback<Identity> (
                        (success) => {
                            ProtocolPolicy.Instance.Log ("AA: Logged in, continuing...");
                            onSuccess ();
                        }, (fault) => {
                            ProtocolPolicy.Instance.Log ("AA: Logon exception, {0}", fault);
                            onFailure();
                        }
                    ));
                } else if (StateManager.Status == CredentialsStatus.NO_CREDENTIALS) {
                    // Queued before the request starts. Every call that finds NO_CREDENTIALS
                    // issues its own CreateIdentity.
                    waitingForIdentity.Add (onSuccess);
                    Fingerprint.CreateIdentity (new CreateIdentityRequest(LogonStrategy.GenerateSecondaryIdentifier()), new AsyncCallback<FullIdentity>(
                        (success) => {
                            ProtocolPolicy.Instance.Log ("AA: Identity created continuing...");
                            List<Action> callbacks;
                            // The list is copied and cleared under the lock, and the callbacks run
                            // outside it. A callback that re-enters and lands in INITIALIZING adds
                            // to the fresh list, not to the one being iterated.
                            lock (this) {
                                callbacks = new List<Action> (waitingForIdentity);
                                waitingForIdentity.Clear();
                            }
                            foreach (var callback in callbacks) {
                                callback ();
                            }
                        }, (fault) => {
                            ProtocolPolicy.Instance.Log ("AA: Identity creation exception, {0}", fault);
                            onFailure();
                        }
                    ));

                } else if (StateManager.Status == CredentialsStatus.HAS_ALL_CREDENTIALS) {
                    onSuccess ();
                } else if(StateManager.Status == CredentialsStatus.INITIALIZING) {
                    // No request is made in this case; the callback runs only when a
                    // CreateIdentity success drains the list.
                    waitingForIdentity.Add (onSuccess);
                } else {
                    // onFailure runs before the throw, so the caller's failure action fires and
                    // the exception still reaches the caller.
                    onFailure();
                    throw new TGException ("Totally unexpected CM State");
                }
            }
        }

        void IStateManagerMediator.EnsureCredentialsValid ()
        {
            AuthenticateSync ();
        }

        /// <summary>
        /// Runs without the lock. HAS_ALL_CREDENTIALS and INITIALIZING both return at once, so this
        /// path does not wait for an identity that is still being created.
        /// </summary>
        public void AuthenticateSync() {
            if (StateManager.Status == CredentialsStatus.TOKEN_OUTDATED) {
                Fingerprint.LoginByPrimaryId ();
            } else if (StateManager.Status == CredentialsStatus.NO_CREDENTIALS) {
                Fingerprint.CreateIdentity (LogonStrategy.GenerateSecondaryIdentifier ());
            } else if (StateManager.Status == CredentialsStatus.HAS_ALL_CREDENTIALS) {
                // pass
            } else if (StateManager.Status == CredentialsStatus.INITIALIZING) {
                // pass
            } else {
                throw new TGException ("Totally unexpected CM State");
            }
        }

        /// <summary>
        /// Delegates to AuthenticateAsync, whose success action runs directly, queued or not at all
        /// depending on the current status.
        /// </summary>
        void IStateManagerMediator.EnsureCredentialsValidAsync (SerializableRequest request, Action action, Action failureAction)
        {
            AuthenticateAsync (action, failureAction);
        }
    }
}

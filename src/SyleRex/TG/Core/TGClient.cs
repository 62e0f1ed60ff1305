/*
 * Ties the four stateful service clients to one credential manager and decides, by credential
 * status, how a pending call gets valid credentials. Each sub-client receives this object as its
 * mediator and reaches Authenticate through EnsureCredentialsValid. With no credentials it creates
 * an identity, queuing callers' success and failure actions and flushing them when creation
 * finishes. An outdated token triggers a login by primary id, and full credentials run the action
 * at once.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Credentials;
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Fingerprint;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Core.Stateful;
using SyleRex.TG.Tools;
using SyleRex.TG.Mediator.LogonStrategy;

namespace SyleRex.TG.Core
{
    public sealed class TGClient : IClient, IStateManagerMediator
    {
        /// <summary>
        /// Success callbacks held while an identity is being created. They run in order and the
        /// list is cleared once creation succeeds or fails.
        /// </summary>
        private List<Action> waitingForIdentity = new List<Action>();

        /// <summary>
        /// Failure callbacks held while an identity is being created.
        /// </summary>
        private List<Action> waitingForIdentityFailure = new List<Action>();

        public TGClient(IEnvironment environment, CredentialManager cm, Mediator.LogonStrategy.BaseLogonStrategy logonStrategy)
        {
            CredentialManager = cm;
            Fingerprint = new StatefulFingerprintClient(environment, this);
            Vault = new StatefulVaultClient(environment, this);
            Vortex = new StatefulVortexClient(environment, this);
            Sonar = new StatefulSonarClient(environment, this);
            LogonStrategy = logonStrategy;
            // Stored credentials are loaded last, after every sub-client and the logon strategy
            // are in place.
            RestoreState();
        }

        void IStateManagerMediator.EnsureCredentialsValid(Action action, Action failureAction)
        {
            Authenticate(action, failureAction);
        }

        public StatefulFingerprintClient Fingerprint { get; private set; }

        public StatefulVaultClient Vault { get; private set; }

        public StatefulVortexClient Vortex { get; private set; }

        public StatefulSonarClient Sonar { get; private set; }

        public CredentialManager CredentialManager { get; private set; }

        public Mediator.LogonStrategy.BaseLogonStrategy LogonStrategy { get; private set; }

        private void RestoreState()
        {
            CredentialManager.LoadCredentials();
        }

        /// <summary>
        /// Reads and invalidates the credentials under one lock and returns the old ones, so the
        /// caller still holds the identity that was just cleared.
        /// </summary>
        public UserCredentials DestroyState()
        {
            lock (this)
            {
                UserCredentials oldUserCredentials = CredentialManager.UserCredentials;
                CredentialManager.Invalidate();
                return oldUserCredentials;
            }
        }

        public void Authenticate(Action onSuccess, Action onFailure)
        {
            switch (CredentialManager.Status)
            {
                case CredentialsStatus.TOKEN_OUTDATED:
                    Console.WriteLine("Token OUTDATED!");
                    // Outdated tokens are not queued: each call in this state starts its own login
                    // with its own callbacks.
                    Fingerprint.LoginByPrimaryId(
                        result =>
                        {
                            if (onSuccess != null) onSuccess();
                        },
                        fail =>
                        {
                            onFailure?.Invoke();
                        }
                    );
                    break;
                case CredentialsStatus.NO_CREDENTIALS:
                    waitingForIdentity.Add(onSuccess);
                    waitingForIdentityFailure.Add(onFailure);
                    Fingerprint.CreateIdentity(
                        LogonStrategy.GenerateSecondaryIdentifier(),
                        result =>
                        {
                            // Success runs the queued actions in the order they were added,
                            // including any added while the status was INITIALIZING, then empties
                            // both lists.
                            foreach (var action in waitingForIdentity)
                            {
                                action();
                            }

                            waitingForIdentity.Clear();
                            waitingForIdentityFailure.Clear();
                        },
                        fail =>
                        {
                            // The failure actions are copied and both lists cleared before any of
                            // them runs. An action that calls Authenticate again therefore queues
                            // into fresh lists rather than the ones being drained.
                            var failures = new List<Action>(waitingForIdentityFailure);
                            waitingForIdentity.Clear();
                            waitingForIdentityFailure.Clear();
                            foreach (var action in failures)
                            {
                                action?.Invoke();
                            }
                        }
                    );
                    break;
                case CredentialsStatus.INITIALIZING:
                    // Creation is already in progress. onSuccess runs when that creation
                    // succeeds, onFailure when it fails.
                    waitingForIdentity.Add(onSuccess);
                    waitingForIdentityFailure.Add(onFailure);
                    break;
                case CredentialsStatus.HAS_ALL_CREDENTIALS:
                    onSuccess();
                    break;
                default:
                    // The unexpected status is first reported through onFailure, then the
                    // exception is thrown to the caller of Authenticate.
                    onFailure();
                    throw new TGException("Totally unexpected CM Credentials");
            }
        }
    }
}

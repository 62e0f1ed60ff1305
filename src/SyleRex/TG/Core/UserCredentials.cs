/*
 * Serializable holder of one user's credential state, which CredentialManager keeps and saves
 * through its store.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Core
{
    [Serializable]
    public class UserCredentials
    {
        public string CurrentKey;
        public string CurrentJwt;
        public string LastKnownVaultVersion;
        public FullIdentity CurrentIdentity;
        public TokenIdentity JwtIdentity;
        public IDictionary<string, string> Keys;

        public UserCredentials() { }

        /// <summary>
        /// Copies every field by reference except Keys, which is cloned when present, so the copy
        /// shares identity objects with the source.
        /// </summary>
        public UserCredentials(UserCredentials other)
        {
            CurrentKey = other.CurrentKey;
            CurrentJwt = other.CurrentJwt;
            JwtIdentity = other.JwtIdentity;
            LastKnownVaultVersion = other.LastKnownVaultVersion;
            CurrentIdentity = other.CurrentIdentity;
            if (other.Keys != null) {
                Keys = CollectionUtils.Clone(other.Keys);
            }
        }

        public string CurrentPrimaryId
        {
            // Null when no JWT identity is set; otherwise the id inside it.
            get { return JwtIdentity == null ? null : JwtIdentity.Identity.Id; }
        }

    }
}

/*
 * Result of a store write, exposing the new version through WithVaultVersion as CompositeGetData
 * does for reads.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    [Serializable]
    public class VaultOperationResult : ModelBase, WithVaultVersion
    {
        public string newVersion { get; set; }

        public string GetVersion()
        {
            return newVersion;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    /// <summary>
    /// Полная информация из Fingerprint о привязанном к MasterID аккаунте.
    /// </summary>
    [Serializable]
    public class FullIdentity : ModelBase
    {
        /// <summary>
        /// Пустой конструтктор.
        /// </summary>
        public FullIdentity()
        {
        }

        /// <summary>
        /// Объект, содержащий информацию по привязанному аккаунту.
        /// </summary>
        public Identity Identity { get; set; }

        /// <summary>
        /// Ключи шифрования данных в Vault.
        /// </summary>
        public Dictionary<string, string> Keys { get; set; }

        /// <summary>
        /// Вторичные идентификаторы.
        /// </summary>
        [JsonIgnore] private List<SecondaryIdentifier> secondaryIdentifiers;

        /// <summary>
        /// Вторичные Id
        /// </summary>
        [JsonIgnore]
        public List<SecondaryIdentifier> SecondaryIdentifiers
        {
            get
            {
                // The list is built once, from the keys of Identity.Data.SecondaryIds, and then
                // cached. Identity must be set first, and each key must contain ':' or the
                // SecondaryIdentifier constructor throws.
                if (secondaryIdentifiers == null)
                {
                    secondaryIdentifiers = new List<SecondaryIdentifier>();
                    foreach (var item in Identity.Data.SecondaryIds)
                    {
                        // Entries built from keys have a null Data, because the one-string
                        // constructor does not fill it.
                        secondaryIdentifiers.Add(new SecondaryIdentifier(item.Key));
                    }
                }
                return secondaryIdentifiers;
            }
        }

        /// <summary>
        /// Проверяет наличие вторичного id
        /// </summary>
        public bool ContainsSecondaryIdentifier(SecondaryIdType type)
        {
            // Both Contains overloads read the cached list. An identity assigned through the
            // Identity setter is not seen until the cache is cleared.
            return SecondaryIdentifiers.Any(x => x.Type == type);
        }

        /// <summary>
        /// Проверяет наличие вторичного id
        /// </summary>
        public bool ContainsSecondaryIdentifier(string fullId)
        {
            // The == comparison is ordinal and case-sensitive, so "ABC:1" does not match "abc:1".
            return SecondaryIdentifiers.Any(x => x.FullId == fullId);
        }

        /// <summary>
        /// Use this instead of the Identity setter, because only this clears the cached list.
        /// </summary>
        public void SetIdentity(Identity identity)
        {
            // Dropping the cache makes the next read of SecondaryIdentifiers rebuild from the new
            // identity.
            secondaryIdentifiers = null;
            Identity = identity;
        }
    }
}

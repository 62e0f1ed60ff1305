/*
 * Stores one object as JSON with type information in a single file, optionally encrypted with a
 * key, and reads it back. Save and DoLoad each lock the instance, so they do not interleave on the
 * same manager.
 */
using System.IO;

namespace SyleRex.TG.Core.Persistence
{
    public class PersistenceManager : IPersistenceManager
    {
        protected string dataPath;
        protected string key;

        public PersistenceManager(string path, string encryptionKey)
        {
            if (path == null) {
                throw new System.ArgumentNullException("Path can't be null!");
            }
            dataPath = path;
            // A null key turns encryption off; otherwise the same value is used to encrypt on save
            // and decrypt on load.
            key = encryptionKey;
        }

        public override void Save<T>(T state)
        {
            lock (this) {
                var json = ProtocolPolicy.Json.TypingSerialize(state);
                if (key != null) {
                    json = ProtocolPolicy.Cryptography.Encrypt(json, key);
                }

                CreateDataFolder();
                // Overwrites the whole file with the new content each time.
                File.WriteAllText(dataPath, json);
            }
        }

        /// <summary>
        /// Creates the data file's folder when it is missing; a path with no folder needs none.
        /// </summary>
        protected void CreateDataFolder()
        {
            string directory = Path.GetDirectoryName(dataPath);
            if (!string.IsNullOrEmpty(directory)) {
                Directory.CreateDirectory(directory);
            }
        }

        protected override T DoLoad<T>(T defVal)
        {
            lock (this) {
                if (File.Exists(dataPath)) {
                    var json = File.ReadAllText(dataPath);
                    if (key != null) {
                        json = ProtocolPolicy.Cryptography.Decrypt(json, key);
                    }
                    var state = ProtocolPolicy.Json.TypingDeserialize<T>(json);
                    // A missing file or a null deserialization result both yield defVal. Decrypt
                    // or parse errors propagate to Load, which also falls back to defVal.
                    return state != null ? state : defVal;
                } else {
                    return defVal;
                }
            }
        }
    }
}

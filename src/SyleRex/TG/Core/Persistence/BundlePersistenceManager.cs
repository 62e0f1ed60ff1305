/*
 * Persists one value to the file at dataPath as raw bytes, UTF-8 text or typed JSON. Paths ending
 * in ".json" are stored encrypted with key in a sibling file with ".enc" appended, and loading
 * prefers that file but falls back to a plain one. DoSave and DoLoad each lock on the instance.
 */
using System.IO;
using System.Text;
using JetBrains.Annotations;
using Newtonsoft.Json;
using static SyleRex.TG.Core.ProtocolPolicy;

namespace SyleRex.TG.Core.Persistence
{
    public class BundlePersistenceManager : PersistenceManager
    {
        public BundlePersistenceManager([NotNull] string path, [CanBeNull] string encryptionKey) : base(path, encryptionKey) { }

        private void DoSave(byte[] state)
        {
            lock (this)
            {
                CreateDataFolder();

                // For dataPath "state.json" the bytes are encrypted and written to
                // "state.json.enc"; any other path is written unencrypted as given.
                string fileName = dataPath;
                if (fileName.EndsWith(".json"))
                {
                    fileName = fileName + ".enc";
                    state = Cryptography.EncryptBytes(state, key);
                }

                File.WriteAllBytes(fileName, state);
            }
        }

        /// <summary>
        /// Takes no lock itself; DoLoad calls it while holding the lock. Returns an empty array
        /// when no file is found.
        /// </summary>
        private byte[] LoadBytes()
        {
            string fileName = dataPath;
            if (fileName.EndsWith(".json"))
            {
                fileName = fileName + ".enc";
                if (File.Exists(fileName))
                {
                    byte[] t = File.ReadAllBytes(fileName);
                    t = Cryptography.DecryptBytes(t, key);
                    return t;
                }
                else if (File.Exists(dataPath))
                {
                    return File.ReadAllBytes(dataPath);
                }
                else
                {
                    return new byte[0];
                }
            }
            else
            {
                if (File.Exists(fileName))
                {
                    return File.ReadAllBytes(fileName);
                }
                else
                {
                    return new byte[0];
                }
            }
        }

        protected override T DoLoad<T>(T defVal)
        {
            lock (this)
            {
                // Checking both names first means defVal is returned when nothing was saved,
                // instead of parsing an empty array.
                if (File.Exists(dataPath) || File.Exists(dataPath + ".enc"))
                {
                    byte[] bytes = LoadBytes();

                    if (typeof(T) == typeof(byte[]))
                    {
                        return (T)(object)bytes;
                    }

                    if (typeof(T) == typeof(string))
                    {
                        return (T)(object)Encoding.UTF8.GetString(bytes);
                    }

                    var res = Json.TypingDeserialize<T>(Encoding.UTF8.GetString(bytes));
                    // A null deserialization result falls back to defVal.
                    return (res != null ? res : defVal);
                }

                return defVal;
            }
        }

        public override void Save<T>(T state)
        {
            byte[] bytes;
            // Strings and byte arrays are stored as they are, strings as UTF-8; everything else
            // goes through Json.TypingSerialize, matching the branches in DoLoad.
            if (state is string)
            {
                bytes = Encoding.UTF8.GetBytes(state as string);
            }
            else if (state is byte[])
            {
                bytes = (state as byte[]);
            }
            else
            {
                bytes = Encoding.UTF8.GetBytes(Json.TypingSerialize(state));
            }

            DoSave(bytes);
        }
    }
}

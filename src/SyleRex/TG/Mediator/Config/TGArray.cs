/*
 * Gives indexed access to one array in the configuration data. Each element read turns the index
 * into a path key and forwards it to a BaseConfigDataAgregator. That aggregator is built over the
 * ConfigurationDataManager given at construction. Get methods return whatever the aggregator
 * returns for that key. TryGet methods return the aggregator's success flag through the out
 * parameter, along with the supplied default.
 */
using SyleRex.TG.Config;
using SyleRex.TG.Config.Models;
using System.Runtime.InteropServices;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Mediator.Config
{
    public sealed class TGArray
    {
        private readonly string path;
        /// <summary>
        /// Each TGArray creates its own aggregator, but all of them read through the
        /// ConfigurationDataManager passed in, so they share that manager's data.
        /// </summary>
        private BaseConfigDataAgregator dataAgregator;

        public TGArray(ConfigurationDataManager configurationDataManager, string path)
        {
            this.dataAgregator = new BaseConfigDataAgregator(configurationDataManager); 
            this.path = path;
        }

        /// <summary>
        /// Every accessor uses this key: the array's own path followed by the index in square
        /// brackets, so path "items" and index 2 become "items[2]". Negative indexes are not
        /// rejected here.
        /// </summary>
        private string GetAbsolutePath(int index)
        {
            return StringTool.Concat(path, '[', index, ']');
        }

        public double GetDouble(int index)
        {
            return this.dataAgregator.GetDouble(this.GetAbsolutePath(index));
        }

        public bool TryGetDouble(int index, out double result, double defval = 0)
        {
            return this.dataAgregator.TryGetDouble(this.GetAbsolutePath(index), out result, defval);
        }

        public float GetFloat(int index)
        {
            // Reads a double and narrows it, so precision beyond float is lost and magnitudes
            // above float's range become infinity.
            return (float) this.dataAgregator.GetDouble(this.GetAbsolutePath(index));
        }

        public bool TryGetFloat(int index, out float result, float defval = 0)
        {
            // Unlike GetFloat, this goes through the aggregator's own TryGetFloat rather than
            // converting a double read here.
            return this.dataAgregator.TryGetFloat(this.GetAbsolutePath(index), out result, defval);
        }

        public int GetInt(int index)
        {
            return this.dataAgregator.GetInt(this.GetAbsolutePath(index));
        }

        public bool TryGetInt(int index, out int result, int defval = 0)
        {
            return this.dataAgregator.TryGetInt(this.GetAbsolutePath(index), out result, defval);
        }

        public bool GetBool(int index)
        {
            return this.dataAgregator.GetBool(this.GetAbsolutePath(index));
        }

        public bool TryGetBool(int index, out bool result, bool defval = false)
        {
            return this.dataAgregator.TryGetBool(this.GetAbsolutePath(index), out result, defval);
        }

        public TGBinaryInfo GetBinaryInfo(int index)
        {
            return this.dataAgregator.GetBinaryInfo(this.GetAbsolutePath(index));
        }

        public bool TryGetBinaryInfo(int index, out TGBinaryInfo result)
        {
            return this.dataAgregator.TryGetBinaryInfo(this.GetAbsolutePath(index), out result);
        }

        public string GetBinaryAsString(int index)
        {
            return this.dataAgregator.GetBinaryAsString(this.GetAbsolutePath(index));
        }

        public bool TryGetBinaryAsString(int index, out string result, string defval = "")
        {
            return this.dataAgregator.TryGetBinaryAsString(this.GetAbsolutePath(index), out result, defval);
        }

        public byte[] GetBinary(int index)
        {
            return this.dataAgregator.GetBinary(this.GetAbsolutePath(index));
        }

        public bool TryGetBinary(int index, out byte[] result, byte[] defval = null)
        {
            return this.dataAgregator.TryGetBinary(this.GetAbsolutePath(index), out result, defval);
        }

        public T GetJsonBinary<T>(int index)
        {
            return this.dataAgregator.GetJsonBinary<T>(this.GetAbsolutePath(index));
        }

        /// <summary>
        /// With [Optional] and no default given, a caller that omits defval passes default(T),
        /// which is null for reference types.
        /// </summary>
        public bool TryGetJsonBinary<T>(int index, out T result, [Optional] T defval)
        {
            return this.dataAgregator.TryGetJsonBinary(this.GetAbsolutePath(index), out result, defval);
        }

        public string GetString(int index)
        {
            return this.dataAgregator.GetString(this.GetAbsolutePath(index));
        }

        public bool TryGetString(int index, out string result, string defval = "")
        {
            return this.dataAgregator.TryGetString(this.GetAbsolutePath(index), out result, defval);
        }

        public TGArray GetArray(int index)
        {
            // The nested array comes from the aggregator for the key "path[index]", so further
            // indexing on it builds on that key.
            return this.dataAgregator.GetArray(this.GetAbsolutePath(index));
        }

        public bool TryGetArray(int index, out TGArray result, TGArray defval = null)
        {
            return this.dataAgregator.TryGetArray(this.GetAbsolutePath(index), out result,defval);
        }
    }
}

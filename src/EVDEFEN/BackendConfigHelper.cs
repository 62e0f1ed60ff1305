/*
 * Fetches configuration bytes or text either over HTTP or from a folder under the application's
 * data path. GetAsync builds a URL from the static endpoint and the config type's path segment,
 * then runs DownloadDataCompleted as a coroutine, which hands the body to a callback. GetSync and
 * GetSyncBinary block the calling thread and take a full URL. GetLocal reads a file from disk.
 */
using System.Collections;
using UnityEngine;
using System.Net;
using System.IO;
using UnityEngine.Networking;

namespace EVDEFEN
{
    public class BackendConfigHelper : MonoBehaviour
    {
        public enum EConfigType
        {
            APPCONFIG,
            EXPERIMENTS,
        }

        private const string envFlag = "$ENV$";

        public const string localPath = "LocalCDN/";

        // The CDN; runs and tests point it at a local stand-in.
        public static string endpoint = "https://cdn.example/octopus-pub$ENV$/YOUR_CONFIG_ID";
        public static string levelsEndpoint = "https://levels.example/cfg/";
        private static readonly NiceDictionary<EConfigType, string> _configLocations = new NiceDictionary<EConfigType, string>
        {
            { EConfigType.APPCONFIG, "/cfg/" },
            {EConfigType.EXPERIMENTS, "/experiments/" },
        };

        /// <summary>
        /// Calls must come from the component's Unity main thread, since StartCoroutine needs an
        /// active MonoBehaviour.
        /// </summary>
        public void GetAsync(string location, EConfigType type, System.Action<byte[]> callback = null)
        {
            // The static endpoint is rewritten in place, so the placeholder is replaced once and
            // later calls skip this step.
            if (endpoint.Contains(envFlag))
            {
                string env = string.IsNullOrEmpty(BackendService.Env) ? "prd-" : BackendService.Env;
                // A dash is moved to the front, so an empty Env becomes "prd-" and then "-prd".
                // "dev" has no dash and stays "dev".
                env = env.Contains("-") ? "-" + env.Replace("-", string.Empty) : env;
                endpoint = endpoint.Replace(envFlag, env);
            }

            string path = endpoint + _configLocations[type];
            // Any location containing "http" anywhere is used as the whole URL. Otherwise it is
            // appended to the type's path.
            string url = !location.Contains("http") ? path + location : location;

            UnityWebRequest www = UnityWebRequest.Get(url);
            StartCoroutine(DownloadDataCompleted(www, callback));
        }

        private IEnumerator DownloadDataCompleted(UnityWebRequest request, System.Action<byte[]> callback)
        {
            yield return request.Send();
            byte[] result = null;
            // On a failed request or any status other than 200, the callback receives null.
            if (request.isDone && !request.isError && request.responseCode == 200L)
            {
                result = request.downloadHandler.data;
            }

            callback?.Invoke(result);
        }

        public static byte[] GetLocal(string location)
        {
            string relativePath = Path.Combine(localPath, location);
            // Path.Combine drops the earlier parts if location is rooted. File.ReadAllBytes throws
            // if the file is missing.
            string fullPath = Path.Combine(Application.dataPath, relativePath);
            return File.ReadAllBytes(fullPath);
        }

        public static string GetSync(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (System.IO.Stream stream = response.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }            
        }

        public static byte[] GetSyncBinary(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (System.IO.Stream s = response.GetResponseStream())
            {
                using (BinaryReader sr = new BinaryReader(s))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // ReadBytes returns an empty array at end of stream, which ends the loop.
                        byte[] buf = sr.ReadBytes(1024);
                        while (buf.Length > 0)
                        {
                            ms.Write(buf, 0, buf.Length);
                            buf = sr.ReadBytes(1024);
                        }
                        byte[] bytes = new byte[(int)ms.Length];
                        ms.Position = 0;
                        ms.Read(bytes, 0, bytes.Length);
                        return bytes;
                    }
                }
            }
        }
    }
}

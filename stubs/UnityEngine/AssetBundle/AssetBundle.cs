// Stand-in for UnityEngine (asset bundles): a bundle is a folder of files, each loaded as a text asset named by its file
// name without extension; a missing bundle or asset gives null, as the engine does.
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string folder;

		public static AssetBundle LoadFromFile(string path) =>
			Directory.Exists(path) ? new AssetBundle { folder = path, name = Path.GetFileName(path) } : null;

		public T LoadAsset<T>(string name) where T : Object
		{
			if (folder == null || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			var file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
			return file == null ? null : (T)(Object)new TextAsset(name, File.ReadAllBytes(file));
		}

		// Loads at once; the request is done when it is returned.
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			var request = new AssetBundleRequest { asset = LoadAsset<T>(name) };
			request.Finish();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects) { folder = null; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}

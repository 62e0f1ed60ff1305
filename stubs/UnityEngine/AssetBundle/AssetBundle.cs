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

		public void Unload(bool unloadAllLoadedObjects) { folder = null; }
	}
}

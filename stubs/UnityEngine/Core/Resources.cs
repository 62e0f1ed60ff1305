// Stand-in for UnityEngine (engine core): Resources (text assets from assets/Resources, objects the host registers,
// blank placeholders for missing art), TextAsset and ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public partial class ScriptableObject : Object { }

	public partial class TextAsset : Object
	{
		byte[] data = new byte[0];
		public TextAsset() { }
		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public byte[] bytes => (byte[])data.Clone();
		public string text => new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	public static partial class Resources
	{
		static readonly string[] textExtensions = { "txt", "bytes", "json", "xml", "csv", "html", "htm", "yaml", "yml", "fnt" };
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
		internal static void Clear() => loaded.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		static Object Load(string path, Type type)
		{
			if (Engine.TryResource(path, out var asset))
			{
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			if (loaded.TryGetValue((path, type), out var cached)) return cached;
			Object result = null;
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				var file = FindText(path);
				if (file != null) result = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
			}
			else if (type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
				&& type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes) != null)
			{
				// Art the game ships is not here: a blank object of the asked type stands in for it.
				result = (Object)Activator.CreateInstance(type, true);
				result.name = Path.GetFileName(path);
			}
			return loaded[(path, type)] = result;
		}

		static string FindText(string path)
		{
			var full = Path.Combine(Engine.AssetsPath, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			return textExtensions.Select(ext => full + "." + ext).FirstOrDefault(File.Exists);
		}

		public static ResourceRequest LoadAsync(string path) => Loaded(Load(path));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => Loaded(Load<T>(path));
		static ResourceRequest Loaded(Object asset)
		{
			// The request is already finished when it is returned, unlike Unity, where an
			// asynchronous load completes over later frames.
			var request = new ResourceRequest { asset = asset };
			request.Finish();
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded here and the operation is finished at once, whereas Unity frees
			// unused assets.
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}

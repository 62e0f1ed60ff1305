// Stand-in for UnityEngine (rendering): materials and shaders keep the properties set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}

		public Shader shader { get; set; }
		/// <summary>
		/// This stub always reads and writes the _Color property, whereas Unity uses a property the
		/// shader marks as main colour when it has one.
		/// </summary>
		public Color color { get => Get("_Color", Color.white); set => props["_Color"] = value; }
		public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => props["_MainTex"] = value; }

		public void SetFloat(string name, float value) { props[name] = value; }
		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }

		T Get<T>(string key, T fallback) => props.TryGetValue(key, out var v) && v is T t ? t : fallback;
	}
}

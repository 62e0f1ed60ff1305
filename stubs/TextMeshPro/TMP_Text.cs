// Stand-in for TextMeshPro (TMPro): the text components keep the string and style set on them; nothing is drawn.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string value = "";

		public virtual string text { get => value; set => this.value = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public TMP_FontAsset font { get; set; }
		public bool enableWordWrapping { get; set; } = true;
		public bool isOverlay { get; set; }
		public Color faceColor { get; set; } = Color.white;
		public Color outlineColor { get; set; } = Color.black;
		// The glow colour of the font material (DOTween's DOGlowColor sets it).
		internal Color glowColor = Color.black;

		// The engine's Awake message, open to subclasses (the UI base has none to override).
		protected virtual void Awake() { }

		// "{i:d}" in the format takes argument i with d decimals; "{i}" takes it as it is.
		public void SetText(string format, float arg0, float arg1)
		{
			float[] args = { arg0, arg1 };
			text = Regex.Replace(format, @"\{(\d)(?::(\d))?\}", m =>
			{
				int i = m.Groups[1].Value[0] - '0';
				if (i >= args.Length) return m.Value;
				return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture) : args[i].ToString(CultureInfo.InvariantCulture);
			});
		}
	}

	// Text on a UI canvas.
	public class TextMeshProUGUI : TMP_Text { }

	// Text in the world (a mesh renderer in the engine).
	public class TextMeshPro : TMP_Text { }

	public class TMP_FontAsset : ScriptableObject { }

	public class TMP_InputField : Selectable
	{
		string current = "";

		public string text { get => current; set => current = value ?? ""; }
	}
}

// The shell's part of the UI: the music each page plays (the AudioAssistant's tracks "Map" and "GamePlay"); the
// settings page, opened from the map's top bar (music and effects on or off, help, the debug page); the debug page,
// whose bug report button sends a report on its fifth click and shows the ids in its output; the FPS display.
using System.Linq;
using SharedCore;
using TMPro;
using UnityEngine.UI;

static partial class Pages
{
	static partial void ShellPages()
	{
		Soundtrack("Map", "TitleScreen", UIAssistant.MapPage, "MapScreenTopBar");
		Soundtrack("GamePlay", "FieldEmpty", "Field", "FieldPauseButton");

		Panel<CPanel>(ScreenNames.Settings.ToString(), p =>
		{
			Make.Button("Music", p, () => MonoService<AudioAssistant>.Instance.ToggleMusicMute());
			Make.Button("Effects", p, () => MonoService<AudioAssistant>.Instance.ToggleEffectsMute());
			Make.Button("Help", p, () => Messenger.Broadcast("HelpButtonClicked"));
			Make.Button("Debug", p, () => ui.ShowPage(ScreenNames.Debug.ToString()));
			Make.Button("Close", p, ui.ShowPreviousPage);
		});
		Panel<CPanel>(ScreenNames.Debug.ToString(), p =>
		{
			var report = Make.Add<DebugButton>(Make.Obj("BugReport", p));
			report.OptionalOutputText = Make.Text("Output", p, "");
			Make.Add<Button>(report.gameObject).onClick.AddListener(() => report.OnClick("SendBugReport"));
			Make.Button("Close", p, ui.ShowPreviousPage);
		});
		Make.Button("Settings", ui.GetPage("MapScreenTopBar").panels[0].transform, () => ui.ShowPage(ScreenNames.Settings.ToString()));
		// The frame rate, over every page.
		var fps = Make.Obj("FPS", canvas, typeof(TextMeshProUGUI), typeof(ShowFPS));
		fps.GetComponent<ShowFPS>().tmpText = fps.GetComponent<TextMeshProUGUI>();
	}

	static void Soundtrack(string track, params string[] pages)
	{
		foreach (var page in ui.pages.Where(p => pages.Contains(p.name)))
			page.soundtrack = track;
	}
}

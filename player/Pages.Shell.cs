// The shell's part of the UI: the music each page plays (the AudioAssistant's tracks "Map" and "GamePlay").
using System.Linq;

static partial class Pages
{
	static partial void ShellPages()
	{
		Soundtrack("Map", "TitleScreen", UIAssistant.MapPage, "MapScreenTopBar");
		Soundtrack("GamePlay", "FieldEmpty", "Field", "FieldPauseButton");
	}

	static void Soundtrack(string track, params string[] pages)
	{
		foreach (var page in ui.pages.Where(p => pages.Contains(p.name)))
			page.soundtrack = track;
	}
}

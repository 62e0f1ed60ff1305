// The pages of a level's goals and limits, in their plainest working form (Pages.cs builds the rest of the UI): the
// description of the level's goal the level popup opens, and the page shown when moves or time run out.
using I2.Loc;

static partial class Pages
{
	static partial void LevelPages()
	{
		// The goal's title and description, and its icon: a child per target id (colour goals share "Collection").
		Panel<CPanel>("TargetModeDescription", p =>
		{
			var screen = Make.Add<LevelTargetDescriptionScreen>(p.gameObject);
			screen.TargetInfoLocalize = Make.Add<Localize>(Make.Text("Title", p, "").gameObject);
			screen.TargetDescriptionLocalize = Make.Add<Localize>(Make.Text("Description", p, "").gameObject);
			screen.targetIcon = Make.Add<ColorTargetIcon>(Make.Obj("TargetIcon", p));
			foreach (var id in new[] { "Collection", "Block", "Ice", "Jam" })
				Make.Obj(id, screen.targetIcon.transform);
			Make.Button("Close", p, screen.OnCloseClick);
		});

		// Out of moves: five more (free), on a level limited by moves; out of time: 15 s for a "time" item the profile
		// holds (its count beside it), on a level limited by time; or give up.
		Panel<ScreenNoMoreMoves>("NoMoreMoves", p =>
		{
			Make.Text("Title", p, "No more moves");
			var moves = Make.Add<LimitationMask>(Make.Obj("Moves", p));
			moves.visibleMask = new[] { Limitation.Moves };
			Make.Button("ExtraMoves", moves.transform, () => MonoService<SessionAssistant>.Instance.AddExtraMoves());
			var time = Make.Add<LimitationMask>(Make.Obj("Time", p));
			time.visibleMask = new[] { Limitation.Time };
			var extraTime = Make.Button("ExtraTime", time.transform, () => MonoService<SessionAssistant>.Instance.AddExtraTime());
			Make.Add<ItemCounter>(Make.Text("Count", extraTime.transform, "").gameObject).item = "time";
			Make.Button("GiveUp", p, () => MonoService<SessionAssistant>.Instance.Continue());
		});
	}
}

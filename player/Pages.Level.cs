// The pages of a level's goals and limits, in their plainest working form (Pages.cs builds the rest of the UI): the
// field's goals and star bar, the description of the level's goal the level popup opens, and the page shown when moves
// or time run out.
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void LevelPages()
	{
		// On the field: the board's goals, each with the count still to go (a display per goal kind, shown while the board
		// has that goal), and the star bar: three meters, each filling up to the next star's score, a star at each end.
		var field = ui.GetPage("Field").panels[0].transform;
		var goals = Make.Add<ColorTargetBar>(Make.Obj("Goals", field, typeof(Image)));
		goals.containerImage = goals.GetComponent<Image>();
		foreach (var id in new[] { "Red", "Green", "Blue", "Yellow", "Purple", "Orange", "Brown", "Jam", "Block", "Ice", "Basket", "FoodFight", "Cannon", "Vault", "SourDrop" })
		{
			var goal = Make.Add<TargetDisplay>(Make.Obj(id, goals.transform));
			goal.TargetId = id == "SourDrop" ? "11" : "";
			goal.Counter = Make.Text("Count", goal.transform, "");
		}
		var stars = Make.Add<ScoreBar>(Make.Obj("Stars", field));
		stars.counter = field.Find("Score").GetComponent<ScoreCounter>();
		var meters = Enumerable.Range(1, 3).Select(i => Make.Obj("Meter" + i, stars.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToArray();
		var ends = Enumerable.Range(1, 3).Select(i => Make.Obj("Star" + i, stars.transform, typeof(Animator))).ToArray();
		stars.meter1 = meters[0]; stars.meter2 = meters[1]; stars.meter3 = meters[2];
		stars.star1 = ends[0]; stars.star2 = ends[1]; stars.star3 = ends[2];

		// The goal's title and description, and its icon: a child per target id of the shipped levels' goals (colour goals
		// share "Collection"; 11 is the sour drops' power id); a level with a score goal only shows no icon.
		Panel<CPanel>("TargetModeDescription", p =>
		{
			var screen = Make.Add<LevelTargetDescriptionScreen>(p.gameObject);
			screen.TargetInfoLocalize = Make.Add<Localize>(Make.Text("Title", p, "").gameObject);
			screen.TargetDescriptionLocalize = Make.Add<Localize>(Make.Text("Description", p, "").gameObject);
			screen.targetIcon = Make.Add<ColorTargetIcon>(Make.Obj("TargetIcon", p));
			foreach (var id in new[] { "Collection", "Block", "Ice", "Jam", "Basket", "FoodFight", "Brown", "11", "Cannon", "Vault" })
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

// The input file: one action to a line, done before the frame it names, as a person would act.
//   <frame> click <object>          down, up and click on the object (Button.onClick, IPointerClickHandler); on an object with no
//                                   pointer handler (a map level button), at its screen point on what is there (the map camera)
//   <frame> tap <object>            the same
//   <frame> drag <x1> <y1> <x2> <y2> a finger from screen point (x1,y1) to (x2,y2) over 10 frames (pixels from the bottom left of
//                                   the 1080x1920 screen): a touch and the pointer down, drag and up on what is under it
//   <frame> pinch <factor>          two fingers about the screen's centre, 400 pixels apart, to factor times that over 10 frames
//                                   (above 1 zooms in, below 1 out)
//   <frame> pause                   the app goes to the background: OnApplicationFocus(false), OnApplicationPause(true) to all
//   <frame> resume                  it comes back: OnApplicationPause(false), OnApplicationFocus(true)
//   <frame> swipe <x1> <y1> <x2> <y2> drag from board slot (x1,y1) to its neighbour (x2,y2): down, enter, up (only where
//                                   the board shows, as with press)
//   <frame> press <x> <y>           the mouse pressed on board slot (x,y) for a frame (button and pointer down), then let go
//   <frame> key <KeyCode>           a key pressed for one frame (Escape, B, ...)
//   <frame> dump                    the active pages with their texts (and the tutorial's popup and darkener), the FPS display, the music playing, the map camera's place and zoom,
//                                   the map's view, avatar and level buttons when it shows, the board as a grid and the field's star bar
//   <frame> wait <object>           holds the lines after it until an active object of that name is there (a finger can
//                                   reach it: not under the tutorial's darkener)
//   <frame> wait board              ... until the board shows (no page over it), is still and takes swipes (a session
//                                   plays, nothing moves);
//                                   "board|YouWin" waits for either
// <frame> is a frame number, or +N: N frames after the line before (after its wait ended, a drag or pinch its last
// frame). <object> is an active object's name or the end of its path ("YouWin/Continue"); "A|B" takes the first of them
// there. Blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class Script
{
	readonly List<string[]> lines;
	// The frames still to come of a gesture (drag, pinch), one each frame, before the next line.
	readonly Queue<Action> steps = new Queue<Action>();
	int next, at;

	public Script(IEnumerable<string> text)
	{
		lines = text.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
			.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
		at = -1;
	}

	/// <summary>True once every line has been done.</summary>
	public bool Done => next >= lines.Count && steps.Count == 0;

	public void Run(int frame)
	{
		if (steps.Count > 0)
		{
			steps.Dequeue()();
			previous = frame;
			return;
		}
		while (next < lines.Count)
		{
			var words = lines[next];
			if (at < 0)
				at = words[0].StartsWith("+") ? previous + int.Parse(words[0].Substring(1)) : int.Parse(words[0]);
			if (frame < at)
				return;
			if (words[1] == "wait" && !words[2].Split('|').Any(w => w == "board" ? BoardReady() : Find(w) is GameObject o && !Covered(o)))
				return;
			Debug.Log("Player: frame " + frame + ": " + string.Join(" ", words.Skip(1)));
			Act(words);
			previous = frame;
			next++;
			at = -1;
			if (steps.Count > 0)
			{
				steps.Dequeue()();
				return;
			}
		}
	}

	int previous;

	void Act(string[] words)
	{
		switch (words[1])
		{
			case "click":
			case "tap":
				var target = Find(words[2]);
				if (target == null || Covered(target) || !Engine.Tap(target))
					Debug.LogWarning("Player: nothing to " + words[1] + " named " + words[2] + (target != null && Covered(target) ? ": the darkener covers it" : ""));
				break;
			case "swipe":
				int x1 = int.Parse(words[2]), y1 = int.Parse(words[3]), x2 = int.Parse(words[4]), y2 = int.Parse(words[5]);
				Debug.Log("Player: swipe " + x1 + "," + y1 + " -> " + x2 + "," + y2);
				var from = SlotAt(x1, y1);
				var to = SlotAt(x2, y2);
				if (from == null || to == null)
				{
					Debug.LogWarning("Player: no board slot to touch at " + x1 + "," + y1 + " or " + x2 + "," + y2);
					break;
				}
				Engine.PointerDown(from, Vector2.zero);
				Engine.PointerEnter(to, Vector2.zero);
				Engine.PointerUp(from, Vector2.zero);
				break;
			case "drag":
				Fingers(new[] { Point(words, 2) }, new[] { Point(words, 4) });
				break;
			case "pinch":
				var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
				var half = new Vector2(200f, 0f);
				var factor = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
				Fingers(new[] { centre - half, centre + half }, new[] { centre - half * factor, centre + half * factor });
				break;
			case "pause":
				Engine.SendToAll("OnApplicationFocus", false);
				Engine.SendToAll("OnApplicationPause", true);
				break;
			case "resume":
				Engine.SendToAll("OnApplicationPause", false);
				Engine.SendToAll("OnApplicationFocus", true);
				break;
			case "press":
				var slot = SlotAt(int.Parse(words[2]), int.Parse(words[3]));
				if (slot == null)
				{
					Debug.LogWarning("Player: no board slot to touch at " + words[2] + "," + words[3]);
					break;
				}
				steps.Enqueue(() =>
				{
					Engine.PressMouseButton(0);
					Engine.PointerDown(slot, Vector2.zero);
				});
				steps.Enqueue(() => Engine.PointerUp(slot, Vector2.zero));
				break;
			case "key":
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[2]));
				break;
			case "dump":
				Console.Write(Dump());
				break;
			case "wait":
				break;
			default:
				Debug.LogWarning("Player: unknown action " + words[1]);
				break;
		}
	}

	static Vector2 Point(string[] words, int i)
	{
		return new Vector2(int.Parse(words[i]), int.Parse(words[i + 1]));
	}

	/// <summary>
	/// Fingers moving from one screen point to another, a frame at a time, as the engine feeds them: the touches (Input) and
	/// the pointer events on what is under each finger where it went down: down; then begin drag and drag as it moves; up and
	/// end drag when it lifts.
	/// </summary>
	void Fingers(Vector2[] from, Vector2[] to)
	{
		const int moves = 10;
		var targets = from.Select(Engine.ObjectAt).ToArray();
		for (int step = 0; step <= moves + 1; step++)
		{
			int s = step;
			steps.Enqueue(() =>
			{
				for (int i = 0; i < from.Length; i++)
				{
					var p = from[i] + (to[i] - from[i]) * (Mathf.Min(s, moves) / (float)moves);
					Engine.Touch(p, s == 0 ? TouchPhase.Began : s > moves ? TouchPhase.Ended : TouchPhase.Moved);
					if (s == 0)
						Engine.PointerDown(targets[i], p);
					else if (s <= moves)
					{
						if (s == 1)
							Engine.BeginDrag(targets[i], p);
						Engine.Drag(targets[i], p);
					}
					else
					{
						Engine.PointerUp(targets[i], p, true);
						Engine.EndDrag(targets[i], p);
					}
				}
			});
		}
	}

	/// <summary>
	/// The tutorial's darkener (or its clear input blocker) lies over the screen and the object is not lifted above it
	/// (highlighted): a finger there touches the darkener.
	/// </summary>
	static bool Covered(GameObject target)
	{
		var darkener = Darkener.m;
		return darkener && (darkener.DarkenerBackgroundObject.activeInHierarchy || darkener.ClearBackgroundObject.activeInHierarchy)
			&& !target.GetComponentInParent<UnDarkenerParent>();
	}

	/// <summary>The board's slot there, where a finger can reach it: the board shows (BoardShows), the darkener does not cover it.</summary>
	static GameObject SlotAt(int x, int y)
	{
		var board = BoardShows() ? Board.Active : null;
		var slot = board ? board[x, y] : null;
		return slot && !Covered(slot.gameObject) ? slot.gameObject : null;
	}

	/// <summary>
	/// The board shows, no page over it: the field's page (its HUD, with the pause button or without) or an in-level
	/// booster's, which plays over the board.
	/// </summary>
	static bool BoardShows()
	{
		var ui = MonoService<UIAssistant>.Instance;
		return ui && new[] { "Field", "FieldPauseButton", nameof(BoosterCut), nameof(BoosterSwitch) }.Contains(ui.GetCurrentPage());
	}

	static bool BoardReady()
	{
		var board = Board.Active;
		var sessions = MonoService<SessionAssistant>.Instance;
		return board && board.IsSettled && board.IsUserSwipesAllowed && sessions && sessions.IsPlaying && sessions.CurrentSession && !sessions.CurrentSession.IsPaused
			&& BoardShows();
	}

	/// <summary>The active object of that name, or whose path ends with it; of "A|B", the first there.</summary>
	static GameObject Find(string names)
	{
		foreach (var name in names.Split('|'))
			foreach (var root in Engine.Roots)
				foreach (var t in root.GetComponentsInChildren<Transform>())
					if (t.gameObject.activeInHierarchy && (t.name == name || Path(t).EndsWith("/" + name)))
						return t.gameObject;
		return null;
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}

	static string Dump()
	{
		var text = new StringBuilder("---- frame " + Time.frameCount + "\n");
		var ui = MonoService<UIAssistant>.Instance;
		if (ui)
		{
			text.Append("page: " + ui.GetCurrentPage() + "\n");
			foreach (var page in ui.pages.Where(p => p.panels.Count > 0 && p.panels.All(c => c && c.gameObject.activeInHierarchy)))
			{
				var texts = page.panels.Where(c => c && c.gameObject.activeInHierarchy).SelectMany(c =>
					c.GetComponentsInChildren<Text>().Select(t => t.text).Concat(c.GetComponentsInChildren<TMP_Text>().Select(t => t.text)))
					.Where(s => !string.IsNullOrEmpty(s));
				text.Append("  [" + page.name + "] " + string.Join(" | ", texts) + "\n");
			}
			// A tutorial's popup over them.
			foreach (var popup in UnityEngine.Object.FindObjectsOfType<TutorialPopup>().Where(p => p.gameObject.activeInHierarchy))
				text.Append("  [TutorialPopup] " + string.Join(" | ", popup.GetComponentsInChildren<Text>().Select(t => t.text)) + "\n");
			if (Darkener.m && Darkener.m.IsActive)
				text.Append("  (the tutorial's darkener dims the screen)\n");
		}
		var fps = UnityEngine.Object.FindObjectOfType<ShowFPS>();
		if (fps)
			text.Append("fps: " + fps.tmpText.text + "\n");
		var audio = MonoService<AudioAssistant>.Instance;
		if (audio)
		{
			var music = audio.GetComponent<AudioSource>();
			text.Append("sound: music " + (music.isPlaying ? music.clip.name : "off") + ", effects " + (audio.muteEffects ? "off" : "on") + "\n");
		}
		var map = MapCamera.main;
		if (map && map.MainCamera)
			text.Append("map: camera at " + map.MainCamera.transform.position + ", zoom " + map.curZoom + "\n");
		if (MapScreen.Instance && MapScreen.Instance.gameObject.activeInHierarchy && RegionsAssistant.HasInstance)
		{
			// Each region's level buttons (number, "L" when locked, a * a star), its challenge path's, the avatar's level.
			text.Append("  " + (map.bAtRegionZoomLevel ? "region " + (map.CurrentRegion + 1) : "world") + " view, avatar at level "
				+ MapAvatarsAssistant.Instance.CurrentAvatarLevelId + "\n");
			foreach (var region in RegionsAssistant.Instance.Regions)
				text.Append("  region " + (region.regionId + 1) + ": " + string.Join(" ", region.Levels
					.Concat(region.GetComponentsInChildren<ChallengeLevelButton>(true).Where(b => b.gameObject.activeSelf)).Select(b =>
					b.Level_id + (b.LockedView.activeSelf ? "L" : "") + new string('*', b.Stars.Count(s => s.activeSelf))
					+ (b is ChallengeLevelButton ? "(challenge)" : ""))) + "\n");
		}
		var friends = FriendAvatarManager.Instance;
		if (friends && friends.allAvatars.Any(a => a && a.activeInHierarchy))
			text.Append("map: friends at " + string.Join(", ", friends.allAvatars.Where(a => a && a.activeInHierarchy).Select(a => a.transform.parent.name)) + "\n");
		var board = Board.Active;
		if (board)
		{
			var session = MonoService<SessionAssistant>.Instance ? MonoService<SessionAssistant>.Instance.CurrentSession : null;
			var score = MonoService<ScoreAssistant>.Instance;
			text.Append("board " + board.Width + "x" + board.Height + " level " + board.LevelNumber
				+ (session ? " moves " + session.MovesCount : "") + (session && board.Level.Limitation == Limitation.Time ? " time " + session.TimeLeft : "") + (score ? " score " + score.Score.Value : "") + "\n");
			for (int y = 0; y < board.Height; y++)
			{
				for (int x = 0; x < board.Width; x++)
				{
					var slot = board[x, y];
					var chip = slot ? slot.Chip : null;
					text.Append(!slot || !slot.Enabled ? " # " : !chip ? " . " : " " + Letter(chip.Color) + (chip.PowerId == 0 ? " " : chip.PowerId.ToString()));
				}
				text.Append("\n");
			}
			// What lies on and under the chips, and the goals left.
			foreach (var block in board.Slots.Where(s => s && s.Block).Select(s => s.Block).Distinct())
				text.Append("block " + block.name + " at " + block.slots[0].X + "," + block.slots[0].Y + " level " + block.Level + "\n");
			foreach (var slot in board.Slots.Where(s => s && s.Under))
				text.Append("under " + slot.Under.name + " at " + slot.X + "," + slot.Y + "\n");
			foreach (var target in board.Data.Targets)
				text.Append("goal " + target.Name + " " + board.GetRemaining(target) + " of " + target.Count + "\n");
			// The field's star bar: how full each of its three meters is (a full one, its star reached).
			var bar = UnityEngine.Object.FindObjectOfType<ScoreBar>();
			if (bar)
				text.Append("stars: " + string.Join(" ", new[] { bar.meter1, bar.meter2, bar.meter3 }.Select(m => m.fillAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))) + "\n");
		}
		return text.ToString();
	}

	static char Letter(ChipColor color)
	{
		switch (color)
		{
			case ChipColor.Black: return 'K';
			case ChipColor.Multicolor: return '*';
			case ChipColor.Brown: return 'N';
			default: return color.ToString()[0];
		}
	}
}

// The input file: one action to a line, done before the frame it names, as a person would act.
//   <frame> click <object>          down, up and click on the object (Button.onClick, IPointerClickHandler)
//   <frame> tap <object>            the same
//   <frame> swipe <x1> <y1> <x2> <y2> drag from board slot (x1,y1) to its neighbour (x2,y2): down, enter, up
//   <frame> key <KeyCode>           a key pressed for one frame (Escape, B, ...)
//   <frame> dump                    the active pages with their texts, and the board as a grid
//   <frame> wait <object>           holds the lines after it until an active object of that name is there
//   <frame> wait board              ... until the board is still and takes swipes (a session plays, nothing moves);
//                                   "board|YouWin" waits for either
// <frame> is a frame number, or +N: N frames after the line before (after its wait ended). <object> is an active
// object's name or the end of its path ("YouWin/Continue"); "A|B" takes the first of them there. Blank lines and lines
// starting with # are skipped.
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
	int next, at;

	public Script(IEnumerable<string> text)
	{
		lines = text.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
			.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
		at = -1;
	}

	/// <summary>True once every line has been done.</summary>
	public bool Done => next >= lines.Count;

	public void Run(int frame)
	{
		while (next < lines.Count)
		{
			var words = lines[next];
			if (at < 0)
				at = words[0].StartsWith("+") ? previous + int.Parse(words[0].Substring(1)) : int.Parse(words[0]);
			if (frame < at)
				return;
			if (words[1] == "wait" && !words[2].Split('|').Any(w => w == "board" ? BoardReady() : Find(w) != null))
				return;
			Debug.Log("Player: frame " + frame + ": " + string.Join(" ", words.Skip(1)));
			Act(words);
			previous = frame;
			next++;
			at = -1;
		}
	}

	int previous;

	static void Act(string[] words)
	{
		switch (words[1])
		{
			case "click":
			case "tap":
				var target = Find(words[2]);
				if (target == null || !Engine.Tap(target))
					Debug.LogWarning("Player: nothing to " + words[1] + " named " + words[2]);
				break;
			case "swipe":
				int x1 = int.Parse(words[2]), y1 = int.Parse(words[3]), x2 = int.Parse(words[4]), y2 = int.Parse(words[5]);
				Debug.Log("Player: swipe " + x1 + "," + y1 + " -> " + x2 + "," + y2);
				var from = SlotAt(x1, y1);
				var to = SlotAt(x2, y2);
				if (from == null || to == null)
				{
					Debug.LogWarning("Player: no board slot at " + x1 + "," + y1 + " or " + x2 + "," + y2);
					break;
				}
				Engine.PointerDown(from, Vector2.zero);
				Engine.PointerEnter(to, Vector2.zero);
				Engine.PointerUp(from, Vector2.zero);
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

	static GameObject SlotAt(int x, int y)
	{
		var board = Board.Active;
		var slot = board ? board[x, y] : null;
		return slot ? slot.gameObject : null;
	}

	static bool BoardReady()
	{
		var board = Board.Active;
		var sessions = MonoService<SessionAssistant>.Instance;
		return board && board.IsSettled && board.IsUserSwipesAllowed && sessions && sessions.IsPlaying && sessions.CurrentSession && !sessions.CurrentSession.IsPaused;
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
			foreach (var page in ui.pages.Where(p => p.panels.Any(c => c && c.gameObject.activeInHierarchy)))
			{
				var texts = page.panels.Where(c => c && c.gameObject.activeInHierarchy).SelectMany(c =>
					c.GetComponentsInChildren<Text>().Select(t => t.text).Concat(c.GetComponentsInChildren<TMP_Text>().Select(t => t.text)))
					.Where(s => !string.IsNullOrEmpty(s));
				text.Append("  [" + page.name + "] " + string.Join(" | ", texts) + "\n");
			}
		}
		var board = Board.Active;
		if (board)
		{
			var session = MonoService<SessionAssistant>.Instance ? MonoService<SessionAssistant>.Instance.CurrentSession : null;
			var score = MonoService<ScoreAssistant>.Instance;
			text.Append("board " + board.Width + "x" + board.Height + " level " + board.LevelNumber
				+ (session ? " moves " + session.MovesCount : "") + (score ? " score " + score.Score.Value : "") + "\n");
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

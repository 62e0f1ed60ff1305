using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The page manager. A page is a named set of CPanels (set in the inspector); showing a page shows
/// its panels and hides the other panels of the page it replaces, so a panel listed in both stays.
/// A popup shows over the current page without replacing it. Pages shown "queued" wait until no
/// panel animates and no popup is open; a page shown with temporarilyReplaceCurrent gives the
/// screen back to the page it replaced when it is hidden.
/// </summary>
public class UIAssistant : MonoService<UIAssistant>
{
	[Serializable]
	public class Page
	{
		public string name;
		public List<CPanel> panels = new List<CPanel>();
		/// <summary>Music track played while the page shows (none: the music goes on).</summary>
		public string soundtrack;

		public bool IsPlaying { get { return panels.Any(p => p && p.IsPlaying); } }
	}

	class PendingPage
	{
		public string name;
		public bool temporarilyReplaceCurrent;
		public object[] context;
	}

	public const string MapPage = "Map3D";
	public const string DialogPage = "Dialog";
	public const string ToastPage = "Toast";

	/// <summary>Receives the name of every page shown.</summary>
	public static event Action<string> onShowPage;
	/// <summary>Raised when the screen size changes.</summary>
	public static event Action onScreenResize;

	public List<Page> pages = new List<Page>();
	/// <summary>Off while a flow must not be interrupted by button presses (Back included).</summary>
	public bool AllowButtonClicks = true;

	string currentPage = string.Empty;
	// The page a temporarily shown page replaced; it comes back when that page is hidden.
	string replacedPage;
	readonly List<string> history = new List<string>();
	readonly List<string> popups = new List<string>();
	readonly List<PendingPage> queue = new List<PendingPage>();
	readonly Queue<Action> toasts = new Queue<Action>();
	float toastTimeLeft;
	int screenWidth, screenHeight;

	public bool IsAnyAnimationPlaying { get { return CPanel.uiAnimation > 0; } }

	public bool IsAnyPageAnimating { get { return pages.Any(p => p.IsPlaying); } }

	protected override void Awake()
	{
		base.Awake();
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		// BackendService restoring a save from another identity: the popups are put away and its popup shows.
		SharedCore.Messenger.AddListener("HideAllUI", HideAllUI);
		SharedCore.Messenger.AddListener(ScreenNames.RestoreSavePopup.ToString(), ShowRestoreSavePopup);
	}

	void OnDestroy()
	{
		SharedCore.Messenger.RemoveListener("HideAllUI", HideAllUI);
		SharedCore.Messenger.RemoveListener(ScreenNames.RestoreSavePopup.ToString(), ShowRestoreSavePopup);
	}

	/// <summary>Everything put away: the popups, and a page shown in place of another, which comes back.</summary>
	void HideAllUI()
	{
		if (replacedPage != null)
			HidePage(currentPage, true);
		ResetUIAssistantState();
	}

	void ShowRestoreSavePopup()
	{
		StartCoroutine(ShowOverAPage(ScreenNames.RestoreSavePopup.ToString()));
	}

	/// <summary>Shows the page in place of the one shown, which comes back when it is hidden; during the preload there is
	/// none yet, and the title would replace it.</summary>
	IEnumerator ShowOverAPage(string name)
	{
		while (string.IsNullOrEmpty(currentPage))
			yield return null;
		ShowPage(name, false, true);
	}

	void Update()
	{
		if (screenWidth != Screen.width || screenHeight != Screen.height)
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			if (onScreenResize != null)
				onScreenResize();
		}

		if (queue.Count > 0 && !IsQueueBlocked())
		{
			var next = queue[0];
			queue.RemoveAt(0);
			Show(next.name, next.temporarilyReplaceCurrent, next.context);
		}

		if (toastTimeLeft > 0 && (toastTimeLeft -= Time.unscaledDeltaTime) <= 0)
		{
			if (toasts.Count > 0)
				toasts.Dequeue()();
			else
				SetPanels(ToastPage, false, true);
		}
	}

	bool IsQueueBlocked()
	{
		return IsAnyPageAnimating || popups.Count > 0;
	}

	public Page GetPage(string name)
	{
		return pages.Find(p => p.name == name);
	}

	public string GetCurrentPage()
	{
		return currentPage;
	}

	public bool isScreenActive(string name)
	{
		return currentPage == name || popups.Contains(name) || queue.Any(p => p.name == name);
	}

	public void ShowPage(string name, params object[] context)
	{
		ShowPage(name, false, false, context);
	}

	public void ShowPage(string name, bool queued, bool temporarilyReplaceCurrent, params object[] context)
	{
		if (queued && IsQueueBlocked())
		{
			queue.Add(new PendingPage { name = name, temporarilyReplaceCurrent = temporarilyReplaceCurrent, context = context });
			return;
		}
		Show(name, temporarilyReplaceCurrent, context);
	}

	void Show(string name, bool temporarilyReplaceCurrent, object[] context)
	{
		var page = GetPage(name);

		if (temporarilyReplaceCurrent)
		{
			if (replacedPage == null && currentPage != name)
				replacedPage = currentPage;
		}
		else
		{
			if (!string.IsNullOrEmpty(currentPage) && currentPage != name)
				history.Add(replacedPage ?? currentPage);
			replacedPage = null;
		}

		var old = GetPage(currentPage);
		if (old != null && old != page)
		{
			foreach (var panel in old.panels.Where(p => p && !page.panels.Contains(p) && !IsInPopup(p)))
				panel.SetVisible(false, false);
		}
		popups.Remove(name);
		currentPage = name;
		foreach (var panel in page.panels.Where(p => p))
		{
			panel.SetVisible(true, false);
			var parametric = panel as ICpanelParametric;
			if (parametric != null && context != null && context.Length > 0)
				parametric.ShowScreen(context);
		}

		var audio = MonoService<AudioAssistant>.Instance;
		if (!string.IsNullOrEmpty(page.soundtrack) && audio && audio.currentTrack != page.soundtrack)
			audio.PlayMusic(page.soundtrack);

		if (onShowPage != null)
			onShowPage(name);
	}

	bool IsInPopup(CPanel panel)
	{
		return popups.Any(name => { var p = GetPage(name); return p != null && p.panels.Contains(panel); });
	}

	/// <summary>Hides the page's panels; the current page hidden this way leaves no page shown, unless it replaced one temporarily.</summary>
	public void HidePage(string name, bool immediate = false, bool unqueue = true)
	{
		if (unqueue)
			queue.RemoveAll(p => p.name == name);

		if (popups.Contains(name))
		{
			HidePopup(name, immediate);
			return;
		}
		if (currentPage != name)
			return;

		var restore = replacedPage;
		replacedPage = null;
		if (!string.IsNullOrEmpty(restore) && GetPage(restore) != null)
		{
			currentPage = string.Empty;
			Show(restore, false, null);
			SetPanels(name, false, immediate, GetPage(restore));
			return;
		}
		SetPanels(name, false, immediate);
		currentPage = string.Empty;
	}

	public void HidePage(string name, float delay)
	{
		StartCoroutine(HidePageAfter(name, delay));
	}

	IEnumerator HidePageAfter(string name, float delay)
	{
		yield return new WaitForSeconds(delay);
		HidePage(name);
	}

	public void HideCurrentPage()
	{
		if (replacedPage != null || history.Count > 0)
			ShowPreviousPage();
		else
			HidePage(currentPage);
	}

	public void ShowPreviousPage()
	{
		string previous = replacedPage;
		replacedPage = null;
		if (previous == null && history.Count > 0)
		{
			previous = history[history.Count - 1];
			history.RemoveAt(history.Count - 1);
		}
		if (string.IsNullOrEmpty(previous))
			return;

		var leaving = currentPage;
		currentPage = string.Empty;
		SetPanels(leaving, false, false, GetPage(previous));
		Show(previous, false, null);
	}

	public void ShowPopup(string name, bool instant = false)
	{
		if (!popups.Contains(name) && currentPage != name)
			popups.Add(name);
		SetPanels(name, true, instant);
	}

	public void HidePopup(string name, bool instant)
	{
		if (!popups.Remove(name))
		{
			HidePage(name, instant);
			return;
		}
		SetPanels(name, false, instant, GetPage(currentPage));
	}

	/// <summary>Shows or hides the panels of a page, keeping those that the page "keep" still shows.</summary>
	void SetPanels(string name, bool visible, bool instant, Page keep = null)
	{
		var page = GetPage(name);
		if (page == null)
			return;
		foreach (var panel in page.panels.Where(p => p && (visible || ((keep == null || !keep.panels.Contains(p)) && !IsInPopup(p)))))
			panel.SetVisible(visible, instant);
	}

	public void ShowMap(bool queued = true)
	{
		ShowPage(MapPage, queued, false);
	}

	/// <summary>Back from the pause page (or an in-level booster's) to the field with its pause button over it.</summary>
	public void UnPause()
	{
		ShowPage("Field");
		ShowPage("FieldPauseButton", false, true);
	}

	/// <summary>Forgets the page history, the queue, popups and temporary pages (on leaving a level).</summary>
	public void ResetUIAssistantState()
	{
		foreach (var name in popups.ToList())
			HidePopup(name, true);
		queue.Clear();
		history.Clear();
		replacedPage = null;
		AllowButtonClicks = true;
	}

	/// <summary>A task that shows the page when it starts and finishes once the page is no longer active.</summary>
	public SharedCore.Task ShowPageUntilInactiveTask(string name)
	{
		var task = new SharedCore.Task("UIAssistant[" + name + "]", (t, dt) => !isScreenActive(name), true, true);
		task.onStart += t => ShowPage(name);
		return task;
	}

	/// <summary>A yes/no dialog on the "Dialog" page.</summary>
	public void ShowDialog(string title, string message, Action<bool> callback)
	{
		OpenDialog(title, message, false, null, null, null, null, ok => callback(ok), null, null);
	}

	/// <summary>A dialog with two labelled text fields; the callback gets OK and both texts.</summary>
	public void ShowDialog(string title, Action<bool, string, string> callback, bool cancelable, string label1, string label2, string value1, string value2)
	{
		InputField input1 = null, input2 = null;
		OpenDialog(title, null, cancelable, label1, label2, value1, value2,
			ok => callback(ok, input1 ? input1.text : value1, input2 ? input2.text : value2),
			f => input1 = f, f => input2 = f);
	}

	void OpenDialog(string title, string message, bool cancelable, string label1, string label2, string value1, string value2,
		Action<bool> onClose, Action<InputField> got1, Action<InputField> got2)
	{
		var page = GetPage(DialogPage);
		SetText<Text>(page, "Title", title);
		SetText<Text>(page, "Message", message);
		SetText<Text>(page, "Label1", label1);
		SetText<Text>(page, "Label2", label2);
		var input1 = SetText<InputField>(page, "Input1", value1);
		var input2 = SetText<InputField>(page, "Input2", value2);
		if (got1 != null) got1(input1);
		if (got2 != null) got2(input2);
		var cancel = Child<Button>(page, "Cancel");
		if (cancel && got1 != null)
			cancel.gameObject.SetActive(cancelable);
		foreach (var answer in new[] { true, false })
		{
			var button = Child<Button>(page, answer ? "Ok" : "Cancel");
			if (!button)
				continue;
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
			{
				HidePopup(DialogPage, true);
				onClose(answer);
			});
		}
		ShowPopup(DialogPage, true);
	}

	static T Child<T>(Page page, string name) where T : Component
	{
		return page.panels.Where(p => p).SelectMany(p => p.GetComponentsInChildren<T>(true)).FirstOrDefault(c => c.name == name);
	}

	static T SetText<T>(Page page, string name, string text) where T : Component
	{
		var c = Child<T>(page, name);
		if (c)
		{
			c.gameObject.SetActive(text != null);
			if (c is Text) (c as Text).text = text;
			else if (c is InputField) (c as InputField).text = text;
		}
		return c;
	}

	/// <summary>A short message on the "Toast" page; replaceCurrent drops the toasts still waiting.</summary>
	public static void Toast(string text, bool replaceCurrent)
	{
		Toast(text, 2f, Color.white, Color.black, 14, replaceCurrent);
	}

	public static void Toast(string text, float duration, Color textColor, Color backgroundColor, int fontSize)
	{
		Toast(text, duration, textColor, backgroundColor, fontSize, false);
	}

	static void Toast(string text, float duration, Color textColor, Color backgroundColor, int fontSize, bool replaceCurrent)
	{
		var ui = Instance;
		if (!ui)
			return;
		Action show = () =>
		{
			var page = ui.GetPage(ToastPage);
			if (page == null)
				return;
			var label = SetText<Text>(page, "ToastText", text);
			if (label)
			{
				label.color = textColor;
				label.fontSize = fontSize;
			}
			var background = Child<Image>(page, "ToastBackground");
			if (background)
				background.color = backgroundColor;
			ui.SetPanels(ToastPage, true, true);
			ui.toastTimeLeft = duration;
		};
		if (replaceCurrent)
			ui.toasts.Clear();
		if (replaceCurrent || ui.toastTimeLeft <= 0)
			show();
		else
			ui.toasts.Enqueue(show);
	}
}

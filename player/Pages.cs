// The UI of the "Game" scene, in its plainest working form: UIAssistant with the pages the game shows by name, each a
// panel (CPanel or the page's own CPanel class) holding the labels and buttons its code and its player use; the
// buttons call what their inspector listeners call. Also the UI camera and the darkener the tutorials use.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static UIAssistant ui;
	static Transform canvas;
	static Camera uiCamera;

	public static GameObject Build()
	{
		var root = Make.Root("UI");
		ui = Make.Add<UIAssistant>(root);
		uiCamera = Make.Obj("UI_Camera", root.transform, typeof(Camera)).GetComponent<Camera>();
		canvas = Make.Obj("Canvas", root.transform, typeof(Canvas)).transform;
		Darkener(root.transform);

		var sessions = (Func<SessionAssistant>)(() => MonoService<SessionAssistant>.Instance);
		Panel<TitleScreen>("TitleScreen", p =>
		{
			Make.Text("Title", p, "Title");
			Make.Button("Play", p, p.GetComponent<TitleScreen>().OnPlayButtonClick);
		});
		Panel<LoadingScreen>(LoadingScreen.PageName, p => Make.Text("Text", p, "Loading"));
		Panel<MapScreen>(UIAssistant.MapPage, p => Make.Text("Title", p, "Map"));
		Panel<CPanel>("MapScreenTopBar", null);
		Panel<CPanel>("LevelSelectedPopup", p =>
		{
			var popup = Make.Add<LevelSelectedPopup>(p.gameObject);
			popup.Stars = new GameObject[3];
			popup.StarsUnfilled = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				popup.Stars[i] = Make.Obj("Star" + (i + 1), p);
				popup.StarsUnfilled[i] = Make.Obj("StarUnfilled" + (i + 1), p);
			}
			Make.Obj("Number", p, typeof(I2.Loc.Localize), typeof(LevelSelectedNumber)).GetComponent<I2.Loc.Localize>().Term = "Level";
			Make.Obj("Name", p, typeof(TextMeshProUGUI), typeof(LevelNameLabel));
			Make.Button("Play", p, popup.OnPlayButtonClick);
			Make.Button("Close", p, popup.PlayHide);
			Make.Button("Target", p, popup.ShowTargetModeDescription);
		});
		Panel<NotEnoughLives>(nameof(NotEnoughLives), p =>
		{
			Make.Text("Title", p, "Not enough lives");
			Make.Button("Close", p, () => ui.ShowMap(false));
		});

		// The level's screens: the field's HUD stays on through FieldEmpty, Field and FieldPauseButton.
		var hud = Panel<CPanel>("Field", p => Make.Obj("Score", p, typeof(TextMeshProUGUI), typeof(ScoreCounter)));
		ui.pages.Add(new UIAssistant.Page { name = "FieldEmpty" });
		ui.pages.Add(new UIAssistant.Page { name = "FieldPauseButton", panels = { hud, Panel<CPanel>("PauseButton", p => Make.Button("Pause", p, () => ui.ShowPage("Pause"))) } });
		Panel<CPanel>("Pause", p =>
		{
			Make.Button("Resume", p, ui.UnPause);
			// Quitting a factory challenge's level loses the challenge's progress, once confirmed.
			Make.Button("Quit", p, () =>
			{
				if (RegionsAssistant.Instance is ChallengeRegionsAssistant)
					ui.ShowPage("FactoryChallengeConfirmReset");
				else
					sessions().Quit();
			});
		});
		Panel<CPanel>(nameof(LevelStartDescription), p => Make.Button("Go", p, Make.Add<LevelStartDescription>(p.gameObject).OnGoButtonClick));
		Panel<CPanel>("TargetIsReached", p => Make.Text("Title", p, "Target reached"));
		Panel<CPanel>("YouWin", p =>
		{
			Make.Text("Title", p, "You win");
			Make.Button("Continue", p, () => sessions().Quit());
		});
		Panel<CPanel>("YouLose", p =>
		{
			Make.Text("Title", p, "You lose");
			Make.Button("Retry", p, () => sessions().RestartLevel());
			Make.Button("Close", p, () => sessions().Quit());
		});

		// Pages any screen may bring up.
		Panel<CPanel>("QuitGame", p =>
		{
			Make.Button("Yes", p, () => MonoService<Game>.Instance.QuitGame());
			Make.Button("No", p, ui.ShowPreviousPage);
		});
		Panel<CPanel>(UIAssistant.DialogPage, p =>
		{
			foreach (var name in new[] { "Title", "Message", "Label1", "Label2" })
				Make.Text(name, p, "");
			Make.Obj("Input1", p, typeof(InputField));
			Make.Obj("Input2", p, typeof(InputField));
			Make.Obj("Ok", p, typeof(Button));
			Make.Obj("Cancel", p, typeof(Button));
		});
		Panel<CPanel>(UIAssistant.ToastPage, p =>
		{
			Make.Obj("ToastBackground", p, typeof(Image));
			Make.Text("ToastText", p, "");
		});
		foreach (var name in new[] { "ConnectingPopup", "NoConnectionPopup" })
			Panel<CPanel>(name, p => Make.Button("Close", p, ui.HideCurrentPage));

		// The shop: a button buying the one pack, and the popups telling how a purchase ended.
		Panel<StoreScreen>("Store", p =>
		{
			Make.Add<StorePurchaserIAP>(Make.Obj("Gold", p, typeof(Button))).sku = Prefabs.GoldPack;
			Make.Button("Close", p, p.GetComponent<StoreScreen>().CloseScreen);
		});
		foreach (var name in new[] { "PurchaseSuccess", "PurchaseCanceled" })
			Panel<CPanel>(name, p =>
			{
				var popup = Make.Add<GenericStorePopup>(p.gameObject);
				Make.Button("Close", p, () => popup.OnCloseStorePopup(name));
			});

		// The pages of each area, one file each (Pages.<Area>.cs).
		ShellPages();
		CloudPages();
		LevelPages();
		PiecesPages();
		MapPages();
		EventsPages();
		SocialPages();
		return root;
	}

	static partial void ShellPages();
	static partial void CloudPages();
	static partial void LevelPages();
	static partial void PiecesPages();
	static partial void MapPages();
	static partial void EventsPages();
	static partial void SocialPages();

	/// <summary>A page of one panel of that class, named after the page and hidden until shown.</summary>
	static CPanel Panel<T>(string page, Action<Transform> fill) where T : CPanel
	{
		var go = Make.Obj(page, canvas);
		go.SetActive(false);
		var panel = Make.Add<T>(go);
		if (fill != null)
			fill(go.transform);
		ui.pages.Add(new UIAssistant.Page { name = page, panels = { panel } });
		return panel;
	}

	/// <summary>
	/// The darkener the tutorials dim the screen with: its camera, roots and pointing arrow; its dark background, and the
	/// clear one that blocks input on its own (a finger on either touches nothing under it: player/Script.cs).
	/// </summary>
	static void Darkener(Transform parent)
	{
		var darkener = Make.Add<global::Darkener>(Make.Obj("Darkener", parent));
		darkener.DarkenerRootObject = Make.Obj("DarkenerRoot", darkener.transform);
		darkener.DarkenerBackgroundObject = Make.Obj("DarkenerBackground", darkener.DarkenerRootObject.transform);
		darkener.ClearBackgroundObject = Make.Obj("ClearBackground", darkener.transform);
		darkener.myCam = Make.Obj("UI_CameraDark", darkener.transform, typeof(Camera)).GetComponent<Camera>();
		darkener.UI_camera = uiCamera;
		darkener.UI = darkener.transform;
		darkener.Ui_Parent = darkener.transform;
		var arrow = Make.Obj("TutorialArrow", darkener.transform);
		darkener.tutorialArrow = arrow.AddComponent<RectTransform>();
		darkener.tutorialArrowAnimator = Make.Add<Animator>(arrow);
		darkener.tutorialOffset = Make.Obj("TutorialOffset", arrow.transform);
	}
}

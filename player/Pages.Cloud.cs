// The cloud save's pages: the save-conflict popup (this device's save and the cloud's, each a row to pick, and Choose),
// the popup telling that a save was restored from another identity, and the update popup (Update: the store's page;
// Later, when the update is not forced) with its listener, which wakes with the title screen (BackendService waits for
// it before it asks).
using UnityEngine;

static partial class Pages
{
	static partial void CloudPages()
	{
		Panel<CPanel>(nameof(SaveConflictPopup), p =>
		{
			var popup = Make.Add<SaveConflictPopup>(p.gameObject);
			popup.CurrentSave = SaveRow("CurrentSave", p);
			popup.PreviousSave = SaveRow("PreviousSave", p);
			Make.Button("Choose", p, popup.OnChooseFile);
		});
		var restore = ScreenNames.RestoreSavePopup.ToString();
		Panel<CPanel>(restore, p =>
		{
			Make.Text("Title", p, "Your progress was restored");
			Make.Button("Ok", p, () => ui.HidePopup(restore, false));
		});
		var update = Make.Add<UpdateGameVersionPopup>(Make.Obj(nameof(UpdateGameVersionPopup), ui.GetPage("TitleScreen").panels[0].transform));
		Panel<CPanel>(nameof(UpdateGameVersionPopup), p =>
		{
			Make.Text("Title", p, "A new version is available");
			Make.Button("Update", p, update.OnUpdateClick);
			update.Later = Make.Button("Later", p, update.OnLaterClick).gameObject;
		});
	}

	/// <summary>A save's row: its date, level and stars (labels of the popup's statics) and the check its button sets.</summary>
	static SaveConflictFileUI SaveRow(string name, Transform popup)
	{
		var row = Make.Add<SaveConflictFileUI>(Make.Obj(name, popup));
		foreach (var field in new[] { "Date", "Levels", "Cherries" })
			Make.Add<ItemCounter>(Make.Text(field, row.transform, "").gameObject).item = "SaveConflictPopup." + name + "_" + field;
		row.check = Make.Obj("Check", row.transform);
		row.check.SetActive(false);
		Make.Button("Select", row.transform, () =>
		{
			foreach (var other in popup.GetComponentsInChildren<SaveConflictFileUI>(true))
				other.check.SetActive(other == row);
		});
		return row;
	}
}

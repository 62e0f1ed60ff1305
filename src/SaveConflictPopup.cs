/*
 * Lets the player pick between two save files. The static Show remembers the page to return to,
 * using Map3D instead of TitleScreen, then opens the popup and broadcasts the files. The enabled
 * popup receives them in Init, which splits each file's comma-separated summary into date, levels
 * and cherries and stores them in static strings for the current and previous slots. OnChooseFile
 * broadcasts the key of whichever slot's check mark is active and returns to the remembered page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SharedCore;

public class SaveConflictFileUI : MonoBehaviour 
{
    public Button btn;
    public Text cherries;
    public Text level;
    public Text date;
    public GameObject check;

    [HideInInspector]
    public string fileKey;
}


public class SaveConflictPopup : MonoBehaviour 
{
    public const string SaveConflictResolutionEvent = "SaveConflict_FileChosen";

    public SaveConflictFileUI CurrentSave;
    public SaveConflictFileUI PreviousSave;
    
    /// <summary>
    /// Static so that the static Show can record the page before any popup instance receives the
    /// files.
    /// </summary>
    static string _currentPage;

    public static string PreviousSave_Date = string.Empty;
    public static string PreviousSave_Levels = string.Empty;
    public static string PreviousSave_Cherries = string.Empty;

    public static string CurrentSave_Date = string.Empty;
    public static string CurrentSave_Levels = string.Empty;
    public static string CurrentSave_Cherries = string.Empty;


    void OnEnable()
    {
        // Init is reached only through this listener, so the popup receives the files only while
        // enabled.
        Messenger.AddListener<Dictionary<string, string>, string>("ShowSaveConflictPopup", Init);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<Dictionary<string, string>, string>("ShowSaveConflictPopup", Init);
    }


    public static void Show(Dictionary<string, string> files, string currentFileKey)
    {
        var page = MonoService<UIAssistant>.Instance.GetCurrentPage();
        _currentPage = (page != "TitleScreen") ? page : "Map3D";
        // The page is opened before broadcasting, because the broadcast reaches Init only through
        // the listener added in OnEnable.
        MonoService<UIAssistant>.Instance.ShowPage("SaveConflictPopup", true, false);

        Messenger.Broadcast("ShowSaveConflictPopup", files, currentFileKey);
    }

    public void Init(Dictionary<string, string> files, string currentFileKey)
    {
        // With no files or no current key, nothing is shown and the remembered page comes back.
        if (files.Count < 1 || string.IsNullOrEmpty(currentFileKey)) 
        {
            MonoService<UIAssistant>.Instance.ShowPage(_currentPage, true, false);
            return;
        }

        CurrentSave.check.SetActive(false);
        PreviousSave.check.SetActive(false);

        foreach (var file in files)
        {
            // The file whose key matches fills the current slot and any other file fills the
            // previous slot; with more than two files, the last non-matching one wins.
            bool current = (file.Key == currentFileKey);

            var fileUI = current ? CurrentSave : PreviousSave;

            int j = 0;

            var data = file.Value.Split(',');

            foreach (var d in data)
            {
                // Each field is kept from its first digit onward; for example, "Level 12" gives
                // "12", and a field with no digit gives an empty string.
                var numInd = d.IndexOfAny("0123456789".ToCharArray());
                var value = (numInd >= 0) ? d.Substring(numInd, d.Length - numInd) : string.Empty;

                // The first field is stored whole as the date. The second gives the levels, the
                // third the cherries, and any later fields are ignored because of the break.
                if (j == 0)
                {
                    if (current) CurrentSave_Date = d;
                    else PreviousSave_Date = d;
                }
                else if (j == 1)
                {
                    if (current) CurrentSave_Levels = value;
                    else PreviousSave_Levels = value;
                }
                else
                {
                    if (current) CurrentSave_Cherries = value;
                    else PreviousSave_Cherries = value;
                    break;
                }

                j++;
            }

            fileUI.fileKey = file.Key;
        }

        ItemCounter.RefreshAll();
    }

    void HandleFileChosen (string key)
    {
        Messenger.Broadcast(SaveConflictResolutionEvent, key);

        gameObject.SetActive(false);
        MonoService<UIAssistant>.Instance.ShowPage(_currentPage, true, false);
    }


    //----------------------------------------------------------------
    //	BUTTON EVENTS
    //	------------------------------------------------------------
    public void OnChooseFile ()
    {
        // Init clears both check marks, so nothing happens until one becomes active; the current
        // slot wins if both are.
        if (CurrentSave.check.activeInHierarchy) HandleFileChosen(CurrentSave.fileKey);
        else if (PreviousSave.check.activeInHierarchy) HandleFileChosen(PreviousSave.fileKey);
        else { /* no choice selected */ }
    }
}

/*
 * Runs an in-game level editor on a canvas for the board of the current session. It edits the
 * board's scenario lists, switches, adds and deletes boards, saves the level to disk and can
 * upload it to Dropbox. Board clicks arrive through Messenger and reach SlotSelected. There the
 * current BrushMode either changes a slot property or paints the selected chip, block or under
 * brush into the saved board.SrcData, often also into the live board.Data. EditMode moves between
 * editing and playing: leaving edit mode saves through DefaultSave and restarts the level, and
 * every switch rebuilds board.Data from SrcData. Category buttons made in OnEnable fill the icons
 * bar; each icon sets one brush and opens a context panel chosen from ContextItems, which edits
 * the shared blockData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;
using SRF;
using Newtonsoft.Json;
using DG.Tweening;

using UnityEngine.EventSystems;

/// <summary>
/// One service instance is reached through MonoService&lt;ToolsMenu&gt;; the editor is shown or
/// hidden through the Canvas in Enabled, while the object itself is switched off only in production
/// builds.
/// </summary>
[Prefab("EditorCanvas")]
public class ToolsMenu : MonoService<ToolsMenu>
{
    /// <summary>
    /// The DropSlot brush raises a slot's DropMultiplier by one per click and wraps past this
    /// value, so 3 becomes 4 and then resets to 0.
    /// </summary>
    private const int MAX_DROP_MULTIPLIER_VALUE = 3;
    /// <summary>
    /// The CustomProp brush cycles 0..3 the same way; the value also indexes SlotSprites in
    /// UpdateSlotIcons, so the array needs at least that many entries.
    /// </summary>
    private const int MAX_CUSTOM_PROPERTY_VALUE = 3;
    private const int MAX_BLOCK_LEVEL_CLICK_VALUE = 6;

    /// <summary>
    /// Looked up by a cell's GeneratorId and CustomProp, and at index 11 for cells with no
    /// generator; the serialized inspector array replaces this initial length.
    /// </summary>
    [SerializeField]
	public Sprite[] SlotSprites = new Sprite[6];

    /// <summary>
    /// TutorialNodePrefab is instantiated under TutorialContent once per scenario entry; the other
    /// Tutorial prefabs are not read by this class itself.
    /// </summary>
    public GameObject TutorialNodePrefab;
    public GameObject TutorialInputFieldPrefab;
    public GameObject TutorialDropDownPrefab;
    public GameObject TutorialInt2Prefab;
    public GameObject TutorialTogglePrefab;
    public Transform TutorialContent;

    /// <summary>
    /// Working copy of the scenario list being edited. It is deep-copied in from board data and
    /// written back only by SaveTutorial, so deleting or reordering nodes changes nothing on the
    /// board until then.
    /// </summary>
    public List<ScenarioData> activeTutorialList;

    /// <summary>
    /// Options are built once from the ScenarioData subclasses, in the order of actionTypes, and
    /// the selected index picks the type in AddTutorialNode, so both must keep the same order.
    /// </summary>
    public Dropdown ActionTypesDropdown;
    public Image TrashIcon;
    public Toggle selectToggle;

    /// <summary>
    /// Option 0 is the "Select" placeholder and the keys of Level.TaggedScenarios follow it, so
    /// option i+1 is key i.
    /// </summary>
    public Dropdown TaggedTutorialsDropdown;
    public InputField SelectedTaggedTutorial;
    public GameObject TaggedTutorialDeleteButton;

    /// <summary>
    /// Filled lazily on the first DisplayTutorialEditor call; AddTutorialNode needs it to be
    /// non-null.
    /// </summary>
    Type[] actionTypes;
    /// <summary>
    /// Written only by SetTrashActive; OnDelete refuses to remove a board while it is false.
    /// </summary>
    bool canDeleteBoard = false;

    /// <summary>
    /// Invoked after a block brush has created or updated a block, with that block.
    /// </summary>
    public Action<IBlock> OnBlockPaint;
    public Action<Chip> OnChipPaint;

    /// <summary>
    /// Settings for the next block painted and the object the context panel edits. Its Level is
    /// raised to at least 1 and its Id set to the brush name before painting; LoadContextFor can
    /// replace it with an existing block's data.
    /// </summary>
    public BoardData.BlockData blockData = new BoardData.BlockData();
    /// <summary>
    /// Settings for the next under painted; Level is raised to at least 1 and Id set to the brush
    /// name before use.
    /// </summary>
    public BoardData.UnderData underData = new BoardData.UnderData();

    public bool FilterTargetList = true;

    /// <summary>
    /// Empty means the board's own ScenarioData is being edited; otherwise it is the key in
    /// Level.TaggedScenarios that SaveTutorial writes to.
    /// </summary>
    string activeTaggedScenario = string.Empty;

    /// <summary>
    /// Maps a brush name to its context panel prefab; LoadContextFor takes the first entry whose
    /// brushName equals the name exactly.
    /// </summary>
    public List<ContextItem> ContextItems = new List<ContextItem>();

    public static bool IsEditorEnabled = false;

    /// <summary>
    /// Reads and sets the enabled flag of the Canvas on this object; with no Canvas the getter
    /// gives false and the setter does nothing.
    /// </summary>
    public bool Enabled
	{
		get 
		{
			if(!this.GetComponent<Canvas>()){return false;}
			return this.GetComponent<Canvas>().enabled;
		}
		set
		{
            if(!this.GetComponent<Canvas>()){return;}
			this.gameObject.GetComponent<Canvas>().enabled = value;
		}
	}
    #region Tutorial Editor
    /// <summary>
    /// Rebuilds the scenario editor for the current board and drops any tagged selection, so a
    /// later SaveTutorial writes to the board's own list. Without a session board it logs an error
    /// and does nothing.
    /// </summary>
    public void DisplayTutorialEditor()
    {
          if (!board)
          {
              Debug.LogError("Board=null, Cannot open Tools Menu. Open a gameplay level with a board!");
          return;
          }
		
		SelectedTaggedTutorial.text = string.Empty;
		activeTaggedScenario = string.Empty;
		TaggedTutorialDeleteButton.SetActive(false);
		
          // Creates an empty list so the deep copy and later saves always have a list to work on.
          if (board.Data.ScenarioData == null)
          {
              board.Data.ScenarioData = new List<ScenarioData>();
          }

          activeTutorialList = board.Data.ScenarioData.DeepCopy();

          if (actionTypes == null)
          {
              actionTypes = ExtensionMethods.DerivedTypes<ScenarioData>(false, false);
			  // Labels are full type names with every "Data" removed, so a type named WaitData
			  // would show as Wait.
			  List<string> s = actionTypes.Select(item => item.ToString().Replace("Data", string.Empty)).ToList();
			  ActionTypesDropdown.ClearOptions();
              ActionTypesDropdown.AddOptions(s);
          }
          
          PopulateTagDropDown();
          
          // Old nodes are removed first so the child order of TutorialContent matches indexes in
          // activeTutorialList, which the up and down handlers rely on.
          TutorialContent.Clear();
          foreach (var item in activeTutorialList)
          {
              InitializeTutorialNode(item);
          }

          // Refreshes the trash icon because the board or its level may have changed since the
          // last call.
          SetTrashActive();
    }

    /// <summary>
    /// Creates the tag dictionary when missing, then lists "Select" followed by every tag key and
    /// resets the selection to the placeholder.
    /// </summary>
    private void PopulateTagDropDown()
    {
        if (board.Data.Level.TaggedScenarios == null)
        {
             board.Data.Level.TaggedScenarios = new Dictionary<string, List<ScenarioData>>();
        }
        List<string> s = board.Data.Level.TaggedScenarios.Select(item => item.Key).ToList();
        TaggedTutorialsDropdown.ClearOptions();
        TaggedTutorialsDropdown.AddOptions(new List<string>(){"Select"});
        TaggedTutorialsDropdown.AddOptions(s);
        TaggedTutorialsDropdown.value = 0;
    }

	/// <summary>
	/// Opens the tag typed in SelectedTaggedTutorial, or starts a new empty one; an empty field is
	/// ignored. Loaded lists are deep copies, so nothing changes in the level until SaveTutorial.
	/// </summary>
	public void SelectOrCreateTaggedTutorial()
	{
		if( SelectedTaggedTutorial.text == string.Empty){return;}
		activeTaggedScenario = SelectedTaggedTutorial.text;

		if (board.Data.Level.TaggedScenarios == null)
		{
			 board.Data.Level.TaggedScenarios = new Dictionary<string, List<ScenarioData>>();
		}
		
		activeTutorialList = new List<ScenarioData>();
		if(board.Data.Level.TaggedScenarios.ContainsKey(activeTaggedScenario))
		{
			activeTutorialList = board.Data.Level.TaggedScenarios[activeTaggedScenario].DeepCopy();
		}
		else
		{
			// A new name is added to the dropdown at once, but its dictionary entry appears only
			// when SaveTutorial writes it.
			TaggedTutorialsDropdown.AddOptions(new List<string>(){activeTaggedScenario});	
		}
	
		TutorialContent.Clear();
		foreach (var item in activeTutorialList)
		{
		    InitializeTutorialNode(item);
		}
		
		// The delete button is shown only while a tag is active; DisplayTutorialEditor hides it
		// again.
		TaggedTutorialDeleteButton.SetActive(true);
	}
	
	/// <summary>
	/// Copies the chosen option's text into the input field; with option 0 selected the field
	/// receives the placeholder text "Select".
	/// </summary>
	public void SetTaggedTutorialTextFromDropdown()
	{
		SelectedTaggedTutorial.text = TaggedTutorialsDropdown.options[TaggedTutorialsDropdown.value].text;
	}
	
	/// <summary>
	/// Removes the active tag, which does nothing if it was never saved, and then reloads the
	/// board's own list through DisplayTutorialEditor, clearing the tag state.
	/// </summary>
	public void DeleteTaggedTutorial()
	{
		board.Data.Level.TaggedScenarios.Remove(activeTaggedScenario);
		DisplayTutorialEditor();
	}
    
    /// <summary>
    /// Deleting is allowed only when the Game service enables board deletion and the level holds
    /// more than one board; the icon turns white when allowed and gray otherwise.
    /// </summary>
    private void SetTrashActive()
    {
		if (MonoService<Game>.Instance.ToolDeleteBoardEnabled && board.SrcData.Level.Boards.Count > 1)
		{
		    TrashIcon.color = UnityEngine.Color.white;
            canDeleteBoard = true;
		}
		else
		{
		    TrashIcon.color = UnityEngine.Color.gray;
            canDeleteBoard = false;
		}
    }

    /// <summary>
    /// Without a tag, separate deep copies go to the live Data and the saved SrcData, so later
    /// edits to the working list or to either copy do not leak into the others. With a tag, only
    /// the dictionary entry for that key is replaced.
    /// </summary>
    public void SaveTutorial()
    {
		if(activeTaggedScenario == string.Empty)
		{
			board.Data.ScenarioData = activeTutorialList.DeepCopy();
			board.SrcData.ScenarioData = activeTutorialList.DeepCopy();
		}
		else
		{
			board.Data.Level.TaggedScenarios[activeTaggedScenario] = activeTutorialList.DeepCopy();
		}

    }

    /// <summary>
    /// Instantiates one editor node for a scenario entry and wires its buttons with closures over
    /// that entry and node; the node then builds its own fields.
    /// </summary>
    private void InitializeTutorialNode(ScenarioData node)
    {
        TutorialNode tutorialNode = TutorialContent.LoadFromPrefab(TutorialNodePrefab).GetComponent<TutorialNode>();

        tutorialNode.delete.onClick.AddListener(() =>
        {
            // Removes the captured entry by reference from the working list and destroys its node,
            // keeping list and children aligned.
            activeTutorialList.Remove(node);
            Destroy(tutorialNode.gameObject);
        });

        tutorialNode.down.onClick.AddListener(() =>
        {
            var oldIndex = tutorialNode.transform.GetSiblingIndex();
            // The list swap uses the sibling index before and after the move; for example, a node
            // at index 2 moved down ends at 3, and list items 2 and 3 swap.
            tutorialNode.transform.SetSiblingIndex(tutorialNode.transform.GetSiblingIndex() + 1);
            var currentIndex = tutorialNode.transform.GetSiblingIndex();

            activeTutorialList.Swap(oldIndex, currentIndex);
        });

        tutorialNode.up.onClick.AddListener(() =>
        {
            var oldIndex = tutorialNode.transform.GetSiblingIndex();
            tutorialNode.transform.SetSiblingIndex(tutorialNode.transform.GetSiblingIndex() - 1);
            var currentIndex = tutorialNode.transform.GetSiblingIndex();

            activeTutorialList.Swap(oldIndex, currentIndex);
        });

        // The entry sets up its own editor fields in the node and receives this menu for that
        // work.
        node.SetupToolsEditorPanel(tutorialNode, this);
    }

    public void AddTutorialNode()
    {
        // Creates an instance of the type selected in ActionTypesDropdown; it needs actionTypes to
        // be built already, which DisplayTutorialEditor does.
        ScenarioData lvlAction = Activator.CreateInstance(actionTypes[ActionTypesDropdown.value]) as ScenarioData;

        activeTutorialList.Add(lvlAction);

        InitializeTutorialNode(lvlAction);
    }

    #endregion
    #region Edit Methods
    /// <summary>
    /// True only while the canvas is shown and the PlayMode toggle is off; SlotSelected and
    /// ClearSlot do nothing otherwise.
    /// </summary>
    public bool EditingMode
    {
        get
        {
            return Enabled && !PlayMode.isOn;
        }
    }

    public GameObject CategoriesBar;
    public GameObject CategoryButton;
    public GameObject IconPrefab;
    public GameObject IconsBar;
    public GameObject ContextContainer;
	public GameObject PreviousButton;
	public GameObject NextButton;
    public GameObject LevelSettingsDialog;
	
    public Toggle PlayMode;
	public Slider timeSlider;

	/// <summary>
	/// Current brushes. The icon handlers set one of the three and clear the other two, and
	/// SetBrushMode clears all of them.
	/// </summary>
	public Under _underBrush;
	public IBlock _blockBrush;
	/// <summary>
	/// Source slot picked by the first Teleport click; it stays null between pairs and is reset
	/// whenever the brush mode changes.
	/// </summary>
	public Slot _teleportSlot;
	
	Chip _chipBrush;

    /// <summary>
    /// Placement paints with the current chip, block or under brush; every other mode changes one
    /// slot property per click.
    /// </summary>
    enum BrushMode
    {
        Spawner,
        GenGroup,
        Gravity,
        Slots,
		Placement,
		DropSlot,
		CustomProp,
		Teleport,
		ShuffleToggle
    }

    BrushMode _mode = BrushMode.Placement;
    /// <summary>
    /// Set by CreateLevel and OnDelete so that DefaultSave goes through the SaveTo naming dialog;
    /// the second Save overload clears it.
    /// </summary>
    bool _needToSave = false;

    /// <summary>
    /// Board of the current session, or null with no session; most members below read board.Data or
    /// board.SrcData without checking.
    /// </summary>
    public Board board
    {
        get
        {
            return SessionAssistant.Instance.CurrentSession != null ? SessionAssistant.Instance.CurrentSession.Board : null;
        }
    }
    List<Chip> _chipTypes;
	/// <summary>
	/// Index of board.SrcData in Level.Boards. ShiftBoard recomputes it, ResetBoard sets it, and
	/// OnLoad and OnDelete use it.
	/// </summary>
	int boardIndex = 0;
	/// <summary>
	/// Keeps Save from logging the missing-parent error during the save that follows a board
	/// deletion; reLoadBoard and LoadBoardRoutine clear it.
	/// </summary>
	bool deleteSave = false;
	
	bool IgnoreToggle = false;
	/// <summary>
	/// Raised around the code's own assignment of PlayMode.isOn, so that OnTogglePlay returns at
	/// once if it runs during that assignment instead of switching modes again.
	/// </summary>
	bool InEditModeSet = false;
	[HideInInspector]
	public bool selectBlockMode = false;
	/// <summary>
	/// True while OnEnable runs, so the EditMode call there neither saves nor restarts the level.
	/// </summary>
	private bool enabling = false;
	/// <summary>
	/// Makes isEditingBlock report true while a context panel is loaded for a block that is about
	/// to be painted.
	/// </summary>
	private bool temporaryEditFlag;
	/// <summary>
	/// Slot whose block the open context panel edits; it is cleared each time the panel is closed
	/// or reloaded.
	/// </summary>
	Slot editingContextSlot;

	public void ToggleEditor(bool forceShow)
    {
	    // A true forceShow always shows the canvas; otherwise the canvas is toggled.
	    Enabled = !Enabled || forceShow;
    }

	/// <summary>
	/// Makes board ix of the level current; ix must be a valid index. Data is a serialized deep
	/// clone of SrcData, so changes made during play stay off the saved board.
	/// </summary>
	public void ResetBoard( int ix )
	{
		boardIndex = ix;
		board.SrcData = board.SrcData.Level.Boards[boardIndex];
		board.Data = board.SrcData.SerializedDeepClone();

		board.Refresh(true);
		SessionAssistant.Instance.CurrentSession.CurrentLevelView.SetBoardPosition(board);
        SessionAssistant.Instance.CurrentSession.CurrentLevelView.CenterCameraOnBoardPosition(false);
	}

	/// <summary>
	/// Moves one board left or right. IndexOf gives -1 if SrcData is not in the list, and moving
	/// right from there reaches board 0. Past the end a dialog offers AddBoard, and clamping keeps
	/// the current board meanwhile: with 3 boards at index 2, moving right gives 3, clamped to 2,
	/// so no reset happens.
	/// </summary>
	public void ShiftBoard( bool right )
	{
		boardIndex = board.SrcData.Level.Boards.IndexOf(board.SrcData);

		int newIndex = boardIndex + (right ? 1 : -1);
        if (newIndex >= board.SrcData.Level.Boards.Count)
        {
            UIAssistant.Instance.ShowDialog("No more boards.", "Should I add one?", result =>
            {
                if (result) AddBoard();
            });
        }
        newIndex = Mathf.Clamp(newIndex, 0, board.SrcData.Level.Boards.Count - 1);

        Debug.LogWarning("ShiftBoard. num boards=" + board.SrcData.Level.Boards.Count +
            "    boardIndex=" + boardIndex +
            "    newIndex=" + newIndex );

        if (newIndex != boardIndex)
        {
            ResetBoard(newIndex);
        }

		// Rebuilds the scenario editor for whichever board is now shown, even when the index did
		// not change.
		DisplayTutorialEditor();
		SetTrashActive();
	}

    /// <summary>
    /// Appends a 9x9 board whose row-0 cells are generators of group 0, then steps right; that
    /// reaches the new board only if the current board was the last one.
    /// </summary>
    public void AddBoard()
    {
        var data = new BoardData(true)
        {
            Width = 9,
            Height = 9
        };
        for(var x = 0; x < data.Width; ++x)
        {
            data[x, 0].GeneratorId = 0;
            data[x, 0].IsGenerator = true;
        }
        board.SrcData.Level.Boards.Add(data);
        board.SrcData.Level.InitializeBoards();
        ShiftBoard(true);
		SetTrashActive();
    }

    /// <summary>
    /// Reloads the level file at Level.Path and takes the board at boardIndex, so unsaved SrcData
    /// changes are lost; boardIndex must be valid in the file on disk.
    /// </summary>
    public void OnLoad()
    {
        SharedCore.Messenger.Broadcast("ToolsMenuRefresh");
		board.SrcData = LevelData.Load(board.SrcData.Level.Path).Boards[boardIndex];
		board.Data = board.SrcData.SerializedDeepClone();
		
		board.Refresh(true);
		SetTrashActive();
    }

	public void OnTrash()
	{
		OnDelete();
	}

	/// <summary>
	/// Removes the board at boardIndex, makes board 0 current and saves with the naming dialog,
	/// because _needToSave is set. reLoadBoard then starts board 0 once the save completes.
	/// boardIndex must match the shown board, which ShiftBoard and ResetBoard keep up to date.
	/// </summary>
	public void OnDelete()
	{
		// Recomputes canDeleteBoard first, so the check below sees the current board count.
		SetTrashActive();
		
		if(!MonoService<Game>.Instance.ToolDeleteBoardEnabled)
		{
			Debug.LogWarning("Tool Delete Board Disabled, /nEnable in Game Scene,/n on Scripts->ObviLiaInit GameObject");
			return;
		}
		
		if(canDeleteBoard)
		{
			if(board.SrcData.Level.Boards.Count > 1)
			{
				LevelData level = board.SrcData.Level;			
				level.Boards.RemoveAt(boardIndex);
				boardIndex = 0;
				board.SrcData = level.Boards[boardIndex];
				board.Data = board.SrcData.SerializedDeepClone();
				Debug.LogWarning("'Deleted current Board' Saving...!");

				// deleteSave silences the copy-without-parent error in Save after a board is
				// removed. _needToSave routes the save through the naming dialog.
				deleteSave = true;
				_needToSave = true;
				DefaultSave(true, reLoadBoard );
			}
			else
			{
				Debug.LogWarning("Must have >1 board, to delete a board!");
			}
		}
		else
		{
			Debug.LogWarning("Must be in multiboard level, to delete a board!");
		}
	}
	
	/// <summary>
	/// Starts loading the current live board data in a coroutine; deleteSave is cleared here and
	/// again when that coroutine finishes.
	/// </summary>
	private void reLoadBoard()
	{
		StartCoroutine(LoadBoardRoutine(board.Data));
		deleteSave = false;
	}
	
	/// <summary>
	/// A pending _needToSave asks for a name and location through SaveTo; otherwise the level is
	/// written to its default location.
	/// </summary>
	public void DefaultSave( bool dropBox, System.Action callback = null )
	{
		if (_needToSave)
		{
			SaveTo(dropBox, callback);
		}
		else
		{
			Save(dropBox, callback);
		}
	}

    /// <summary>
    /// Builds the default folder from the level path. Backslashes become forward slashes first, so
    /// the marker search and the split below also work on Windows paths.
    /// </summary>
    protected void Save(bool dropBox, System.Action callback = null)
    {
        SharedCore.Messenger.Broadcast("ToolsMenuRefresh");
        var srcBoardPath = board.SrcData.Level.Path.Replace("\\", "/");
        var relativePath = PathAssistant.GetDefaultSaveFolder(srcBoardPath);
		// IndexOf > 0 needs the marker past the first character. The folder keeps only what
		// follows the last "ObviLia/levels"; for example, "x/ObviLia/levels/w1" becomes "/w1".
		if(srcBoardPath.IndexOf("ObviLia") > 0)
		{
			var split1 = relativePath.Split(new string[1] {"ObviLia/levels"}, System.StringSplitOptions.RemoveEmptyEntries);
         	if (split1.Length > 0)
            {
                relativePath = split1[split1.Length - 1];
            }
		}
		else
		{
			// When the folder contains a doubled "levels/levels", the first six characters are
			// dropped wherever the doubling sits; for example, "levels/levels/w1" becomes
			// "/levels/w1".
			if(relativePath.IndexOf("levels/levels") >= 0)
			{
				relativePath = relativePath.Remove (0, "levels".Length);
			}
		}
		
        Save(srcBoardPath, relativePath, PathAssistant.GetSaveFileName(srcBoardPath), dropBox, callback);
    }

    /// <summary>
    /// Writes the whole level, with all its boards, as version 3 to relativePath and name, and
    /// remembers the path in the "toolSavePath" PlayerPref. The callback runs right after the
    /// upload has only been started, so it can run before Dropbox answers.
    /// </summary>
    protected void Save(string boardPath, string relativePath, string name, bool dropBox,  System.Action callback = null)
    {
        var path = PathAssistant.GetSavePath(relativePath, name);
        board.SrcData.Level.Version = 3;
        board.SrcData.Level.Save(path);
        PlayerPrefs.SetString("toolSavePath", path);
		
		// A SrcData that no longer belongs to its level's board list is not part of what
		// Level.Save writes, so its cell changes are missing from the file.
		if(!board.SrcData.Level.Boards.Contains(board.SrcData) && !deleteSave)
		{
			Log.Error("You saved a copy without parent\n No changes applied to cells");
		}

        if (dropBox)
        {
            DropboxUpload(path);
        }
        else
        {
            UIAssistant.Toast("Board saved to " + PathAssistant.GetPathForDialog(path), 3.0f, Color.white, Color.black, 12);
        }
        _needToSave = false;
        if (callback != null) callback();
    }

    public void OnSave(bool dropBox)
    {
        DefaultSave(dropBox);
    }

    /// <summary>
    /// Always asks for a name and location, whatever _needToSave says.
    /// </summary>
    public void OnSaveAs(bool dropBox)
    {
        Debug.LogWarning (" 'Save As' Save file to new location (if you want)");
        SaveTo(dropBox);
    }

    /// <summary>
    /// Shows a dialog pre-filled with the default file name and folder. On OK it saves there and
    /// then points Level.Path and Name at the new file, so later default saves go there. If
    /// cancelled, nothing is saved, the callback never runs and _needToSave stays set.
    /// </summary>
    protected void SaveTo(bool dropBox, System.Action callback = null)
    {
        SharedCore.Messenger.Broadcast("ToolsMenuRefresh");
        var boardPath = board.SrcData.Level.Path.Replace("\\", "/");
        if(boardPath.IndexOf("ObviLia") > 0)
        {
            var split1 = boardPath.Split(new string[1] {"ObviLia/levels"}, System.StringSplitOptions.RemoveEmptyEntries);
            if (split1.Length >= 0)
            {
                boardPath = split1[split1.Length - 1];
            }
        }
        else
        {
            if(boardPath.IndexOf("levels/levels") > 0)
            {
                boardPath = boardPath.Remove (0, "levels".Length);
            }
        }
        
        UIAssistant.Instance.ShowDialog("Saving your board to the following location", (OK, name, relativePath) =>
        {
            if (!OK)
                return;
            Save(boardPath, relativePath, name, dropBox, callback);
            var path = PathAssistant.GetSavePath(relativePath, name);
            board.SrcData.Level.Path = path;
            board.SrcData.Level.Name = name;
        },true, "Name", "Path (relative)", PathAssistant.GetSaveFileName(boardPath), PathAssistant.GetDefaultSaveFolder(boardPath));
    }

    /// <summary>
    /// The upload runs in a coroutine, which reads the whole local file as text.
    /// </summary>
    public void DropboxUpload(string localPath, string remotePath = null)
    {
        StartCoroutine(DropboxUploadRoutine(localPath, remotePath));
    }

    System.Collections.IEnumerator DropboxUploadRoutine(string local, string remotePath = null)
    {
        var file = File.ReadAllText(local);
        var dir = remotePath;
        // Without a remote path, the file goes under /obvilia/game/ plus
        // PathAssistant.GetRelativePath of the local file, with forward slashes.
        if (dir == null)
        {
            dir = PathAssistant.GetRelativePath(local);
            dir = PathAssistant.Combine("/obvilia/game/", dir);
        }
        dir = dir.Replace('\\', '/');
        // Starts the upload with OnUploadedCallback as the completion handler; the coroutine
        // yields once and ends without waiting for the reply.
        Dropbox.Upload(dir, file, OnUploadedCallback);
        yield return null;
    }

    /// <summary>
    /// Shows a toast and parses the reply text with SRF.Json as a dictionary.
    /// </summary>
    public void OnUploadedCallback(string text)
    {
        UIAssistant.Toast("Board uploaded to  directory "  , 3.0f, Color.white, Color.black, 12);
        Dictionary<string, object> data = SRF.Json.Deserialize(text) as Dictionary<string, object>;
        foreach (var item in data)
        {
        }
    }

    /// <summary>
    /// Asks for confirmation before CreateLevel replaces the board being edited.
    /// </summary>
    public void OnNew()
    {
        UIAssistant.Instance.ShowDialog("New level", "Do you want to create new level?", result =>
        {
            if (result) CreateLevel();
        });
    }

    /// <summary>
    /// Creates a one-board level named from the "Name" PlayerPref (default "Test_") plus
    /// Game.Random.Range(0, 1000). The file goes beside the current level, or in the start
    /// directory without a board. The level is not written here: _needToSave makes the first save
    /// ask for a name and location.
    /// </summary>
    public void CreateLevel()
    {	
		var levelDataVar = new LevelData()
		{
            Name = PlayerPrefs.GetString("Name", "Test_") + Game.Random.Range(0, 1000)
		};
		
        var data = new BoardData(true)
        {
            Width =  9,
            Height = 9
        };

        // Row-0 cells become generators of group 0, the same layout AddBoard uses.
        for (var x = 0; x < data.Width; ++x)
        {
            data[x, 0].GeneratorId = 0;
            data[x, 0].IsGenerator = true;
        }



		if(board && board.SrcData)
		{
            levelDataVar.Path = PathAssistant.Combine(PathAssistant.GetParent(board.SrcData.Level.Path), Path.DirectorySeparatorChar + levelDataVar.Name + ".json");
		}
		else
		{
            PathAssistant.CurrentDirectory = PathAssistant.StartDirectory;
            levelDataVar.Path = PathAssistant.Combine(PathAssistant.CurrentDirectory, levelDataVar.Name + ".json");
		}
        
        levelDataVar.Boards.Add(data);
        levelDataVar.InitializeBoards();
		
        Debug.LogFormat("Created at {0}", data.Level.Path);
        StartCoroutine(LoadBoardRoutine(data));
		
        _needToSave = true;
		deleteSave = false;
	}

    /// <summary>
    /// Creates a session for the level when none exists, starts the board and waits frame by frame
    /// until StartBoard reports ready. Nothing after the loop runs before that callback. It then
    /// enters edit mode, refreshes the board and shows a random toast.
    /// </summary>
    System.Collections.IEnumerator LoadBoardRoutine(BoardData bd)
    {
        bool isBoardReady = false;

		if(SessionAssistant.Instance.CurrentSession == null)
        	SessionAssistant.Instance.GenerateNewSession(bd.Level);
        SessionAssistant.Instance.CurrentSession.StartBoard(bd, () => isBoardReady = true);
        while (!isBoardReady)
        {
            yield return null;
        }
        EditMode(true);
        if (board != null)
        {
            board.Refresh(true);
        }
		
		
        List<string> toastsFromTheEditor = new List<string>(){
			"This level is going to be fantastic, I can smell it.",
			"Have you ever felt like anything is possible?",
			"Today is the best day of your life.",
			"With great power comes incredible fashion sense.",
			"We've come so far together, haven't we?",
			"This is the beginning of something wonderful. This level.",
			"Roll with it. I've got your back.",
			"Let's get fancy and make up our own dress code!",
			"You look great today. Nice shirt!",
			"Thanks for all the hard work, you're doing great."
		};
		
		
        UIAssistant.Toast(toastsFromTheEditor.Random(), false);
		deleteSave = false;
    }

    public void TimeScale(float scale)
    {
        // Time.timeScale is taken from timeSlider.value.
        Time.timeScale = timeSlider.value;
    }

    /// <summary>
    /// Changes the mode when the PlayMode toggle changes. It returns while the code itself is
    /// setting the toggle, or once after IgnoreToggle is set, which it also clears.
    /// </summary>
    public void OnTogglePlay()
    {
		if(IgnoreToggle || InEditModeSet)
		{
			IgnoreToggle = false;
			return;
		}
		
        EditMode(!PlayMode.isOn);		
    }
	
	/// <summary>
	/// Three paths. Leaving edit mode with a pending save first saves through the naming dialog and
	/// switches only in the callback; with no board or level nothing happens at all, and a
	/// cancelled dialog keeps edit mode. Leaving without a pending save switches at once, then
	/// saves and restarts the level. Entering edit mode, or any call during OnEnable, only
	/// switches.
	/// </summary>
	public void EditMode(bool edit)
	{
		if(!edit && this._needToSave && !enabling)
		{
			if(board && board.Data && board.Data.Level != null)
			{
				DefaultSave(true, () => {
					SetEditModeVariables(edit);
					// SelectedLevel is set to -1 before StartLevel restarts the edited level.
					ProfileAssistant.Instance.LocalProfile.SelectedLevel  = -1;
					SessionAssistant.Instance.StartLevel(board.Data.Level, SRTest._instantBoardTransitionsInFileBrowser, true, true);
				});
			}
		}
		else
		{
			SetEditModeVariables(edit);
			
			if(!edit && !enabling)
			{	
				if(board && board.Data && board.Data.Level != null)
				{	
					DefaultSave(true, () => {
						ProfileAssistant.Instance.LocalProfile.SelectedLevel = -1;
						SessionAssistant.Instance.StartLevel(board.Data.Level, SRTest._instantBoardTransitionsInFileBrowser, true, true);
					});
				}	
			}
		}
	}
	
	/// <summary>
	/// Applies a mode: icons bar and board arrows only in edit, context panel always closed,
	/// session paused in edit, gravity and scenario routines only in play, score reset. board.Data
	/// is rebuilt from SrcData, so anything changed during play is dropped. Listeners then get the
	/// "EditMode" message.
	/// </summary>
	protected void SetEditModeVariables( bool edit)
	{
        LogEx.Log(this, "Edit Mode {0}", edit);
        bool play = !edit;
        this.IconsBar.transform.parent.gameObject.SetActive(edit);
        this.ContextContainer.transform.parent.gameObject.SetActive(false);
        editingContextSlot = null;
		this.NextButton.SetActive(edit);
		this.PreviousButton.SetActive(edit);
		
		// The flag is raised only around the assignment so the toggle's callback ignores this
		// change.
		InEditModeSet = true;
		this.PlayMode.isOn = play;
		InEditModeSet = false;
		
		if(SessionAssistant.Instance.CurrentSession)
		{
			SessionAssistant.Instance.CurrentSession.IsPaused = edit;
		}
		
		Slot.IsGravityEnabledGlobal = play;
        ScoreAssistant.Instance.Score.Value = 0;

        if (play)
        {
            SetBrushMode(BrushMode.Placement);
		}
		else
		{
			MonoService<CutSceneManager>.Instance.StopBoardScenario();
			TBSessionAssistant.Instance.StopCharacterActivationRoutine();
		}
        
        if (board != null)
        {
			board.Data = board.SrcData.SerializedDeepClone();
			board.Refresh(edit);
        }
        Messenger.Broadcast("EditMode", edit);
		
	}
    /// <summary>
    /// Toggles the "TeleportSource" or "TeleportDestination" child of the slot; the slot object
    /// must have both children.
    /// </summary>
    private void SetTeleportVisibility(Slot slot, bool isSource, bool value)
    {
        slot.transform.Find(isSource ? "TeleportSource" : "TeleportDestination").gameObject.SetActive(value);
    }

    /// <summary>
    /// Removes the slot's under from the view and from both data copies, then regenerates edges; a
    /// slot without an under is left alone.
    /// </summary>
    private void ClearUnder(Slot slot)
    {
        if(!slot || !slot.Under) {return;}

        slot.Under = null;
        var slotData = board.SrcData[slot.X, slot.Y];
        var slotData2 = board.Data[slot.X, slot.Y];
        slotData.UnderData = null;
        slotData2.UnderData = null;
        if (board != null)
        {
            board.GenerateEdges();
        }
    }
	
	/// <summary>
	/// A block can span several slots, so every slot it covers is cleared in both copies and made
	/// visible before the block object is asked to destroy itself. The loop runs over a new list
	/// made by ToList.
	/// </summary>
	private void ClearBlock(Slot slot)
    {
        if(!slot || !slot.Block) {return;}

        IBlock block = slot.Block; 
        List<Slot> slots = block.slots.ToList();
        foreach(var s in slots)
        {
            var slotData = board.SrcData[s.X, s.Y];
            var slotData2 = board.Data[s.X, s.Y]; 
            slotData.ClearBlock();
            slotData2.ClearBlock();
            s.Block = null;
            s.Visible = true;
        }
        block.RequestDestroyBlock();
        block = null;
		
        if (board != null)
        {
            board.GenerateEdges();
        }
    }

    /// <summary>
    /// Recycles the chip object and empties only the SrcData cell, setting color to Empty and
    /// powerup to 0; the board.Data cell is left as it was.
    /// </summary>
    private void ClearChip(Slot slot)
    {
        if(!slot || !slot.Chip) { return; }
        slot.Chip.gameObject.Recycle();
        slot.Chip = null;

        var slotData = board.SrcData[slot.X, slot.Y];
        slotData.Chip = ChipColor.Empty;
        slotData.Powerup = 0;
        if (board != null)
        {
            board.GenerateEdges();
        }
    }

    /// <summary>
    /// Sets block-selection mode and mirrors it on the basket menu label and selectToggle. It
    /// clears the block and chip brushes only when asked; the under brush is kept. The context
    /// panel always closes.
    /// </summary>
    void OnToggleEditMode(bool selectModeOn, bool clearBrushes = true)
    {
        Debug.Log("Tool select Block Mode = " + selectModeOn);
        selectBlockMode = selectModeOn;

        BasketContextMenu bcbasketCM = ContextContainer.GetComponentInChildren<BasketContextMenu>();
        if (bcbasketCM != null) bcbasketCM.SetEditModeLabel(selectModeOn);

        if (selectToggle != null)
            selectToggle.isOn = selectModeOn;
        if (clearBrushes)
        {
            _blockBrush = null;
            _chipBrush = null;
        }

        KillContextContainer();
    }


	public void OnToggleSelectBrush(bool SelectMode)
	{
		OnToggleEditMode(SelectMode, true);
	}
	
	
	
    /// <summary>
    /// Drops every brush and closes the panel, so later clicks paint nothing until an icon is
    /// picked again.
    /// </summary>
    public void CloseContextEdit()
    {
        _chipBrush = null;
        _underBrush = null;
        _blockBrush = null;
        KillContextContainer();
    }

    /// <summary>
    /// Waits two frames, then turns selection mode back on and opens the context panel for the
    /// clicked slot's block. Passing the slot makes blockData that block's own data. The slot must
    /// still hold a block after the wait.
    /// </summary>
    System.Collections.IEnumerator DelaySlotClick(Slot slot)
    {
        yield return null;
        yield return null;

        string blockName = "BasketOrange";
        blockName = slot.Block.name;
   
        Debug.Log("Select BLock " + slot.Block.name);
        OnToggleEditMode(true, false);

        _chipBrush = null;
        _underBrush = null;
        
        LoadContextFor(blockName, slot);

        if (ContextContainer != null)
        {
            BasketContextMenu bcbasketCM = ContextContainer.GetComponentInChildren<BasketContextMenu>();
            if (bcbasketCM != null) bcbasketCM.SetEditModeLabel(true);
            else Debug.LogWarning("ContextContainer = null");
        }
    }


    /// <summary>
    /// Handles a left click on a board slot while the editor is shown and editing. slotData is the
    /// saved SrcData cell and slotData2 the live Data cell. Property brushes return after their
    /// change; Placement falls through to the painting code below the switch.
    /// </summary>
    void SlotSelected(Slot slot)
	{
		if (!(EditingMode && slot && Enabled)) return;
		
        Log.Info(this, "Editor: Slot {0} selected with brush {1}", slot, _mode.ToString());
        var slotData = board.SrcData[slot.X, slot.Y];
        var slotData2 = board.Data[slot.X, slot.Y];
        bool closeContext = false;

        switch (_mode)
        {
            case BrushMode.Spawner:
            {
                // Toggles the generator flag in both copies; a new generator joins the lowest
                // group id. Min throws on an empty sequence, so at least one generator group must
                // exist.
                slotData.IsGenerator = slotData2.IsGenerator = !slotData.IsGenerator;
                if (slotData.IsGenerator)
                {
                    slotData.GeneratorId = slotData2.GeneratorId = board.SrcData.GeneratorGroups.Min(genGroup => genGroup.id);
                }
                else
                {
                    slotData.GeneratorId = slotData2.GeneratorId = -1;
                }

                UpdateSlotIcons(slot);
            }
                return;
            case BrushMode.GenGroup:
            {
                // Moves the cell to the next group id in list order; for ids [0, 2, 5], 5 wraps to
                // 0. An id not in the list, including -1 on a non-generator, gives -1.
                var groupIds = board.SrcData.GeneratorGroups.Select(genGroup => genGroup.id).ToList();
                int indexOf = groupIds.IndexOf(slotData.GeneratorId);
                slotData.GeneratorId = indexOf == -1 ? -1 : groupIds[(indexOf + 1) % groupIds.Count];

                slotData2.GeneratorId = slotData.GeneratorId;
                UpdateSlotIcons(slot);
            }
                return;
            case BrushMode.Gravity:
                // Rotates gravity through the first four Side values; for example, 3 + 1 = 4, and
                // Repeat(4, 4) = 0. Only SrcData is updated before Slot.Initialize runs on the
                // whole board.
                slot.GravityDirection = (Side)Mathf.CeilToInt(Mathf.Repeat((float)(slot.GravityDirection + 1), 4));
                slotData.Gravity = slot.GravityDirection;
				Slot.Initialize(board);
                UpdateSlotIcons(slot);
                return;
            case BrushMode.Slots:
                // Toggles the slot in the view and both copies; a disabled slot loses its block,
                // chip and under.
                slot.Enabled = slotData2.Enabled = slotData.Enabled = !slotData.Enabled;
                slot.Visible = true;
                if (!slot.Enabled)
                {
                    this.ClearBlock(slot);
                    this.ClearChip(slot);
                    this.ClearUnder(slot);
                }
                board.GenerateEdges();
                return;
			
			case BrushMode.Placement:
                // In selection mode, a click on a block turns selection off now and reopens the
                // panel for that block after DelaySlotClick's two-frame wait.
                if ((slot) && (slot.Block) && selectBlockMode)
                {
                    OnToggleEditMode(false, false);
                    StartCoroutine(DelaySlotClick(slot));
                }
                else if (_blockBrush == null) 
                {
                    OnToggleEditMode(false, false);
                }


                break;
            case BrushMode.DropSlot:
                // if multiplier is greater than 3 go to 0
                slot.DropMultiplier++;
                if (slot.DropMultiplier > MAX_DROP_MULTIPLIER_VALUE)
                {
                    slot.DropMultiplier = 0;
                }
                // The multiplier is stored only in SrcData, while the Drop flag, true for 1..3,
                // goes to both copies and the view.
                slotData.DropMultiplier = slot.DropMultiplier;
                slot.DropTarget = slotData.Drop = slotData2.Drop = (slot.DropMultiplier > 0);
                UpdateSlotIcons(slot);
                return;
            case BrushMode.CustomProp:
                // Cycles the custom property from 0 to 3 in SrcData and copies it into the live
                // cell.
                slotData.CustomProp++;
                if (slotData.CustomProp > MAX_CUSTOM_PROPERTY_VALUE)
                {
                    slotData.CustomProp = 0;
                }
                slotData2.CustomProp = slotData.CustomProp;
                UpdateSlotIcons(slot);
                return;
			case BrushMode.Teleport:
				// first click
				if(_teleportSlot == null)
				{
					// clicked on a slot with teleport => remove teleport
                    if(slotData.Teleport != null)
					{
						// The partner slot is found from the stored target coordinates so its
						// destination marker can be hidden too.
						var otherSlot = board[slotData.Teleport.x, slotData.Teleport.y];
                        slotData.Teleport = null;
                        SetTeleportVisibility(slot, true, false);
						SetTeleportVisibility(otherSlot, false, false);
						
						UIAssistant.Toast("Teleport removed",true);
						return;
					}

					// clicked on a first => start
					_teleportSlot = slot;
					SetTeleportVisibility(slot, true, true);
					// The source marker points opposite to the slot's gravity direction.
					slot.transform.Find("TeleportSource").localEulerAngles = Utils.GetDirectionRotation(slot.GravityDirection.MirrorSide());
					UIAssistant.Toast("Select target slot",true);
					
					UnityEngine.Debug.LogWarningFormat("set to {0}", _teleportSlot.ToString());
				}
				else
				{
					// if click the same slot => remove
					if(_teleportSlot == slot)
					{
						_teleportSlot = null;
						SetTeleportVisibility(slot, true, false);
						UIAssistant.Toast("Teleport canceled",true);
						return;
					}
					
                    // A pairing is stored only on the source cell of SrcData, as the target's
                    // coordinates.
                    var srcSlot = board.SrcData[_teleportSlot.X, _teleportSlot.Y];
					srcSlot.Teleport = new Coord(slot.X, slot.Y);
                    SetTeleportVisibility(slot, false, true);
					
					UnityEngine.Debug.LogWarningFormat("prev {0}", _teleportSlot.ToString());
					UnityEngine.Debug.LogWarningFormat("curr {0}", slot.ToString());

                    UIAssistant.Toast(string.Format("Teleport set {0}:{1} => {2}:{3}", _teleportSlot.X, _teleportSlot.Y, slot.X, slot.Y), false);
					UIAssistant.Toast("Select source slot",false);

					_teleportSlot = null;
				}
				return;
            case BrushMode.ShuffleToggle:
                // Flips shuffle permission in the view and in SrcData.
                slotData.ContentsShuffleable = slot.ContentsShuffleable = !slot.ContentsShuffleable;
                UpdateSlotIcons(slot);
                return;
            default:
                break;
        }

        // Painting happens only on enabled slots; each brush that is set acts in turn.
        if (slot && slot.Enabled)
        {
            if (_blockBrush)
            {
                // A slot holding a FoodFightBlock is emptied before anything is painted over it.
                if( checkFFTslot(slot) ) { ClearSlot(slot); }

                if (slot.Chip && !_blockBrush.AllowsChipInSlot)
                {
                    ClearSlot(slot);
                    if (slot.Chip)
                    {
                        slot.Chip.gameObject.Recycle();
                        slot.Chip.gameObject.Recycle();
                        slot.Chip = null;
                    }
                    slotData.Chip = ChipColor.Empty;
                    slotData.Powerup = 0;
                }
                
                var block = slot.Block;
                // The slots covered by the block present before painting are recorded now, so
                // their saved cells can be fixed after the block changes.
                List<Slot> slots = block != null ? block.slots.ToList() : new List<Slot>();

                if(blockData.Level < 1)
                {
                    blockData.Level = 1;
                }
                blockData.Id = _blockBrush.name;
                
                // The name containment test decides whether the existing block is the same kind as
                // the brush: a different kind, or no block, gets a new block, while the same kind
                // only has its data replaced.
                if (block == null || !block.name.Contains(_blockBrush.name))
                {
					// Check for Block Groups - Used to go in at selected priority but would not save back out..
					bool searchForGroups = ( blockData.Group > 0 && board.Slots.Any( tslot => tslot != null && tslot.Block != null && tslot.Block.GroupId == blockData.Group ) );
					if(!searchForGroups)
                    {
						// A clone of blockData replaces the field before the panel reloads, so
						// from here on the field is a new object.
						var temporary = blockData.Clone();
					
						KillContextContainer();

						blockData = temporary;
						temporaryEditFlag = true;
						LoadContextFor(_blockBrush.name);
						temporaryEditFlag = false;
					}
					
					block = board.CreateBlock(slot.X, slot.Y, blockData);
                }
                else if (block && block.name.Contains(_blockBrush.name))
                {
                    // The existing block keeps its group and takes the shared blockData object as
                    // its data.
                    blockData.Group = block.BlockData.Group;
                    block.BlockData = blockData;
                }
                
                if(OnBlockPaint != null && block != null)
                {
                    OnBlockPaint(block);
                }
                
                // Each slot the old block covered gets its SrcData cell from whatever block sits
                // there now, or is cleared if none does.
                foreach (var s in slots)
                {
                    var slotData3 = board.SrcData[s.X, s.Y];
                    if (s.Block != null)
                    {
                        slotData3.BlockData = s.Block.BlockData;
                    }
                    else
                    {
                        slotData3.ClearBlock();
                    }
                }
                // The painted cell's saved block data is taken from the live board.Data cell.
                slotData.BlockData = slotData2.BlockData;
                
                
                
                // Later panel edits go through BlockDataChanged to the block on this slot.
                editingContextSlot = slot;
                
                
                FoodFightBlock FFblock = _blockBrush.gameObject.GetComponent<FoodFightBlock>();
                if (FFblock != null)
                {
                    Debug.LogWarning("FFT placed!");
                    if (board != null)
                    {
                        board.GenerateEdges();
                    }
                }
                
                
                
                return;
            }
            if (_chipBrush)
            {
                // Paints only when the slot is empty or holds a chip of another color or power.
                // Blocks are removed unless they carry an Ice child, which stays under the new
                // chip.
                if (!slot.Chip || (slot.Chip.Color != _chipBrush.Color || slot.Chip.PowerId != _chipBrush.PowerId) )
                {
                    if( checkFFTslot(slot) ) { ClearSlot(slot); }
                    if(slot.Block && !checkOverSlot(slot))
                    {
                        ClearBlock(slot);
                    }
                    if (slot.Chip)
                    {
                        slot.Chip.gameObject.Recycle();
                    }
                    board.CreateChip(slot.X, slot.Y, _chipBrush.Color, _chipBrush.PowerId, true);
                    slotData.Chip = _chipBrush.Color;
                    slotData.Powerup = _chipBrush.PowerId;
                }
            }
            if (_underBrush)
            {
                if( checkFFTslot(slot) ) { ClearSlot(slot); }
                // As with blocks, level 0 or less becomes 1 and the Id comes from the brush name;
                // the saved cell then copies the live cell's under data.
                if (underData.Level < 1)
                {
                    underData.Level = 1;
                }
                underData.Id = _underBrush.name;
                board.CreateUnder(slot.X, slot.Y, underData);
                slotData.UnderData = slotData2.UnderData;
            }
            
        }

        if (closeContext)
        {
            KillContextContainer();
            OnToggleEditMode(false, false);
        }
        if (board != null)
        {
            board.GenerateEdges();
        }
	}

    
    /// <summary>
    /// True when any child of the slot's object has a FoodFightBlock component.
    /// </summary>
    public bool checkFFTslot( Slot s )
    {
        if (!s.gameObject) { return false; }
        FoodFightBlock FF_upperTemp = s.gameObject.GetComponentInChildren<FoodFightBlock>();
        if (FF_upperTemp != null) { return true; }
        return false;
    }

    /// <summary>
    /// True when the slot has an under, or a block with an Ice component among its children.
    /// </summary>
    public bool checkOverUnder(Slot s)
    {
        if (!s.gameObject) { return false; }

        if (s.Under != null)
        {
            return true;
        }

        if (s.Block)
        {
            Ice ice = s.gameObject.GetComponentInChildren<Ice>();
            if (ice != null) { return true; }
        }
        return false;

    }

    /// <summary>
    /// True only for a slot whose block has an Ice child; the chip brush keeps such blocks.
    /// </summary>
    public bool checkOverSlot(Slot s)
    {
        if (!s.gameObject) { return false; }
        if (s.Block)
        {
            Ice ice = s.gameObject.GetComponentInChildren<Ice>();
            if (ice != null) { return true; }
        }
        return false;
    }
    
    /// <summary>
    /// Right-click handler with the same guards as SlotSelected; it clears chip, block and under,
    /// in that order.
    /// </summary>
    public void ClearSlot(Slot s)
    {
        if (!(EditingMode && s && Enabled)) return;
        ClearChip(s);
        ClearBlock(s);
        ClearUnder(s);
        if (board != null)
        {
            board.GenerateEdges();
        }
    }
    #endregion
    #region Unity Methods
    /// <summary>
    /// Ensures ContentAssistant exists, since the icons bar reads prefabs from it. Production
    /// builds switch the object off before any listener is added. Initial visibility comes from the
    /// "Editor" PlayerPref equal to 1.
    /// </summary>
    protected override void Awake()
	{
		base.Awake();

		if (!MonoService<ContentAssistant>.HasInstance())
		{
			MonoService<ContentAssistant>.ForceInitialize("Scripts/ContentAssistant");
		}
		
        if (Game.IsProductionBuild)
        {
            this.gameObject.SetActive(false);
            return;
        }
        Messenger.AddListener<Slot>(Board.SlotSelected, s =>
        {
            SlotSelected(s);
        });

        Messenger.AddListener<Slot>(Board.SlotRightSelected, s =>
        {
            ClearSlot(s);
        });

		// When a session starts while the editor is shown, the PlayMode toggle is forced on.
		Messenger.AddListener("StartSession", () => { if(Enabled) {this.PlayMode.isOn = true; }});
        
        this.Enabled = PlayerPrefs.GetInt("Editor") == 1;
    }

    void OnEnable()
    {

        if (Game.IsProductionBuild)
        {
            return;
        }
		
		enabling = true;
        
		Debug.LogWarning("OnEnable was called on ToolMenu.cs");
		
		// Passes true to EditMode only when a session is playing and unpaused; enabling keeps this
		// call from saving or restarting the level.
		EditMode(SessionAssistant.Instance.IsPlaying && SessionAssistant.Instance.CurrentSession.IsPaused == false);
        
        // The SLOTS category lists the property brushes as text entries, since no sprite is
        // passed.
        AddCategoryButton("SLOTS", () =>
        {
            ClearIconsBar();
            SetBrushMode(BrushMode.Slots);
            AddEntryToUI("Enabled", null, () => SetBrushMode(BrushMode.Slots));
            AddEntryToUI("Gravity", null, () => SetBrushMode(BrushMode.Gravity));
            AddEntryToUI("Spawner", null, () => SetBrushMode(BrushMode.Spawner));
            AddEntryToUI("Group", null, () => SetBrushMode(BrushMode.GenGroup));
            AddEntryToUI("Drop", null, () => SetBrushMode(BrushMode.DropSlot));
            AddEntryToUI("Custom Prop", null, () => SetBrushMode(BrushMode.CustomProp));
			AddEntryToUI("Teleport", null, () => SetBrushMode(BrushMode.Teleport));
            AddEntryToUI("No Shuffle", null, () => SetBrushMode(BrushMode.ShuffleToggle));
        });

        // Each of these categories lists the chip prefabs whose chipType equals the given string;
        // "Misc", "Block" and "Under" are handled separately.
        AddCategoryButton("FOOD", () => { FillBarWithType("FoodChip"); });
        AddCategoryButton("M4V", () => { FillBarWithType("M4V"); });
        AddCategoryButton("M4H", () => { FillBarWithType("M4H"); });
        AddCategoryButton("MTL", () => { FillBarWithType("MTL"); });
        AddCategoryButton("SF", () => { FillBarWithType("SuperFood"); });
		AddCategoryButton("MF", () => { FillBarWithType("NorvedexFood"); });
		AddCategoryButton("CHRY", () => { FillBarWithType("CherryChip"); });
        AddCategoryButton("BLOCKS", () => { FillBarWithType("Block"); });
        AddCategoryButton("UNDERS", () => { FillBarWithType("Under"); });
		AddCategoryButton("MISC", () => { FillBarWithType("Misc"); });

        // The bar starts with the FoodChip entries.
        FillBarWithType("FoodChip");
		
		enabling = false;
    }

    /// <summary>
    /// Adds an icon that turns selection off, makes this block the only brush and opens its context
    /// panel.
    /// </summary>
    private void AddBlockToUI(IBlock block)
    {
        var sprite = GetSprite(block);
        AddEntryToUI(block.name, sprite != null ? sprite.sprite : null, () =>
        {
            OnToggleSelectBrush(false);
	        _chipBrush = null;
			_underBrush = null;
            _blockBrush = block;
			OnToggleEditMode(false, false);
			LoadContextFor(block.name);
        });
    }
	
	/// <summary>
	/// Adds an icon that makes this under the only brush and opens its context panel.
	/// </summary>
	private void AddUnderToUI(Under under)
    {
        var sprite = GetSprite(under);
        AddEntryToUI(under.name, sprite != null ? sprite.sprite : null, () =>
        {
            OnToggleSelectBrush(false);
	        _chipBrush = null;
			_blockBrush = null;
            _underBrush = under;
			LoadContextFor(under.name);
        });
    }

	/// <summary>
	/// Pushes blockData onto the block in editingContextSlot and resyncs SrcData for every slot
	/// that block covers; it does nothing without such a slot or block.
	/// </summary>
	public void BlockDataChanged()
	{
		if (editingContextSlot && editingContextSlot.Block)
        {
            IBlock block = editingContextSlot.Block;
            block.BlockData = blockData;
			var slotData = board.SrcData[editingContextSlot.X, editingContextSlot.Y];
			var slotData2 = board.Data[editingContextSlot.X, editingContextSlot.Y];
			
			List<Slot> slots = block != null ? block.slots.ToList() : new List<Slot>();
			foreach (var s in slots)
			{
				var slotData3 = board.SrcData[s.X, s.Y];
				if (s.Block != null)
				{
					slotData3.BlockData = s.Block.BlockData;
				}
				else
				{
					slotData3.ClearBlock();
				}
			}
			slotData.BlockData = slotData2.BlockData;
		}
	}
	
	/// <summary>
	/// True while a panel is loading for a new block, or while a slot's block is being edited.
	/// </summary>
	public bool isEditingBlock()
	{
		if(temporaryEditFlag) { return true; }
		if (editingContextSlot == null ) { return false; }
		return true;
	}
	
	
	
	/// <summary>
	/// Hides the panel, destroys its contents and forgets the edited slot.
	/// </summary>
	void KillContextContainer()
	{
		this.ContextContainer.transform.parent.gameObject.SetActive(false);
        this.ContextContainer.KillChildren();
        editingContextSlot = null;
	}

    /// <summary>
    /// Always closes the panel first and reopens it only if ContextItems has an entry for the name.
    /// With editSlot, blockData becomes that block's own BlockData object, so panel edits change
    /// the block directly.
    /// </summary>
    void LoadContextFor(string name, Slot editSlot = null)
	{
        this.ContextContainer.transform.parent.gameObject.SetActive(false);
        this.ContextContainer.KillChildren();
        editingContextSlot = null;
        
        var item = ContextItems.Find(i => i.brushName == name);
        if(item != null)
        {
            if (editSlot)
            {
                // Editing Block
                editingContextSlot = editSlot;
                var blockEd = editSlot.Block;
                if (blockEd.BlockData != null)
                {
                    blockData = blockEd.BlockData;
                }
            }
            ContextContainer.transform.parent.gameObject.SetActive(true);
            this.ContextContainer.LoadFromPrefab(item.contextPrefab);
        }
    }
	
    /// <summary>
    /// Switches the brush mode and resets every brush, the panel and any half-made teleport.
    /// Outside Placement, chip, block and under sprites fade to 0.1 alpha so the slot icons stand
    /// out.
    /// </summary>
    void SetBrushMode(BrushMode mode)
    {
        _mode = mode;
        _chipBrush = null;
		_blockBrush = null;
        _underBrush = null;
        ContextContainer.transform.parent.gameObject.SetActive(false);
        editingContextSlot = null;
		
		if(mode == BrushMode.Teleport)
		{
			UIAssistant.Toast("Select source slot" ,false);
		}
		
		_teleportSlot = null;
        // get all slots & change the alpha values to show different options
        if (!board) { return; }
        var slots = board.GetSlots(false, false, false, true);
        foreach (var slot in slots)
        {
            if (slot.Chip)
            {
                GetSprite(slot.Chip).color = new Color(1, 1, 1, _mode == BrushMode.Placement ? 1 : .1f);
            }
			if (slot.Block)
            {
                GetSprite(slot.Block).color = new Color(1, 1, 1, _mode == BrushMode.Placement ? 1 : .1f);
            }
			if (slot.Under)
            {
                GetSprite(slot.Under).color = new Color(1, 1, 1, _mode == BrushMode.Placement ? 1 : .1f);
            }
            UpdateSlotIcons(slot);
        }
    }

    /// <summary>
    /// Refreshes a slot's editor markers, which are found by child name, so the slot prefab must
    /// contain each of them. Markers show at full or 0.8 alpha only in their own mode and fade or
    /// hide otherwise; generators get a green tint.
    /// </summary>
    void UpdateSlotIcons(Slot s)
    {
        var dirIcon = s.gameObject.GetChildByName<SpriteRenderer>("GravityDirection");
        var spawnIcon = s.gameObject.GetChildByName<SpriteRenderer>("SpawnGroup");
        var customIcon = s.gameObject.GetChildByName<SpriteRenderer>("CustomProp");
		var fallDirIcon = s.gameObject.GetChildByName<SpriteRenderer>("FallingDirection");
		var tpSlot = s.gameObject.transform.Find("TeleportDestination");
        var noShuffle = s.gameObject.transform.Find("NoShuffle");

        // The no-shuffle marker shows only outside Placement, on enabled slots that forbid
        // shuffling.
        noShuffle.gameObject.SetActive(_mode != BrushMode.Placement && s.Enabled && !s.ContentsShuffleable);

        dirIcon.gameObject.SetActive(s.Enabled);
        spawnIcon.gameObject.SetActive(s.Enabled);
        customIcon.gameObject.SetActive(s.Enabled);

        spawnIcon.sprite = board.SrcData[s.X, s.Y].GeneratorId == -1 ? SlotSprites[11] : SlotSprites[board.SrcData[s.X, s.Y].GeneratorId];
        spawnIcon.color = s.IsGenerator ? new Color(.5f, 1f, .5f, _mode == BrushMode.Spawner || _mode == BrushMode.GenGroup ? 0.8f : .1f) : new Color(1, 1, 1, _mode == BrushMode.Spawner || _mode == BrushMode.GenGroup ? 0.8f : .13f);
        dirIcon.color = _mode == BrushMode.Gravity ? new Color(1, 1, 1, .8f) : new Color(1, 1, 1, .1f);
        customIcon.color = customIcon.color.SetAlpha(_mode == BrushMode.CustomProp ? 1f : 0f);
        customIcon.sprite = SlotSprites[board.SrcData[s.X, s.Y].CustomProp];
        
        var iTransform = dirIcon.transform;
        iTransform.localEulerAngles = Utils.GetDirectionRotation(s.GravityDirection);
        
        fallDirIcon.transform.localEulerAngles = Utils.GetDirectionRotation(s.FallingDirection.MirrorSide());
		// The falling-direction arrow shows only on teleport destinations in Teleport mode.
		fallDirIcon.gameObject.SetActive(tpSlot.gameObject.activeSelf && _mode == BrushMode.Teleport);
		
		
    }

    /// <summary>
    /// Empties the bar and returns to Placement before listing entries for the chosen category.
    /// </summary>
    void FillBarWithType(string type)
	{
        ClearIconsBar();
        SetBrushMode(BrushMode.Placement);
		
		if(type == "Misc")
		{
			// Every special chip prefab is listed except the two names removed here.
			var specialChips = ContentAssistant.Instance.GetResourceNamesByCategory(ResourceCategory.SpecialChips);
			if(specialChips.Contains("FoodChipRandom"))
			{
				specialChips.Remove("FoodChipRandom");
			}
			
			if(specialChips.Contains("M5_VisualBaseChip"))
			{
				specialChips.Remove("M5_VisualBaseChip");
			}
			
			foreach(string s in specialChips)
			{
				var specialPref = ContentAssistant.Instance.GetPrefab(ResourceCategory.SpecialChips, s);
				if(specialPref)
				{
					Chip specialChip = specialPref.GetComponent<Chip>();
					if(specialChip)
					{
						AddEntryToUI(specialChip);
					}
				}
			}
		}
		
        else if (type == "Block")
        {
            foreach (var block in ContentAssistant.Instance.BlockById)
            {
                AddBlockToUI(block.Value);
            }
            return;
        }
        
        else if (type == "Under")
        {
            foreach (var under in ContentAssistant.Instance.UnderById)
            {
                AddUnderToUI(under.Value);
            }
            return;
        }
		
		else
		{
        	// Chip prefabs are fetched again on every call and filtered by chipType.
        	_chipTypes = ContentAssistant.Instance.GetResourcesWithComponent<Chip>();
            foreach (var item in _chipTypes)
        	{
            	if (item && item.chipType == type)
            	{
                	AddEntryToUI(item);
            	}
        	}
		}
    }

    /// <summary>
    /// Uses the root SpriteRenderer, else the first one, inactive included, under the child named
    /// "Chip".
    /// </summary>
    SpriteRenderer GetSprite(Chip item)
    {
        SpriteRenderer sprite = item.gameObject.GetComponent<SpriteRenderer>();
        if (sprite == null)
        {
            Transform chip = item.transform.FindChild("Chip");
            sprite = chip.GetComponentInChildren<SpriteRenderer>(true);
        }
        return sprite;
    }

    /// <summary>
    /// Uses the root SpriteRenderer, else the first one among the children, inactive included.
    /// </summary>
    SpriteRenderer GetSprite(IBlock item)
    {
        SpriteRenderer sprite = item.gameObject.GetComponent<SpriteRenderer>();
        if (sprite == null)
        {
            sprite = item.gameObject.GetComponentInChildren<SpriteRenderer>(true);
        }
        return sprite;
    }

    SpriteRenderer GetSprite(Under item)
    {
        SpriteRenderer sprite = item.gameObject.GetComponent<SpriteRenderer>();
        if (sprite == null)
        {
            sprite = item.gameObject.GetComponentInChildren<SpriteRenderer>(true);
        }
        return sprite;
    }

    /// <summary>
    /// Adds an icon that selects this chip as the only brush in Placement mode and opens its panel.
    /// </summary>
    void AddEntryToUI(Chip item)
    {
        var sprite = GetSprite(item);
        AddEntryToUI(item.name, sprite != null ? sprite.sprite : null, () =>
        {
			OnToggleSelectBrush(false);
            SetBrushMode(BrushMode.Placement);
            _chipBrush = item;
            _blockBrush = null;
            _underBrush = null;
			LoadContextFor(item.name);
        });
    }
	
    /// <summary>
    /// IconPrefab needs a Button, a Text and an "Icon" child with an Image; with a sprite the text
    /// is hidden, otherwise the name is shown as text.
    /// </summary>
    void AddEntryToUI(string name, Sprite s, System.Action del)
    {
        GameObject go = GameObject.Instantiate(IconPrefab) as GameObject;
        go.name = "Item_" + name;
        go.SetActive(true);
        go.transform.SetParent(IconsBar.transform);
        go.transform.localScale = Vector3.one;
        var b = go.GetComponent<Button>();
        var txt = b.GetComponentInChildren<Text>();
        var icon = go.transform.FindChild("Icon");
        if (s)
        {
            txt.gameObject.SetActive(false);
            icon.GetComponent<Image>().sprite = s;
        }
        else
        {
            icon.gameObject.SetActive(false);
            txt.text = name;
        }
        b.onClick.AddListener(() =>
        {
            del();
        });
    }

    /// <summary>
    /// Instantiates a CategoryButton labelled with the name, placed under CategoriesBar, that calls
    /// func when clicked.
    /// </summary>
    void AddCategoryButton(string name, System.Action func)
    {
        var go = GameObject.Instantiate(CategoryButton) as GameObject;
        go.name = name;
        go.SetActive(true);
        go.transform.SetParent(CategoriesBar.transform);
		go.transform.localScale = Vector3.one;
        var b = go.GetComponent<Button>();
        var txt = b.GetComponentInChildren<Text>();
        txt.text = name;
        b.onClick.AddListener(() =>
        {
            func();
        });
    }

	
    void ClearIconsBar()
    {
        // Children are collected into a list before destruction; Destroy takes effect at the end
        // of the frame.
        IconsBar.transform.Cast<Transform>().Select(child => child.gameObject).ToList().ForEach(GameObject.Destroy);
    }
    #endregion

    /// <summary>
    /// An inspector entry pairing a brush name with the prefab of its context panel.
    /// </summary>
    [Serializable]
    public class ContextItem
    {
        public string brushName;
        public GameObject contextPrefab;
    }
}

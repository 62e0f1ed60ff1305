/*
 * Holds one level's settings, star thresholds, tagged scenarios and list of boards, and reads and
 * writes them as JSON through Newtonsoft.Json. Load chooses the text to parse and deserializes it,
 * resolving $type names only to types in this assembly. InitializeBoards then links each board
 * back to the level, lifts older per-board settings up to the level and stamps the current
 * version. Save writes the same shape back with defaults omitted, and Load returns null when
 * parsing or initialization fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;

[Serializable]
public class LevelData
{
    [NonSerialized]
    public const int CURRENT_LEVEL_VERSION = 3;
    [NonSerialized]
    public const int MINIMUM_LEVEL_VERSION_WITHOUT_ERROR = 1;
    [NonSerialized]
    public int ConfigVersion = -1;
    [JsonIgnore]
    public int LevelNumber;
    public string Path = string.Empty;
    public string Name = string.Empty;
    public int Version = CURRENT_LEVEL_VERSION;
    public string GameSceneBackground = string.Empty;
    [JsonConverter(typeof(ObviLiaExtensions.TBCharacterStringEnumConverter))]
    public TBCharacter.ECharacter Character;
    [NonSerialized]
    public string ExperimentTreatmentPath;
    public Dictionary<string, List<ScenarioData>> TaggedScenarios;
    public int MoveCount = 30;
    public int Duration = 100;
    public Limitation Limitation;

    [DefaultValue(0)]
    public int TargetScore = 0;
    [DefaultValue(0)]
    public int TwoStarScore = 0;
    [DefaultValue(0)]
    public int ThreeStarScore = 0;

    /// <returns>Returns the number of stars a player would get for reaching the input score threshold</returns>
    public int StarsForScore(int score)
    {
        // Every score below TwoStarScore gives 1 star, including scores below TargetScore. With
        // thresholds 1000, 2000 and 3000, a score of 500 or 1500 gives 1 star, 2500 gives 2 and
        // 3000 gives 3.
        if (score < TargetScore) 
        {
            return 1; // You can get 1 star just for beating a level
        }
        else if (score < TwoStarScore) 
        {
            return 1;
        }
        else if (score < ThreeStarScore) 
        {
            return 2;
        }
        return 3;
    }

    public List<BoardData> Boards = new List<BoardData>();

    public static LevelData Load(string path, string loadedText = "")
    {
        return LoadJsonLevel(path, loadedText);
    }

    private static string GetFileDataForLoading(string path, string loadedText)
    {
        // A flow test's TestLevel text wins over loadedText, and the file at path is read only
        // when both are empty.
        if (!string.IsNullOrEmpty(FlowTest.FlowTestRunner.TestLevel))
        {
            return FlowTest.FlowTestRunner.TestLevel;
        }

        if (!string.IsNullOrEmpty(loadedText))
        {
            return loadedText;
        }

        // This read happens outside LoadJsonLevel's try block, so a missing or unreadable file
        // throws to the caller instead of returning null.
        return File.ReadAllText(path);
    }

    private static LevelData LoadJsonLevel(string path, string loadedText = "")
    {
        LevelData levelData = new LevelData();
        levelData.Version = 0;
        levelData.MoveCount = 0;

        string filetext = GetFileDataForLoading(path, loadedText);

        try
        {
            // Replace makes lists and dictionaries come wholly from the JSON rather than being
            // merged into initializer contents. The two Ignore settings leave omitted members at
            // their initial values, and $type names resolve only through LevelTypeBinder.
            levelData = JsonConvert.DeserializeObject<LevelData>(
                filetext,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    NullValueHandling = NullValueHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.Auto,
                    TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                    Binder = new LevelTypeBinder(),
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects
                }
            );
            // Path comes from the argument, not the JSON, and boards must be linked before
            // anything reads BoardData.Level.
            levelData.Path = path;
            levelData.InitializeBoards();

            if (levelData.Version < MINIMUM_LEVEL_VERSION_WITHOUT_ERROR)
            {
                Log.Warning("Board version is less than the expected version. Hoping for: [" + MINIMUM_LEVEL_VERSION_WITHOUT_ERROR + "] But what we got: [" + levelData.Version + "]");
            }
        }
        catch (Exception e)
        {
            // Logs at most the first 50 characters of the text to identify the file, then returns
            // null rather than a partly built level.
            string erMesg = string.Format("Failed to load file!\n{0}\nFirst part of file:{1}\n Stack:{2}", e.Message, filetext.Substring(0, Mathf.Min(filetext.Length, 50)), e.StackTrace);
            Log.Error(erMesg);
            return null;
        }
        return levelData;
    }

    /// <summary>
    /// Writes the level as JSON in the form LoadJsonLevel reads ($type names for scenario steps,
    /// defaults left out), creating the folder if needed.
    /// </summary>
    public void Save(string path)
    {
        // GetFullPath gives a bare file name the working folder as its directory, so
        // CreateDirectory always receives a folder name.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
        File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
        {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects
        }));
        // Path changes only after the write has succeeded.
        Path = path;
    }

    private class LevelTypeBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Accepts a $type only when it resolves to a type in LevelData's own assembly. Anything
        /// else throws JsonSerializationException, which LoadJsonLevel's catch turns into a null
        /// result.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = string.IsNullOrEmpty(assemblyName) ? Type.GetType(typeName) : Type.GetType(typeName + ", " + assemblyName);
            if (type == null || type.Assembly != typeof(LevelData).Assembly)
            {
                throw new JsonSerializationException("Type not allowed in level data: " + typeName);
            }
            return type;
        }
    }

    public void InitializeBoards()
    {
        if (null == TaggedScenarios)
        {
            TaggedScenarios = new Dictionary<string, List<ScenarioData>>();
        }

        // Every deserialized board gets its back-reference here, and BoardData.IsLastBoardInLevel
        // depends on it.
        Boards.ForEach(x => x.Level = this);

        //for backwards compatibiilty
        if (Version <= 2)
        {
            Name = Boards[0].Name;
            TargetScore = Mathf.Max(TargetScore, Boards.Max(b => b.TargetScore));
            MoveCount = Mathf.Max(MoveCount, Boards[0].MoveCount);
            Duration = Boards[0].Duration;
            GameSceneBackground = Boards[0].GameSceneBackground;
            Character = Boards[0].Character;
            Limitation = Boards[0].Limitation;
        }

        // The version is stamped after the upgrade, so a second call skips the copy and Save
        // writes the current version.
        Version = CURRENT_LEVEL_VERSION;
    }
}

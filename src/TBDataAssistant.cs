/*
 * Supplies match-pattern, mix and config data by overriding the DataAssistant getters. A static
 * constructor builds two static PatternData lists once for the type. On their first call,
 * GetPatterns and GetOneOffPatterns turn each list into a Pattern array, pairing every entry with
 * the algorithms ObviLiaPattern looks up by that entry's keys, and then keep returning that array.
 * Start calls all three getters so the caches exist before later callers need them. Config text
 * comes from a file under the persistent data path or from a bundled resource and is decrypted,
 * while SaveConfigString writes encrypted text to that same file.
 */
using System.Collections.Generic;
using UnityEngine;

public class TBDataAssistant : DataAssistant
{
    /// <summary>
    /// The one key passed to Encrypt in SaveConfigString and to Decrypt in GetConfigString, so both
    /// the saved file and the bundled resource can only be read back with this same value.
    /// </summary>
    private const string ENCRYPTION_KEY = "YOUR_CONFIG_ENCRYPTION_KEY";

    /// <summary>
    /// Twelve entries, each built from two names and a number; the numbers never rise down the
    /// list, going 100, 90, 80 and so on to 0. The array is created once per instance, and GetMixes
    /// returns this same array every time, so an element changed by one caller changes for all
    /// callers.
    /// </summary>
    private readonly Mix[] _cachedMixes = new Mix[]
    {
        new Mix(new MixData("M5", "M5", 100)),
        new Mix(new MixData("M5", "SuperFood", 90)),
        new Mix(new MixData("M5", "MTL", 80)),
        new Mix(new MixData("M5", "M4V", 70)),
        new Mix(new MixData("M5", "M4H", 70)),
        new Mix(new MixData("MTL", "MTL", 60)),
        new Mix(new MixData("MTL", "M4V", 50)),
        new Mix(new MixData("MTL", "M4H", 50)),
        new Mix(new MixData("M4V", "M4V", 40)),
        new Mix(new MixData("M4V", "M4H", 40)),
        new Mix(new MixData("M4H", "M4H", 40)),
        new Mix(new MixData("M5", "FoodChip", 0)),
    };

    /// <summary>
    /// Public and static, so every instance shares this list. GetPatterns reads it only on its
    /// first call, so entries added or removed after that never reach the cached Pattern array.
    /// </summary>
    public static List<PatternData> TBPatterns;
	/// <summary>
	/// Gets its value from allCombos at the end of the static constructor. Each instance copies it
	/// into _cachedOneOffPatterns once, on the first GetOneOffPatterns call.
	/// </summary>
	public static List<PatternData> TBOneOffPatterns;
	
	/// <summary>
	/// Stays null until GetPatterns first runs. A null check is the only thing that triggers a
	/// build, so setting this back to null makes the next call rebuild from TBPatterns.
	/// </summary>
	private Pattern[] _cachedPatterns;
	private Pattern[] _cachedOneOffPatterns;

    /// <summary>
    /// Runs once, before the type is first used, so both lists exist before any instance's Awake or
    /// Start reads them. Each offset is an {x, y} step from an origin cell that the entry never
    /// lists. For example, M4_H_Color lists (1,0),(2,0),(3,0), which together with the origin makes
    /// four cells in a row.
    /// </summary>
    static TBDataAssistant()
    {
        // Holds horizontal and vertical runs of three to five, five-cell T, L and plus shapes, and
        // two-cell pairs. Runs of three and four pass null for both algorithm keys, while the
        // other _Color entries name LinearFillWithIntersections and MatchingLine. The two pair
        // entries differ: they take their axes from MatchableItem.ConvertIntToMatchableAxis(8),
        // pass FloodFill with an empty reverse key, and set the last flag to false.
        TBPatterns = new List<PatternData>
        {
            new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 } }, Chip.PatternMatchingAxes(), 30, 0, null, null, true),
            new PatternData("M4_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 }, new[] { 3, 0 } }, Chip.PatternMatchingAxes(), 25, 7, null, null, true),
            new PatternData("M5_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 }, new[] { 3, 0 }, new[] { 4, 0 } }, Chip.PatternMatchingAxes(), 10, 8, "LinearFillWithIntersections", "MatchingLine", true),
	
            new PatternData("M3_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 } }, Chip.PatternMatchingAxes(), 30, 0, null, null, true),
            new PatternData("M4_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { 0, 3 } }, Chip.PatternMatchingAxes(), 25, 6, null, null, true),
            new PatternData("M5_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { 0, 3 }, new[] { 0, 4 } }, Chip.PatternMatchingAxes(), 10, 8, "LinearFillWithIntersections", "MatchingLine", true),
        
            new PatternData("MTL_T_Top_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 }, new[] { 1, 1 }, new[] { 1, 2 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            new PatternData("MTL_T_Left_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { 1, 1 }, new[] { 2, 1 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            new PatternData("MTL_T_Right_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 }, new[] { 2, -1 }, new[] { 2, 1 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            new PatternData("MTL_T_Bottom_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { -1, 2 }, new[] { 1, 2 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            new PatternData("MTL_L_tl_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { 1, 0 }, new[] { 2, 0 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true), 
            new PatternData("MTL_L_tr_Color", new List<int[]>{ new[] { 2, 1 }, new[] { 2, 2 }, new[] { 1, 0 }, new[] { 2, 0 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            new PatternData("MTL_L_bl_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 2 }, new[] { 1, 2 }, new[] { 2, 2 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true), 
            new PatternData("MTL_L_br_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 0 }, new[] { 2, -1 }, new[] { 2, -2 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true), 
            new PatternData("MTL_Plus_Color", new List<int[]>{ new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, -1 }, new[] { 0, 1 } }, Chip.PatternMatchingAxes(), 15, 1, "LinearFillWithIntersections", "MatchingLine", true),
            
            new PatternData("PairH_CombinableDrop", new List<int[]>{ new[] { 1, 0 } }, MatchableItem.ConvertIntToMatchableAxis(8), 35, 20, "FloodFill", string.Empty, false),
            new PatternData("PairV_CombinableDrop", new List<int[]>{ new[] { 0, 1 } }, MatchableItem.ConvertIntToMatchableAxis(8), 35, 20, "FloodFill", string.Empty, false),
        };
        
        // Each entry reuses a base pattern's name and first number, sets the second number to 0,
        // and passes string.Empty for both keys. It also adds a ninth argument of two offsets. One
        // of these is the origin or one of the entry's cells, and moving that cell to the other
        // offset turns the entry into its named base shape, sometimes shifted. Example:
        // (1,0),(2,-1) with (2,-1) moved to (2,0) gives origin,(1,0),(2,0), which is M3_H_Color.
        List<PatternData> allCombos = new List<PatternData>();
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, -1 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, -1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 3, 0 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 1 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, 1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, -1 }, new[] { 2, 0 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, -1 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 2, 0 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 1 }, new[] { 1, 0 }}));
        // Here the origin is the cell that moves. Shifting it from (0,0) to (0,-1) gives
        // (0,-1),(1,-1),(2,-1), a horizontal three one row off the base shape.
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, -1 }, new[] { 2, -1 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 0, -1 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 2, 1 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M3_H_Color", new List<int[]>{ new[] { 2, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 1, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 3 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { -1, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 0, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 1 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { -1, 1 }, new[] { 0, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 1 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 1, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 1, 0 }}));
        // Here the origin is the second offset of the pair, so the cell moves to (-1,0). That
        // gives (-1,0),(-1,1),(-1,2), a vertical three one column left of the base shape.
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { -1, 1 }, new[] { -1, 2 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 0 }, new[] { 0, 0 }}));
        allCombos.Add(new PatternData("M3_V_Color", new List<int[]>{ new[] { 0, 2 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 30, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M4_H_Color", new List<int[]>{ new[] { 1, -1 }, new[] { 2, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, -1 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("M4_H_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 2, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 1 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("M4_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, -1 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, -1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M4_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 1 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, 1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M4_V_Color", new List<int[]>{ new[] { -1, 1 }, new[] { 0, 2 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 1 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M4_V_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 0, 2 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 1 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("M4_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { -1, 2 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M4_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 1, 2 }, new[] { 0, 3 }}, Chip.PatternMatchingAxes(), 25, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M5_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, -1 }, new[] { 3, 0 }, new[] { 4, 0 }}, Chip.PatternMatchingAxes(), 10, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, -1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M5_H_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 1 }, new[] { 3, 0 }, new[] { 4, 0 }}, Chip.PatternMatchingAxes(), 10, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, 1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("M5_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { -1, 2 }, new[] { 0, 3 }, new[] { 0, 4 }}, Chip.PatternMatchingAxes(), 10, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("M5_V_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 1, 2 }, new[] { 0, 3 }, new[] { 0, 4 }}, Chip.PatternMatchingAxes(), 10, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("MTL_T_Top_Color", new List<int[]>{ new[] { 1, -1 }, new[] { 2, 0 }, new[] { 1, 1 }, new[] { 1, 2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 1, -1 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("MTL_T_Left_Color", new List<int[]>{ new[] { -1, 1 }, new[] { 0, 2 }, new[] { 1, 1 }, new[] { 2, 1 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 1 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("MTL_T_Right_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 3, 0 }, new[] { 2, -1 }, new[] { 2, 1 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 3, 0 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("MTL_T_Bottom_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 3 }, new[] { -1, 2 }, new[] { 1, 2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 3 }, new[] { 0, 2 }}));
        // Moving the origin to (0,1) gives (0,1),(0,2),(0,3),(1,1),(2,1). This is the base
        // MTL_L_tl corner shifted down one row.
        allCombos.Add(new PatternData("MTL_L_tl_Color", new List<int[]>{ new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 1 }, new[] { 2, 1 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 0, 1 }}));
        allCombos.Add(new PatternData("MTL_L_tl_Color", new List<int[]>{ new[] { 1, 1 }, new[] { 1, 2 }, new[] { 2, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 0 }, new[] { 1, 0 }}));
        allCombos.Add(new PatternData("MTL_L_tr_Color", new List<int[]>{ new[] { 2, 1 }, new[] { 2, 2 }, new[] { 1, 0 }, new[] { 3, 0 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 3, 0 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("MTL_L_tr_Color", new List<int[]>{ new[] { 2, 1 }, new[] { 2, 2 }, new[] { 1, 0 }, new[] { 2, -1 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, -1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("MTL_L_bl_Color", new List<int[]>{ new[] { 0, 1 }, new[] { -1, 2 }, new[] { 1, 2 }, new[] { 2, 2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { -1, 2 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("MTL_L_bl_Color", new List<int[]>{ new[] { 0, 1 }, new[] { 0, 3 }, new[] { 1, 2 }, new[] { 2, 2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 0, 3 }, new[] { 0, 2 }}));
        allCombos.Add(new PatternData("MTL_L_br_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 2, 1 }, new[] { 2, -1 }, new[] { 2, -2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 2, 1 }, new[] { 2, 0 }}));
        allCombos.Add(new PatternData("MTL_L_br_Color", new List<int[]>{ new[] { 1, 0 }, new[] { 3, 0 }, new[] { 2, -1 }, new[] { 2, -2 }}, Chip.PatternMatchingAxes(), 15, 0, string.Empty, string.Empty, true, new List<int[]>{ new[] { 3, 0 }, new[] { 2, 0 }}));
        // Assigned only after every Add has run, so TBOneOffPatterns never holds a partly filled
        // list.
        TBOneOffPatterns = allCombos;
    }
    
    /// <summary>
    /// The ProfilingHelper Begin and Finish calls surround all of this method's work, base.Awake
    /// included, under the same name.
    /// </summary>
    protected override void Awake()
	{
		ProfilingHelper.BeginAwake("TBDataAssistant");

		base.Awake();

        // Assigned after base.Awake, so this two-processor list replaces any list the base may set
        // there.
        analyticsProcessors = new List<IAnalyticsEventProcessor>();
        analyticsProcessors.Add(new VortexAnalyticsEventProcessor());
        analyticsProcessors.Add(new FabricAnalyticsProcessor());

		ProfilingHelper.FinishAwake("TBDataAssistant");
	}
    

    /// <summary>
    /// Unity runs Start after Awake. Calling the getters here builds both Pattern caches up front
    /// instead of on their first use elsewhere; the getters still work if called before this.
    /// </summary>
    void Start()
    {
        GetPatterns();
        GetOneOffPatterns();
        GetMixes();
    }

    /// <summary>
    /// Builds the array lazily, one Pattern per TBPatterns entry in the same order, and returns the
    /// same array on every later call.
    /// </summary>
    public override Pattern[] GetPatterns()
    {
        if (_cachedPatterns == null)
        {
            // The array is sized from the list's Count at this moment, so the cache matches the
            // list exactly as it stood on the first call.
            _cachedPatterns = new Pattern[TBPatterns.Count];
            for (int i = 0; i < TBPatterns.Count; i++)
            {
                PatternData patternData = TBPatterns[i];
                // Each entry's algorithm keys are looked up here; a null key, as the three and
                // four runs have, is passed to both lookups just like a named one.
                _cachedPatterns[i] = new Pattern(patternData,
                                                 ObviLiaPattern.LookupAdditionalMatchingAlgorithm(patternData.AdditionalMatchingAlgorithmKey),
                                                 ObviLiaPattern.LookupReverseMatchingAlgorithm(patternData.ReverseMatchingAlgorithmKey));
            }
        }
        return _cachedPatterns;
    }
    
    /// <summary>
    /// Works like GetPatterns but reads TBOneOffPatterns, whose entries all pass string.Empty as
    /// both keys.
    /// </summary>
    public override Pattern[] GetOneOffPatterns()
    {
        if (_cachedOneOffPatterns == null)
        {
            _cachedOneOffPatterns = new Pattern[TBOneOffPatterns.Count];
            for (int i = 0; i < TBOneOffPatterns.Count; i++)
            {
                PatternData patternData = TBOneOffPatterns[i];
                _cachedOneOffPatterns[i] = new Pattern(patternData,
                                                       ObviLiaPattern.LookupAdditionalMatchingAlgorithm(patternData.AdditionalMatchingAlgorithmKey),
                                                       ObviLiaPattern.LookupReverseMatchingAlgorithm(patternData.ReverseMatchingAlgorithmKey));
            }
        }
        return _cachedOneOffPatterns;
    }

    /// <summary>
    /// Returns the field itself rather than a copy.
    /// </summary>
    public override Mix[] GetMixes()
    {
        return _cachedMixes;
    }

    /// <summary>
    /// The editor always reads the bundled Config resource. A player build first tries Config.txt
    /// under persistentDataPath and falls back to the resource if reading fails for any reason.
    /// Both sources go through Decrypt, so the bundled resource must be stored in the same
    /// encrypted form that SaveConfigString writes.
    /// </summary>
    public override string GetConfigString()
    {
        string configText = string.Empty;

        if (Application.isEditor)
        {
            configText = (Resources.Load("Config") as TextAsset).text;
        }
        else
        {
            // The catch takes every exception, including a missing file before the first save, and
            // substitutes the resource text instead of rethrowing.
            try
            {
                configText = System.IO.File.ReadAllText(Application.persistentDataPath + "/Config.txt");
            }
            catch
            {
                configText = (Resources.Load("Config") as TextAsset).text;
            }
        }

        // Decrypts whichever text was chosen above, using the same key as SaveConfigString.
        return EVDEFEN.ProtocolPolicy.Instance.Cryptography().Decrypt(configText, ENCRYPTION_KEY);
    }

    /// <summary>
    /// Encrypts the data and overwrites Config.txt. In a player build, the next GetConfigString
    /// call reads this file back; in the editor, GetConfigString ignores this file and reads the
    /// resource.
    /// </summary>
    public override void SaveConfigString(string configData)
    {
        // Makes sure the file's parent directory exists before writing. If it already exists,
        // CreateDirectory does nothing.
        System.IO.Directory.CreateDirectory(PathAssistant.GetParent(Application.persistentDataPath + "/Config.txt"));
        System.IO.File.WriteAllText(Application.persistentDataPath + "/Config.txt", EVDEFEN.ProtocolPolicy.Instance.Cryptography().Encrypt(configData, ENCRYPTION_KEY));
    }
}

/*
 * Fills black texels in the scene's lightmaps with the colour of a neighbouring non-black texel,
 * so colour spreads outward one texel per pass, and can then paint any black that is left with a
 * fixed colour. A run starts from an inspector checkbox that Update polls, since the class also
 * runs in edit mode, or once in Start when m_runTimeBleedOnLoad is set. DoColorBleed collects the
 * far lightmaps through getSceneLightMapTextures and calls BleedLM on each texture,
 * bleedPixelThickness times plus one fill pass. The results go into the textures in memory and
 * back into LightmapSettings.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightMapColorBleed : MonoBehaviour {

    [Tooltip("Click this to process color bleed on the lightmap textures for current scene (may take a while, DOES NOT save to disk)")]
    public bool m_doColorBleedNow;
    [Tooltip("only works at non run time")]
    public bool andSaveToEXR;
    public bool saveWithGamma;
    public bool saveWithLinear;
    [Tooltip("Set this to have it run automatically on a level's LM's after the scene loads")]
    public bool m_runTimeBleedOnLoad;

    [Tooltip("How many color bleed, default should be 1 or 2... more will take longer 1=1 iteration")]
    public int bleedPixelThickness = 1;
    [Tooltip("Fill remaining black pixels with color of your choice")]
    public bool fillBlack;
    public Color fillBlackColor = Color.white;

    [Tooltip("Fill remaining black pixels with color of your choice")]
    public bool useSavePathOverRide;
    public string SavePathOverRide = "/Game/";

    public bool showMagentaTEST;
    [Tooltip("Reset Color Bleed. Note:- don't do this unless colorBleed crashed/error'd, and got stuck with the processing checkbox stuck ON.")]
    public bool m_RESET_SCRIPT;

    /// <summary>
    /// Filled by getSceneLightMapTextures so that index i matches LightmapSettings.lightmaps[i],
    /// which BleedLM relies on when it writes the result back.
    /// </summary>
    private Texture2D[] m_lightmapArray;
    /// <summary>
    /// True for the length of DoColorBleed, so Update won't start a second run; reset() clears it.
    /// </summary>
    private bool processing;

    /// <summary>
    /// Clears the trigger checkboxes when the component is enabled, so a run box left ticked
    /// doesn't start a bleed straight away.
    /// </summary>
    void OnEnable() {
        reset();
    }

    void Start() {
        if (m_runTimeBleedOnLoad) {
            Debug.Log("DoColorBleed()");
            DoColorBleed();
        }
    }

    private void DoColorBleed() {
        Debug.Log("Starting Lightmap Color Bleed");
        // TickCount is in milliseconds, so the difference taken after the loops is the elapsed
        // time that gets logged.
        int tS = System.Environment.TickCount;
        processing = true;
        int numPixels = 0;

        // get lightmap array
        Debug.Log("Bleed, getting textures for this scene...");
        getSceneLightMapTextures();
        Debug.Log("Bleed, num lightmap textures found = " + m_lightmapArray.Length);
        if (m_lightmapArray.Length > 0) {
            for (int i = 0; i < m_lightmapArray.Length; i++) {
                Debug.Log("Bleed, processing texture = " + m_lightmapArray[i].name + "  bleed thickness=" + bleedPixelThickness);
                // loop for thickness
                for (int thicknessLoop = 0; thicknessLoop < bleedPixelThickness; thicknessLoop++) {
                    numPixels += BleedLM(i); // bleed the light map
                }
                // load for fill pass
                if (fillBlack) {
                    // The fill pass comes after all bleed passes, so fillBlackColor only reaches
                    // texels that no bleed pass coloured.
                    numPixels += BleedLM(i, true);
                }
            }
        }
        tS = System.Environment.TickCount - tS;
        // numPixels counts passes that changed a texture, not pixels. For example, 2 textures with
        // thickness 2, where all 4 bleed passes change something and fill is off, gives 4 / 2 = 2.
        Debug.Log("Finished Lightmap Color Bleed, scene textures processed =" + numPixels / bleedPixelThickness + ", time taken(ms) = " + tS);
        processing = false;
    }

// i=lightmap index
    private int BleedLM(int i, bool blackPass = false)
    {
        // make a working copy, and a modify target
        Texture2D lm = m_lightmapArray[i];
        // Neighbours are read from this copy while writes go to lm. A texel coloured in this pass
        // therefore can't act as a source for its neighbours until the next pass.
        Texture2D source = Object.Instantiate<Texture2D>(lm); // duplicate it
        uint width = (uint)lm.width;
        uint height = (uint)lm.height;

        bool modified = false;
        // Bleed passes skip a one-texel border so that w±1 and h±1 stay inside the texture; for a
        // width of 512, w runs from 1 to 510. The fill pass reads no neighbours and covers every
        // texel.
        int blackPassLowerPixelCutOff = 1;// bleed into border
        if (blackPass) blackPassLowerPixelCutOff = 0;// bleed into border
                                                     // spin through width and height
        for (int w = blackPassLowerPixelCutOff; w < width - blackPassLowerPixelCutOff; w++)
        {
            for (int h = blackPassLowerPixelCutOff; h < height - blackPassLowerPixelCutOff; h++)
            {
                // examine our source texture, check for black pixels
                Color c = source.GetPixel(w, h);
                // Only texels equal to Color.black, alpha included, count as empty.
                if (c == Color.black) {
                    // see if the area around this pixel is white, if true, then set to white
                    if (blackPass)
                    {
                        // fill pass is after the colour bleed
                        lm.SetPixel(w, h, fillBlackColor); // fill the colour, we have the bleed working there is no color left to bleed in
                        modified = true;
                    }
                    else
                    {
                        // not blakc pass
                        Color c2 = Color.white;
                        bool found = false;
                        // Orthogonal neighbours are tried in the order right, left, up, down. The
                        // first non-black one supplies c2 and ends the search.
                        if ((c2 = source.GetPixel((w + 1), h)) != Color.black)
                        {// 1
                            found = true;
                        }
                        else if ((c2 = source.GetPixel((w - 1), h)) != Color.black)
                        {// 2
                            found = true;
                        }
                        else if ((c2 = source.GetPixel(w, (h + 1))) != Color.black)
                        {// 3
                            found = true;
                        }
                        else if ((c2 = source.GetPixel(w, (h - 1))) != Color.black)
                        {// 4
                            found = true;
                        }
                        // include diagonals
                        if (!found)
                        {
                            if ((c2 = source.GetPixel((w + 1), (h + 1))) != Color.black)
                            {// 1
                                found = true;
                            }
                            else if ((c2 = source.GetPixel((w + 1), (h - 1))) != Color.black)
                            {// 2
                                found = true;
                            }
                            else if ((c2 = source.GetPixel((w - 1), (h + 1))) != Color.black)
                            {// 3
                                found = true;
                            }
                            else if ((c2 = source.GetPixel((w - 1), (h - 1))) != Color.black)
                            {// 4
                                found = true;
                            }
                        }
                        // if found a colour, set it
                        if (found)
                        {
                            if (showMagentaTEST)
                            {
                                // Paints each newly bled texel magenta instead, which makes the
                                // ring added by each pass visible.
                                lm.SetPixel(w, h, Color.magenta);// for debugging
                            }
                            else
                            {
                                // bleed colour into lightmap
                                lm.SetPixel(w, h, c2);
                            }
                            modified = true;
                        }// found
                    }// bleeder pass else
                }
            }// width loop
        }// height loop
        if (modified) {
            Debug.Log("    Bleed, modified pixels, writing tex back to UnityLightmap / video RAM");
            // Apply uploads the SetPixel changes to the GPU texture; without it the edits stay
            // only in CPU memory.
            lm.Apply();
            LightmapSettings.lightmaps[i].lightmapFar = lm; // send the new tex into the current scene
        } else {
            Debug.Log("    Bleed, nothing modified");
        }
        // DestroyImmediate is used because this can run in edit mode, where Object.Destroy is not
        // allowed.
        Object.DestroyImmediate(source);
        // Returns 1 if any texel changed and 0 otherwise; DoColorBleed adds these up.
        return (modified == true) ? 1 : 0;
    }

    /// <summary>
    /// Takes the far texture of each LightmapData entry. When the scene has no lightmaps, the array
    /// keeps its previous value, which is null before the first call.
    /// </summary>
    public void getSceneLightMapTextures()
    {
        if (LightmapSettings.lightmaps.Length > 0)
        {
            int count = LightmapSettings.lightmaps.Length;
            m_lightmapArray = new Texture2D[count];
            for (int i = 0; i < count; i++)
            {
                m_lightmapArray[i] = LightmapSettings.lightmaps[i].lightmapFar;
            }
        }
    }

    void Update() {
        // The checkbox acts as a one-shot button: it is cleared after the run, so each tick starts
        // exactly one bleed.
        if (processing == false && m_doColorBleedNow == true) {
            Debug.Log("DoColorBleed()");
            DoColorBleed();
            m_doColorBleedNow = false;
        }
        if (m_RESET_SCRIPT == true) {
            reset();
        }

    }

    /// <summary>
    /// Puts the component back to idle by clearing both trigger checkboxes and the processing flag.
    /// </summary>
    private void reset() {
        Debug.Log("Reset Color Bleed. Note:- don't do this unless colorBleed crashed/error'd, and got stuck with the processing checkbox stuck ON.");
        m_RESET_SCRIPT = false;
        m_doColorBleedNow = false;
        processing = false;
    }

}

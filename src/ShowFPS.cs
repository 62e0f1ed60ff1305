/*
 * Shows frame-rate figures in a TextMeshPro label: the lowest recent rate, a window average or the
 * raw rate, the target, and optionally the share of frames that met the target. Start sizes the
 * averaging window from Game's FPS target and sets Application.targetFrameRate. Update measures
 * frame time with real time, fills a ring buffer and rewrites the label only when its text
 * changes. OnLevelWasLoaded resets the good and failed frame counts.
 */
using TMPro;
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    public bool showPercentTargetFPS = false;
    public float fpsRaw = 0f;
    public float fpsSmooth = 0f;
    public TextMeshProUGUI tmpText;
    public bool showFPS = true;
    public bool showSmooth = true;
    int lowestRecentFPS = 60;
    float lastTime = 0;
    float[] average;
    int averageIndex = 0;
    int FPSgood = 0;
    int FPSfail = 0;
    string fpsText = string.Empty;
    string percentText = string.Empty;
    float lowestTimer = 0.5f;
    int fpsTarg = 60;

    private float oldTime = 0;

    void Start()
    {
        if (!showFPS)
        {
            tmpText.gameObject.SetActive(false);
        }
        int avgSize = 60; // this defines the magnitude of smoothing
        if (MonoService<Game>.Instance != null)
        {
            fpsTarg = avgSize = MonoService<Game>.Instance.FPS_target;
        }
        Application.targetFrameRate = fpsTarg;
        // Guards against a zero target, which would make an empty window and a divide by zero in
        // Update.
        if (avgSize == 0)
        {
            avgSize = 60;
            fpsTarg = 60;
        }
        average = new float[avgSize];

        for (int i = 0; i < average.Length; ++i)
        {
            average[i] = 0;
        }
    }

    public void OnLevelWasLoaded()
    {
        FPSgood = FPSfail = 0;
    }

    void Update()
    {
        if (!showFPS)
        {
            return;
        }
        if (tmpText != null)
        {
            string t = string.Empty;

            float currTime = Time.realtimeSinceStartup;
            float dTime = currTime - oldTime;
            oldTime = currTime;

            // oldTime now equals currTime, so frames where the real clock reads zero or runs
            // backwards are skipped.
            if (oldTime > 0 && dTime >= 0)
            {
                int count = average.Length;

                // The ring buffer is written backwards, so with a window of 60 the index goes 0,
                // 59, 58 and so on. Slots still at zero pull the average down: one 0.016 s frame
                // in 60 slots averages about 0.00027 s and shows about 3750.
                average[averageIndex] = dTime;
                averageIndex--;
                if (averageIndex < 0)
                {
                    averageIndex = average.Length - 1;
                }

                float fAverage = 0;

                float avg = 0;

                // calc averaged framerate, takes 1/target of a second for values to move
                for (int i = 0; i < count; i++)
                {
                    avg += average[i];
                }

                avg /= count;

                if (count > 0)
                {
                    fAverage = 1f / avg;
                }

                // raw framerate
                fpsRaw = 1 / dTime;

                // Exponential smoothing that moves 20% of the way to the raw rate each frame.
                fpsSmooth += (fpsRaw - fpsSmooth) * 0.2f;

                if (showSmooth)
                {
                    // The average text refreshes only every 16th frame, and the raw text every
                    // 8th.
                    if ((Time.frameCount & 15) == 0)
                    {
                        fpsText = string.Format("{0:0.0}", fAverage);
                    }
                }
                else
                {
                    if ((Time.frameCount & 7) == 0)
                    {
                        fpsText = string.Format("{0:0.0}", fpsRaw);
                    }
                }

                // recents
                int recentFPSnow = (int)fpsRaw;
                if (lowestTimer > 0f)
                {
                    lowestTimer -= Time.deltaTime;
                }

                // The minimum resets every half second: a lower rate replaces it at once, and when
                // the timer runs out the current rate becomes the new minimum.
                if (recentFPSnow < lowestRecentFPS || lowestTimer <= 0f)
                {
                    lowestRecentFPS = recentFPSnow;
                    lowestTimer = 0.5f;
                }

                if (showPercentTargetFPS)
                {
                    int okFPS = (int)fpsRaw + 2;// add some room below target.
                    if (okFPS > 5)// not on start
                    {
                        string rentPage = string.Empty;
                        if (MonoService<UIAssistant>.HasInstance())
                        {
                            rentPage = MonoService<UIAssistant>.Instance.GetCurrentPage().ToLower();
                        }

                        // Loading, facebook and settings pages are left out; on them the counts
                        // reset and the percent shows N/A.
                        if (!rentPage.ToLower().Equals("loading") &&
                        !rentPage.ToLower().Contains("facebook") &&
                        !rentPage.ToLower().Contains("settings"))
                        {
                            // With a target of 60, a raw 58.5 becomes 58+2 = 60 and counts as
                            // good, while 57.9 becomes 59 and fails.
                            if (okFPS >= fpsTarg)
                            {
                                FPSgood++;
                            }
                            else
                            {
                                FPSfail++;
                            }
                        }
                        else
                        {
                            FPSgood = FPSfail = 0;
                            percentText = "    N/A";
                        }
                    }
                    if ((Time.frameCount & 31) == 0)
                    {
                        int total_frames = (FPSgood + FPSfail);
                        if (total_frames > 0)
                        {

                            // Truncated integer percent, recomputed every 32nd frame: 45 good
                            // frames out of 64 gives 4500/64 = 70%.
                            int percent = (FPSgood * 100) / total_frames;
                            percentText = "    " + percent.ToString() + "%";
                        }
                    }
                }
                // The display shows the lowest recent rate, the current rate, the target, then the
                // percent of good frames when that option is on.
                t = lowestRecentFPS.ToString() + "  " + fpsText + "  Trg:" + fpsTarg.ToString() + (showPercentTargetFPS ? percentText : string.Empty);


                // Skips assigning text that is already shown.
                if (t != string.Empty && t != tmpText.text)
                {
                    tmpText.text = t;
                }
            }
        }
    }

}

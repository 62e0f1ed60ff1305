using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts frames over UpdateInterval seconds of real time, so time scale has no effect.
/// </summary>
public class FrameRateCounter : MonoBehaviour
{

    protected Action OnUpdateInterval;

    // The update interval of which to sample the framerate, in seconds 
    public float UpdateInterval = 1.0f; // In seconds.

    private float _lastUpdateTimestamp;
    protected float m_LastInterval; // Last interval end time
    protected int m_Frames = 0; // Frames over current interval

    public float TotalTimeTracked = 0f;
    public int TotalFramesTracked = 0;


    /// <summary>
    /// Reset restores float.MaxValue, which turns the gap check off.
    /// </summary>
    public float IntervalDurationIgnoreThreshold = float.MaxValue;


    public float FPS; // Current framerate, safe to read this from other classes.

    public float MinFPS = float.MaxValue;
    public float MeanFPS = 0.0f; // Mean framerate across all framerates.

    protected virtual void Start()
    {
        Reset();
    }

    public void Reset()
    {
        m_LastInterval = Time.realtimeSinceStartup;
        m_Frames = 0;

        MinFPS = float.MaxValue;

        MeanFPS = 0.0f;

        TotalFramesTracked = 0;

        TotalTimeTracked = 0;

        IntervalDurationIgnoreThreshold = float.MaxValue;
    }

    protected virtual void Update()
    {
        ++m_Frames;

        float timeNow = Time.realtimeSinceStartup;

        // Ignore long intervals due to iOS backgrounding and what not.
        if (timeNow - _lastUpdateTimestamp > IntervalDurationIgnoreThreshold)
        {
            // The interval is restarted and those frames are left out of every statistic.
            m_Frames = 0;
            m_LastInterval = timeNow;
        }
        else if (timeNow > (m_LastInterval + UpdateInterval))
        {
            if (timeNow - m_LastInterval > 0)
            {
                // For example, 45 frames over 1.5 s gives 30 FPS.
                FPS = m_Frames / (timeNow - m_LastInterval);

                MinFPS = Mathf.Min(FPS, MinFPS);

                TotalTimeTracked += timeNow - m_LastInterval;

                TotalFramesTracked += m_Frames;

                // This is total frames over total time, so longer intervals weigh more than short
                // ones.
                MeanFPS = TotalFramesTracked / TotalTimeTracked;

                if (OnUpdateInterval != null)
                {
                    OnUpdateInterval();
                }

                m_Frames = 0;
                m_LastInterval = timeNow;
            }
        }

        _lastUpdateTimestamp = timeNow;
    }

}

using System;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// A persistent core class that provides global access to static data.
/// </summary>
public abstract class DataAssistant : MonoService<DataAssistant>
{
    #region Public Fields

    public StringIntPair[] SuperfoodMeterValues;

    #endregion


    #region Protected Fields

    protected List<IAnalyticsEventProcessor> analyticsProcessors;

    #endregion


    #region Public Methods and Operators

    /// <summary>
    /// The board's match patterns, near-miss (hint) patterns and mix table, and the settings text
    /// read and written by IniParser.JsonIniParser: the game's subclass supplies them.
    /// </summary>
    public abstract Pattern[] GetPatterns();

    public abstract Pattern[] GetOneOffPatterns();

    public abstract Mix[] GetMixes();

    public abstract string GetConfigString();

    public abstract void SaveConfigString(string configData);

    public virtual void DispatchEventFromMonitor(EventMonitor monitor)
    {
        if (monitor != null)
        {
            // Each processor gets the same monitor in list order; an exception thrown by one stops
            // the rest.
            analyticsProcessors.ForEach(processor => { processor.DispatchEventFromMonitor(monitor); });
        }
        else
        {
            Log.Error("monitor is NULL!", new object[] { });
        }
    }

    #endregion


    #region Classes

    /// <summary>
    /// Serializable so Unity can save and edit these pairs in the Inspector.
    /// </summary>
    [Serializable]
    public class StringIntPair
    {
        #region Public Fields

        public string Key;
        public int Value;

        #endregion
    }

    #endregion
}

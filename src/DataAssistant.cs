using System;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// A persistent core class that provides global access to static data.
/// </summary>
public class DataAssistant : MonoService<DataAssistant>
{
    #region Public Fields

    public StringIntPair[] SuperfoodMeterValues;

    #endregion


    #region Protected Fields

    protected List<IAnalyticsEventProcessor> analyticsProcessors;

    #endregion


    #region Public Methods and Operators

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

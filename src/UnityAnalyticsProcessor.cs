/*
 * Sends an allowed event to Unity Analytics in batches. Fields that pass the name filter are
 * queued. The queue is then drained into packages that each start with the same GUID under
 * "UniqueId", so the separate CustomEvent calls for one event can be matched up. A failed send is
 * logged and does not stop the remaining batches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine.Analytics;

// Unity Analytics has a 10 property limit per event dispatch. We dispatch the same set of field but with a unique ID until all fields are dispatched.

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class UnityAnalyticsProcessor : AnalyticsEventProcessor
{
    public UnityAnalyticsProcessor(AnalyticsEventProcessor.AllowanceDeterminant eventDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<int> eventIdCollection = null, AnalyticsEventProcessor.AllowanceDeterminant fieldDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<String> fieldIdCollection = null)
        : base(eventDeterminant, eventIdCollection)
    {
        this._fieldAllowanceDeterminant = fieldDeterminant;

        // A null field collection leaves the set empty. Whitelist then sends no fields, and
        // Blacklist sends them all.
        if (fieldIdCollection != null)
        {
            foreach (String fieldName in fieldIdCollection)
            {
                this._fieldNames.Add(fieldName);
            }
        }
    }

    /// <summary>
    /// All, and any value outside the enum, allow every field.
    /// </summary>
    private Boolean AllowFieldToDispatch(String key)
    {
        switch (this._fieldAllowanceDeterminant)
        {
            case AnalyticsEventProcessor.AllowanceDeterminant.Blacklist:
                return !this._fieldNames.Contains(key);
            case AnalyticsEventProcessor.AllowanceDeterminant.Whitelist:
                return this._fieldNames.Contains(key);
            default:
                return true;
        }
    }



    protected override void DispatchData(EventMonitor monitor)
    {
        // One GUID is made per event and shared by all of its batches.
        String guid = Guid.NewGuid().ToString();

        // The queue order sets the batch order: bools, integers, floats, strings, then dates. The
        // 16 is only the starting capacity.
        Queue<KeyValuePair<String,object>> relevantDataToDispatch = new Queue<KeyValuePair<String, object>>(16);

        foreach (KeyValuePair<String, Boolean?> bools in monitor.BoolData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            // Values are boxed, so a nullable with no value becomes a null object.
            relevantDataToDispatch.Enqueue(new KeyValuePair<String, object>(bools.Key, bools.Value));
        }

        foreach (KeyValuePair<String, Int32?> integers in monitor.IntegerData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            relevantDataToDispatch.Enqueue(new KeyValuePair<String, object>(integers.Key, integers.Value));
        }

        foreach (KeyValuePair<String, Single?> floats in monitor.FloatData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            relevantDataToDispatch.Enqueue(new KeyValuePair<String, object>(floats.Key, floats.Value));
        }

        foreach (KeyValuePair<String, String> strings in monitor.StringData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            relevantDataToDispatch.Enqueue(new KeyValuePair<String, object>(strings.Key, strings.Value));
        }

        foreach (KeyValuePair<String, String> dates in monitor.DateTimeData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            relevantDataToDispatch.Enqueue(new KeyValuePair<String, object>(dates.Key, dates.Value));
        }

        Dictionary<String, Object> eventDataPackage = new Dictionary<String, Object>(16);

        // For example, 20 allowed fields give batches of 9, 9 and 2 fields, sent as three calls
        // with 10, 10 and 3 entries. With no allowed fields the loop never runs, and nothing is
        // sent, not even the ID.
        while (relevantDataToDispatch.Any())
        {
            // The dictionary was cleared at the end of the previous pass, so this Add succeeds
            // each time. Field keys within a batch must be distinct and must not be "UniqueId",
            // because Dictionary.Add throws on a duplicate key.
            eventDataPackage.Add(_eventUniqueIdKey, guid);

            for (int i = 0; i < _unityFieldCountLimit - 1; i++) // Unity analytics field count limit is 10, and we've already added 1 ( 9 remain )
            {
                // The last batch can be shorter once the queue runs out.
                if (relevantDataToDispatch.Any())
                {
                    KeyValuePair<String, object> dispatchPackage = relevantDataToDispatch.Dequeue();

                    eventDataPackage.Add(dispatchPackage.Key, dispatchPackage.Value);
                }
            }
                
            // The event name sent is the numeric event ID written as a decimal string.
            AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(monitor.EventID.ToString(), eventDataPackage);

            // A failed batch is logged and not retried, and the loop goes on to the next one.
            if (result != AnalyticsResult.Ok)
            {
                Log.ErrorThreadSafe($"Failed to send Unity analytics data: {result.ToString()}");
            }

            // ICollection Clear calls Array.Clear, so at most we are iterating a 10 index array 
            eventDataPackage.Clear();
        }
    }

    //  Assigned on construction
    private readonly AnalyticsEventProcessor.AllowanceDeterminant _fieldAllowanceDeterminant;
    private readonly HashSet<String> _fieldNames = new HashSet<String>();

    //  Final fields
    private const String _eventUniqueIdKey = "UniqueId";
    private const Int32 _unityFieldCountLimit = 10;
}

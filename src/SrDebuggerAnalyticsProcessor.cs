/*
 * Formats allowed events like the logging processor, with two differences. It adds a second filter
 * on field names, and it puts each event on a single line with fields separated by two tabs. Each
 * dispatched event appends one string to the static LogCache, which
 * SrDebuggerPerformanceTextDisplay reads. Event filtering happens in the base class, and field
 * filtering happens through AllowFieldToDispatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class SrDebuggerAnalyticsProcessor : AnalyticsEventProcessor
{
    public SrDebuggerAnalyticsProcessor(AnalyticsEventProcessor.AllowanceDeterminant eventDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<int> eventIdCollection = null, AnalyticsEventProcessor.AllowanceDeterminant fieldDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<String> fieldIdCollection = null)
        : base(eventDeterminant, eventIdCollection)
    {
        // Every construction replaces the shared static list with an empty one. This drops entries
        // logged by any earlier instance.
        LogCache = new List<String>();
        this._fieldAllowanceDeterminant = fieldDeterminant;

        // A null field collection leaves the set empty. Whitelist then drops every field, and
        // Blacklist keeps them all.
        if (fieldIdCollection != null)
        {
            foreach (String fieldName in fieldIdCollection)
            {
                this._fieldNames.Add(fieldName);
            }
        }
    }

    /// <summary>
    /// Shared by all instances. It stays null until the first instance is constructed, and only the
    /// constructor assigns it.
    /// </summary>
    public static List<String> LogCache
    {
        get;
        private set;
    }


    protected override void DispatchData(EventMonitor monitor)
    {
        // A new builder is made for each event, so no text carries over from the previous one.
        this._builder = new StringBuilder("Logging analytics event ID: ", 256);

        this._builder.Append(monitor.EventID);
        this._builder.Append(" with name: ");
        this._builder.Append(monitor.EventName);
        this._builder.Append(Environment.NewLine);

        // The filter runs per key. For example, with Whitelist {"score"}, a BoolData entry named
        // "won" is skipped and one named "score" is kept.
        foreach (KeyValuePair<String, Boolean?> bools in monitor.BoolData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            this._builder.Append(bools.Key);
            this._builder.Append(" : ");
            // A nullable with no value prints as an empty string.
            this._builder.Append(bools.Value.ToString());
            // Two tabs, rather than a newline, keep each event to a single line. The display then
            // separates entries with blank lines.
            this._builder.Append('\t');
            this._builder.Append('\t');
        }

        foreach (KeyValuePair<String, Int32?> integers in monitor.IntegerData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            this._builder.Append(integers.Key);
            this._builder.Append(" : ");
            this._builder.Append(integers.Value.ToString());
            this._builder.Append('\t');
            this._builder.Append('\t');
        }

        foreach (KeyValuePair<String, Single?> floats in monitor.FloatData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            this._builder.Append(floats.Key);
            this._builder.Append(" : ");
            this._builder.Append(floats.Value.ToString());
            this._builder.Append('\t');
            this._builder.Append('\t');
        }

        foreach (KeyValuePair<String, String> strings in monitor.StringData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            this._builder.Append(strings.Key);
            this._builder.Append(" : ");
            // Null strings print as "NULL".
            this._builder.Append(strings.Value == null ? "NULL" : strings.Value.ToString());
            this._builder.Append('\t');
            this._builder.Append('\t');
        }

        foreach (KeyValuePair<String, String> dates in monitor.DateTimeData.Where(key => this.AllowFieldToDispatch(key.Key)))
        {
            this._builder.Append(dates.Key);
            this._builder.Append(" : ");
            this._builder.Append(dates.Value == null ? "NULL" : dates.Value.ToString());
            this._builder.Append('\t');
            this._builder.Append('\t');
        }
        
        // Exactly one entry is added per dispatched event. Nothing here trims the list, so it
        // grows with every event.
        SrDebuggerAnalyticsProcessor.LogCache.Add(this._builder.ToString());
    }



    /// <summary>
    /// All, and any value outside the enum, allow every field. Blacklist {"a"} rejects only "a",
    /// and Whitelist {"a"} accepts only "a".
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

    private StringBuilder _builder;

    //  Assigned on construction
    private readonly AnalyticsEventProcessor.AllowanceDeterminant _fieldAllowanceDeterminant;
    /// <summary>
    /// Uses the default string comparer, so name matching is case-sensitive.
    /// </summary>
    private readonly HashSet<String> _fieldNames = new HashSet<String>();
}

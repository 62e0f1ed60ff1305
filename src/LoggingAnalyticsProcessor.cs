/*
 * Formats an allowed event as multi-line text. The text begins with a header holding the event ID
 * and name. One "key : value" line follows for each entry, in this order: bools, integers, floats,
 * strings, then dates. The text is held in _builder, which is replaced on each dispatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class LoggingAnalyticsProcessor : AnalyticsEventProcessor
{
    public LoggingAnalyticsProcessor(AnalyticsEventProcessor.AllowanceDeterminant eventDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<int> eventIdCollection = null) : base(
        eventDeterminant, eventIdCollection)
    {
    }

    protected override void DispatchData(EventMonitor monitor)
    {
        // A new builder is made for each event, so only the latest event's text is kept. The 256
        // characters are just the starting capacity, and the builder grows as needed.
        this._builder = new StringBuilder("Logging analytics event ID: ", 256);

        this._builder.Append(monitor.EventID);
        this._builder.Append(" with name: ");
        this._builder.Append(monitor.EventName);
        this._builder.Append(Environment.NewLine);

        foreach (KeyValuePair<String, Boolean?> bools in monitor.BoolData)
        {
            this._builder.Append(bools.Key);
            this._builder.Append(" : ");
            // A nullable with no value prints as an empty string, so a missing bool shows as "key
            // : ".
            this._builder.Append(bools.Value.ToString());
            this._builder.Append(Environment.NewLine);
        }

        foreach (KeyValuePair<String, Int32?> integers in monitor.IntegerData)
        {
            this._builder.Append(integers.Key);
            this._builder.Append(" : ");
            this._builder.Append(integers.Value.ToString());
            this._builder.Append(Environment.NewLine);
        }

        foreach (KeyValuePair<String, Single?> floats in monitor.FloatData)
        {
            this._builder.Append(floats.Key);
            this._builder.Append(" : ");
            this._builder.Append(floats.Value.ToString());
            this._builder.Append(Environment.NewLine);
        }

        foreach (KeyValuePair<String, String> strings in monitor.StringData)
        {
            this._builder.Append(strings.Key);
            this._builder.Append(" : ");
            // Null strings print as "NULL". A null number prints as blank instead.
            this._builder.Append(strings.Value == null ? "NULL" : strings.Value.ToString());
            this._builder.Append(Environment.NewLine);
        }

        foreach (KeyValuePair<String, String> dates in monitor.DateTimeData)
        {
            this._builder.Append(dates.Key);
            this._builder.Append(" : ");
            // DateTimeData already holds strings, so dates are formatted the same way as
            // StringData.
            this._builder.Append(dates.Value == null ? "NULL" : dates.Value.ToString());
            this._builder.Append(Environment.NewLine);
        }
    }

    private StringBuilder _builder;
}

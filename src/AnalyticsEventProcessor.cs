/*
 * Filters analytics events by their ID before passing them to a subclass. The constructor records
 * a filtering mode and copies any given IDs into a set. DispatchEventFromMonitor checks the
 * monitor's EventID against that mode and set, and calls the abstract DispatchData only when the
 * event is allowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public abstract class AnalyticsEventProcessor : IAnalyticsEventProcessor
{
    public AnalyticsEventProcessor(AnalyticsEventProcessor.AllowanceDeterminant eventDeterminant = AnalyticsEventProcessor.AllowanceDeterminant.All, ICollection<int> eventIdCollection = null)
    {
        this._eventAllowanceDeterminant = eventDeterminant;

        // A null collection leaves the set empty. Whitelist then drops every event, and Blacklist
        // passes every one.
        if (eventIdCollection != null)
        {
            foreach (int eventId in eventIdCollection)
            {
                // The HashSet collapses duplicate IDs, so the same ID listed twice counts once.
                this._eventIds.Add(eventId);
            }
        }
    }

    public void DispatchEventFromMonitor(EventMonitor monitor)
    {
        // For example, with Whitelist and IDs {3, 7}, event 7 is dispatched and event 5 is not. An
        // enum value outside the three members fails every test, so nothing is dispatched.
        if (this._eventAllowanceDeterminant == AnalyticsEventProcessor.AllowanceDeterminant.All
            || (this._eventAllowanceDeterminant == AnalyticsEventProcessor.AllowanceDeterminant.Blacklist && !this._eventIds.Contains(monitor.EventID))
            || (this._eventAllowanceDeterminant == AnalyticsEventProcessor.AllowanceDeterminant.Whitelist && this._eventIds.Contains(monitor.EventID)))
        {
            this.DispatchData(monitor);
        }
    }

    protected abstract void DispatchData(EventMonitor monitor);

    //  Assigned at construction:
    private readonly AnalyticsEventProcessor.AllowanceDeterminant _eventAllowanceDeterminant;
    private readonly HashSet<int> _eventIds = new HashSet<int>();

    public enum AllowanceDeterminant
    {
        All = 0,
        Whitelist = 1,
        Blacklist = 2
    }
}

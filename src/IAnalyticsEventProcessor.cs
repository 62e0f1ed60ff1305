/// <summary>
/// Implemented by anything that dispatches an analytics event taken from an EventMonitor.
/// </summary>
public interface IAnalyticsEventProcessor
{
    void DispatchEventFromMonitor(EventMonitor monitor);
}

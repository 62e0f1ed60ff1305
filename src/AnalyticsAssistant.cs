using System;

/// <summary>
/// Sends analytics events: RegisterEventMonitor makes the event's monitor, lets it gather its
/// data from the arguments and the game's state, and hands it to DataAssistant's processors.
/// </summary>
public class AnalyticsAssistant : MonoService<AnalyticsAssistant>
{
	public void RegisterEventMonitor<T>(params object[] pars) where T : EventMonitor
	{
		var monitor = (T)Activator.CreateInstance(typeof(T), true);
		monitor.Initialize(this, pars);
		monitor.DoFinalDataOperations();
		MonoService<DataAssistant>.Instance.DispatchEventFromMonitor(monitor);
		monitor.DeInitialize();
	}
}

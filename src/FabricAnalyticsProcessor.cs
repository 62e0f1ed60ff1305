/*
 * Merges an EventMonitor's lists into one parameter dictionary and logs it through Fabric Answers.
 * Null values are skipped and bools are sent as text. The lists are merged in the order string,
 * bool, int, float, date, so for a duplicate key the later list's value wins. Level start and end
 * events use the dedicated level calls.
 */
using System.Collections.Generic;
using Fabric.Answers;

public class FabricAnalyticsProcessor : IAnalyticsEventProcessor
{
	public void DispatchEventFromMonitor(EventMonitor monitor)
	{
		var evParams = new Dictionary<string, object>();

		foreach (var data in monitor.StringData)
			if (data.Value != null)
				evParams[data.Key] = data.Value;

		foreach (var data in monitor.BoolData)
			if (data.Value != null)
				evParams[data.Key] = data.Value.ToString();

		foreach (var data in monitor.IntegerData)
			if (data.Value != null)
				evParams[data.Key] = data.Value;

		foreach (var data in monitor.FloatData)
			if (data.Value != null)
				evParams[data.Key] = data.Value;
		
		foreach (var data in monitor.DateTimeData)
			if (data.Value != null)
				evParams[data.Key] = data.Value;

		var localProfile = MonoService<ProfileAssistant>.Instance.LocalProfile;
		var evName = monitor.EventName;
		// Both level calls need the local profile; when it is null, these event names are logged
		// through LogCustom instead.
		if (evName == "Level Started" && localProfile != null) 
		{
			Answers.LogLevelStart(localProfile.SelectedLevel.ToString(), evParams);

		} 
		else if (evName == "Level Ended" && localProfile != null) 
		{
			Answers.LogLevelEnd(localProfile.SelectedLevel.ToString(),
				localProfile.GetScore(localProfile.SelectedLevel),
				localProfile.LevelProgression[localProfile.SelectedLevel].HasBeatenLevel(), evParams);

		} 
		else 
		{
			Answers.LogCustom(evName, evParams);
		}
	}
}

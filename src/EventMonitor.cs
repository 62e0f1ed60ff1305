/*
 * Base for analytics event monitors, kept as ScriptableObject instances. Initialize stores the
 * AnalyticsAssistant, gives the monitor new empty lists for each value kind, then calls the
 * subclass's Setup, which fills them through the protected Add overloads. An event processor later
 * reads EventName and the five lists. DeInitialize runs the BreakDown hook and then destroys the
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class EventMonitor : ScriptableObject 
{
	//Inspector fields
	public string EventName = string.Empty;
	public int EventID;

	//Persistent Event Data
	public List<KeyValuePair<string, int?>> IntegerData;

	public List<KeyValuePair<string, float?>> FloatData;

	public List<KeyValuePair<string, bool?>> BoolData;

	public List<KeyValuePair<string, string>> StringData;

    public List<KeyValuePair<string, string>> DateTimeData;

	protected AnalyticsAssistant _analyticsAssistant;

	protected EventMonitor() { }

	public void Initialize(AnalyticsAssistant analyticsAssistant, params object[] pars)
	{
		_analyticsAssistant = analyticsAssistant;
		// The lists are built only here and replaced on each Initialize, so data from an earlier
		// use of the monitor is dropped.
		IntegerData = new List<KeyValuePair<string, int?>>();
		FloatData = new List<KeyValuePair<string, float?>>();
		BoolData = new List<KeyValuePair<string, bool?>>();
		StringData = new List<KeyValuePair<string, string>>();
        DateTimeData = new List<KeyValuePair<string, string>> ();

		// Setup runs after the lists exist, so subclasses may call Add inside it; the base version
		// throws, so every subclass has to override it.
		Setup(pars);
	}

	#region adders
	protected void Add(string key, bool value) { BoolData.Add(new KeyValuePair<string, bool?>(key, value)); }
	protected void Add(string key, int value) { IntegerData.Add(new KeyValuePair<string, int?>(key, value)); }
	protected void Add(string key, string value) { StringData.Add(new KeyValuePair<string, string>(key, value)); }
	protected void Add(string key, float value) { FloatData.Add(new KeyValuePair<string, float?>(key, value)); }

	/// <summary>
	/// Records the key with a null float whatever value is passed; the Fabric processor skips null
	/// entries when it builds parameters.
	/// </summary>
	protected void Add(string key, object value = null) { FloatData.Add(new KeyValuePair<string, float?>(key, null)); }
	#endregion

	protected virtual void Setup(params object[] pars) { throw new NotImplementedException("Setup method must be implemented in child classes of EventMonitor."); }

	public void DeInitialize()
	{
		BreakDown();
		Destroy(this);
	}

	protected virtual void BreakDown() { }

	public virtual void DoFinalDataOperations() { }
}

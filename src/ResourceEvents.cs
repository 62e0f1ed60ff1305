/// <summary>
/// Message names about loaded resources. OnRequestMemoryDealloc (argument: the action to run
/// when done) asks ContentAssistant to free its cached resources.
/// </summary>
public static class ResourceEvents
{
	public static string OnRequestMemoryDealloc = "ResourceEvents.OnRequestMemoryDealloc";
}

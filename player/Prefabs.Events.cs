// The timed events' part of the core prefab: the injector of the announcements' descriptions (the basic or the perfect
// one, by the announcement's variant), kept across scene loads.
using UnityEngine;

static partial class Prefabs
{
	static partial void CoreEvents(Transform core)
	{
		Make.Obj("AnnouncementTextInjector", core, typeof(LimitedTimeEventAnnouncementTextInjector));
	}
}

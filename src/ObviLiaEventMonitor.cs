/*
 * Fills analytics events with device, app and local-profile fields for subclasses. Setup adds
 * version, level, region-progress and balance values; DoFinalDataOperations later adds online
 * state, a UTC timestamp, play counts and the advertising id. BreakDown adds nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ObviLiaEventMonitor : EventMonitor
{
	protected ObviLiaEventMonitor() { }

	protected override void Setup( params object[] pars )
	{
		// Required by ObviLia
		Add( "os_version", SystemInfo.operatingSystem );

		// Optional time saving variables
		Add( "app_version", Application.version + ( FlowTest.FlowTestRunner.IsRunning ? ".2124" : string.Empty ) );

		Add( "level_id", ProfileAssistant.Instance.LocalProfile.MaxLevel );

        // Without a RegionsAssistant instance, both region fields are still added, as nulls.
        if( RegionsAssistant.Instance == null )
        {
            Add("last_region_status", (string)null);
            Add("max_level_status", (string)null);
        }
        else
        {
            // MaxLevel minus one, divided by Region.LevelsPerRegion, is the zero-based region of
            // the highest level, since level one starts region zero; the status is 1 once that
            // index reaches the last region.
            Add("last_region_status", ( ProfileAssistant.Instance.LocalProfile.MaxLevel - 1 ) / Region.LevelsPerRegion >= RegionsAssistant.Instance.Regions.Length - 1 ? 1 : 0 );
            Add("max_level_status", ProfileAssistant.Instance.LocalProfile.GetIfLevelPreviouslyBeaten( RegionsAssistant.Instance.GetLastAvailableLevelid() ) ? 1 : 0 );
        }

		Add( "soft1_balance", -9999 );
		Add( "currency_balance", ProfileAssistant.Instance.LocalProfile.HardCurrencyAmount );
		Add( "lives_balance", ProfileAssistant.Instance.LocalProfile[ "life" ] );
	}

	protected override void BreakDown() { }

	public override void DoFinalDataOperations()
	{
		// Convention states str::yes = 1, num::1 = 1
		Add( "online", !BackendService.IsOffline );

		// The timestamp goes into DateTimeData as a string pair rather than through Add.
		DateTimeData.Add( new KeyValuePair<string, string>( "event_at", EVDEFEN.TimeUtils.UtcNowString() ) );

		Add( "games_played", ProfileAssistant.Instance.LocalProfile.NumberGamesPlayed );
		Add( "sessions_played", ProfileAssistant.Instance.LocalProfile.NumberSessionsPlayed );
		Add( "days_played", ProfileAssistant.Instance.LocalProfile.NumberDaysPlayedOn );

		// If facebook #insight is implemented in future
		Add( "app_friends_count", (object)(int?)null );

		Add( "device_id", UserData.AdvertisingId );
	}
}

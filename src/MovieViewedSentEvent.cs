/// <summary>A video was watched: the gold it gave (-1 for none), the kind of video and where it was started.</summary>
public class MovieViewedSentEvent : ObviLiaEventMonitor
{
	public MovieViewedSentEvent() { EventName = "Movie Viewed"; EventID = 12; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("reward_amount", (int)pars[0]);
		Add("video type", (int)pars[1]);
		Add("video source", (int)pars[2]);
	}
}

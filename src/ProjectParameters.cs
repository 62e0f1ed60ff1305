/// <summary>Game-wide settings set in the inspector.</summary>
public class ProjectParameters : MonoService<ProjectParameters>
{
	/// <summary>The most lives a player holds (refills stop there).</summary>
	public int lifes_limit = 5;

	/// <summary>Praise shown (and spoken) after a cascade of matches.</summary>
	public ComboFeedback.Feedback[] feedbacks = new ComboFeedback.Feedback[0];
}

using System.Collections.Generic;

namespace SyleRex.TG.Config.Context
{
	/// <summary>
	/// The game's declared contexts (TGSettings.GameContext), in groups.
	/// </summary>
	public class Context
	{
		public List<ContextGroup> Groups = new List<ContextGroup>();
	}
}

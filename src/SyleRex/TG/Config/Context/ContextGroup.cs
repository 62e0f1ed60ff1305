/*
 * Holds a list of context models, empty at creation.
 */
using System.Collections.Generic;

namespace SyleRex.TG.Config.Context
{
	public class ContextGroup
	{
		public List<ContextModel> Entries = new List<ContextModel>();
	}
}

/*
 * Marks a profile field whose value ContextController returns for the given context path.
 */
using System;

namespace SyleRex.TG.Mediator.Config
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TGProfileContext : Attribute
	{
		public string Path = null;

		public TGProfileContext(string path)
		{
			Path = path;
		}
	}
}

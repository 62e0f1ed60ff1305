/*
 * Marks a public static method as the handler for a context path; ContextController reads it by
 * reflection.
 */
using System;

namespace SyleRex.TG.Mediator.Config
{
	[AttributeUsage(AttributeTargets.Method)]
	public class TGContext : Attribute
	{
		public string Path = null;

		public TGContext(string path)
		{
			Path = path;
		}
	}
}

/*
 * Exception thrown by ContextController.Get when no handler is registered for a path; its message
 * names the path.
 */
using SyleRex.TG.Tools;

namespace SyleRex.TG.Mediator.Config
{
	public class ContextHandlerNotExisted : System.NotImplementedException
	{
		public ContextHandlerNotExisted(string path) : base(StringTool.Format("Handler for contexts: {0} is not existed", path))
		{
		}
	}
}

/*
 * Exception whose message names a context path that has no implemented handler. The parameterless
 * constructor keeps the default NotImplementedException message.
 */
using SyleRex.TG.Tools;

namespace SyleRex.TG.Mediator.Config
{
	public class ContextHandlerNotImplemented : System.NotImplementedException
	{
		public ContextHandlerNotImplemented(string path) : base(StringTool.Format("Handler for context \"{0}\" is not implemented", path))
		{
		}

		public ContextHandlerNotImplemented() : base()
		{
			
		}
	}
}

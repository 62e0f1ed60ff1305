/*
 * The static AppId is shared by every subclass and starts empty.
 */
namespace SyleRex.TG.Mediator
{
    public class BaseController
    {
        protected static string AppId = string.Empty;
    }
}

/*
 * Contract for reading context values by path, either as a ContextValue or converted to a specific
 * type.
 */
using SyleRex.TG.Config.Context;
using SystemDate = System.DateTime;

namespace SyleRex.TG.Mediator.Config
{
	public interface IContextGetter
	{
		ContextValue GetContext(string path);

		int GetInt(string path);

		double GetDouble(string path);

		bool GetBool(string path);

		string GetString(string path);

		SystemDate GetDateTime(string path);

		T GetCustomType<T>(string path);
	}
}

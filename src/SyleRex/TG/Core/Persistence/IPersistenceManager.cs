/*
 * Abstract store whose Load wraps the subclass's DoLoad and returns the given default whenever
 * loading throws.
 */
using System;

namespace SyleRex.TG.Core.Persistence
{
	public abstract class IPersistenceManager
	{
		public abstract void Save<T> (T state);

		protected abstract T DoLoad<T> (T defVal);

		protected IPersistenceManager() { }

		public T Load<T> (T defval)
		{
			try {
				return DoLoad(defval);
			} catch (Exception) {
				return defval;
			}
		}
	}
}

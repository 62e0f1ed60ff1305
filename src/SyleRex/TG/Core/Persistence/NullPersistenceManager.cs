/*
 * Persistence manager that discards every save and always returns the caller's default on load.
 */
using Newtonsoft.Json;
using static SyleRex.TG.Core.ProtocolPolicy;

namespace SyleRex.TG.Core.Persistence
{
    public class NullPersistenceManager : IPersistenceManager
    {
        public NullPersistenceManager()
        {
        }

        public override void Save<T>(T state)
        {
        }

        protected override T DoLoad<T>(T defVal)
        {
            return defVal;
        }
    }
}

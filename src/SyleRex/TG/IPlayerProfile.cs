/*
 * Contract for a player profile that can merge with another profile and returns a bool.
 */
namespace SyleRex.TG {
	public interface IPlayerProfile {
		bool Merge( IPlayerProfile value );
	}
}

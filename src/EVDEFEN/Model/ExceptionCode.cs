/*
 * Result codes for service errors; OK comes first, so it is the enum's default value, 0.
 */
namespace EVDEFEN.Model
{
	public enum ExceptionCode {
		OK,
		INTERNAL_FAILURE,
		INVALID_TOKEN,
		PERMISSION_DENIED,
		MALFORMED_REQUEST,
		NOT_FOUND,
		INVALID_PATH,
		INVALID_VERSION
	}
}

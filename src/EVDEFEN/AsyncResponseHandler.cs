/*
 * Generic callback signature that receives one AsyncResponse of type argument T.
 */
using EVDEFEN.Model;
namespace EVDEFEN {
	public delegate void AsyncResponseHandler <T> (AsyncResponse<T> response);
}

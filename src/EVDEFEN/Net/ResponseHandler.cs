/*
 * Generic callback that receives a plain T response, not wrapped in AsyncResponse.
 */
namespace EVDEFEN.Net {
	public delegate void ResponseHandler<T> ( T response );
}

/*
 * Callback signature that takes one AsyncException and returns nothing.
 */
using EVDEFEN.Model;
namespace EVDEFEN {
	public delegate void AsyncErrorHandler ( AsyncException response );
}

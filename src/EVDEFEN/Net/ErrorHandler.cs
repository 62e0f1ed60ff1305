/*
 * Callback signature taking any Exception, broader than the AsyncException-based
 * AsyncErrorHandler.
 */
using System;

namespace EVDEFEN.Net {
	public delegate void ErrorHandler ( Exception _fault );
}

namespace EVDEFEN.Net {
	/// <summary>
	/// The untyped face of AsyncCallback&lt;T&gt;, so queued requests can keep their callbacks in one
	/// list; clients cast it back when they dispatch.
	/// </summary>
	public interface IAsyncCallback {
	}
}

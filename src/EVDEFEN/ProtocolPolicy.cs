namespace EVDEFEN {
	/// <summary>
	/// The policy every client call goes through (serializer, cipher, auth headers, logging). The
	/// game puts its own in place before building the client.
	/// </summary>
	public static class ProtocolPolicy {
		public static IProtocolPolicy Instance = new UnityDebugProtocolPolicy();
	}
}

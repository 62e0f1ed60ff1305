using System;
using System.Collections.Generic;

/// <summary>
/// The KeyNotFoundException of a NiceDictionary lookup; its message (NiceDictionary.MakeMessage)
/// names the key and some of the keys present, so the key is not kept apart.
/// </summary>
public class NiceKeyNotFoundException<TKey> : KeyNotFoundException
{
	public NiceKeyNotFoundException(TKey key, string message, Exception innerException) : base(message, innerException)
	{
	}
}

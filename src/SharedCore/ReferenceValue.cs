using System;

namespace SharedCore
{
	/// <summary>
	/// A value held by reference, so that lambdas, coroutines and message listeners can set what
	/// the caller reads afterwards.
	/// </summary>
	[Serializable]
	public class ReferenceValue<T>
	{
		public T Value;

		public ReferenceValue()
		{
		}

		public ReferenceValue(T value)
		{
			Value = value;
		}
	}
}

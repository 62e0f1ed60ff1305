using System;

namespace SharedCore
{
	/// <summary>
	/// One entry of a WeightedProbabilityList: the value and its share of the total weight.
	/// </summary>
	[Serializable]
	public class WeightedValue<T>
	{
		public T Value;
		public int Weight;

		public WeightedValue(T value, int weight)
		{
			Value = value;
			Weight = weight;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SharedCore
{
	/// <summary>
	/// Values drawn at random in proportion to their weights: with weights 1 and 3, the second is
	/// drawn three times as often. Enumerates the values. Saved as an object (Items, TotalWeight).
	/// </summary>
	[Serializable, JsonObject]
	public class WeightedProbabilityList<T> : IEnumerable<T>
	{
		public List<WeightedValue<T>> Items = new List<WeightedValue<T>>();
		public int TotalWeight;

		[JsonIgnore]
		public int Count
		{
			get { return Items.Count; }
		}

		public void Add(T value, int weight)
		{
			Items.Add(new WeightedValue<T>(value, weight));
			TotalWeight += weight;
		}

		public void Clear()
		{
			Items.Clear();
			TotalWeight = 0;
		}

		public T GetRandomItem()
		{
			return Items[RandomIndex()].Value;
		}

		/// <summary>
		/// Draws a value and takes it out of the list with its weight.
		/// </summary>
		public T RemoveRandomItem()
		{
			var index = RandomIndex();
			var item = Items[index];
			Items.RemoveAt(index);
			TotalWeight -= item.Weight;
			return item.Value;
		}

		// The draw falls in the entry whose running weight first passes it; the last entry takes
		// what is left (a zero total draws the last one).
		private int RandomIndex()
		{
			var draw = UnityEngine.Random.Range(0, TotalWeight);
			var index = 0;
			for (; index < Items.Count - 1; index++)
			{
				draw -= Items[index].Weight;
				if (draw < 0)
				{
					break;
				}
			}
			return index;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Items.Select(item => item.Value).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

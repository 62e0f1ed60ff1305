namespace SharedCore
{
	/// <summary>
	/// A random source of its own (Game.Random, a board's Generator), seeded from the engine's
	/// random state so that a seeded run repeats.
	/// </summary>
	public class RandomGenerator
	{
		public System.Random Generator { get; private set; }

		public RandomGenerator()
		{
			Generator = new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
		}

		/// <summary>
		/// From min up to but not including max, as UnityEngine.Random.Range on ints.
		/// </summary>
		public int Range(int min, int max)
		{
			return max > min ? Generator.Next(min, max) : min;
		}

		public float Range(float min, float max)
		{
			return min + (float)Generator.NextDouble() * (max - min);
		}

		/// <summary>
		/// From 0 up to but not including 1.
		/// </summary>
		public float Value
		{
			get { return (float)Generator.NextDouble(); }
		}
	}
}

using System;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Random numbers, shared through Instance or seeded per use so a seed gives the same sequence.
	/// Integer ranges exclude the maximum, float ranges include both ends.
	/// </summary>
	public class RandomGenerator : Singleton<RandomGenerator>
	{
		private System.Random mRandom;

		public RandomGenerator()
		{
			mRandom = new System.Random();
		}

		public RandomGenerator(int seed)
		{
			mRandom = new System.Random(seed);
		}

		public float range01()
		{
			return (float)mRandom.NextDouble();
		}

		public float range(float min, float max)
		{
			return min + range01() * (max - min);
		}

		/// <summary>
		/// Gives min when min equals max; a reversed range gives a value in (max, min].
		/// </summary>
		public int range(int min, int max)
		{
			return min + (int)(mRandom.NextDouble() * (max - min));
		}

		public int range(int max)
		{
			return range(0, max);
		}

		public bool randomBool()
		{
			return randomBool(0.5f);
		}

		/// <summary>
		/// True with the given probability, e.g. 0.25 gives true about one time in four.
		/// </summary>
		public bool randomBool(float probability)
		{
			return range01() < probability;
		}

		/// <summary>
		/// A vector on the ground plane with x and z each within [-radius, radius].
		/// </summary>
		public Vector3 rangeFlatVector(float radius)
		{
			return new Vector3(range(-radius, radius), 0.0f, range(-radius, radius));
		}

		public Vector3 randomFlatDirection()
		{
			float angle = range(0.0f, Constants.TwoPi);
			return new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle));
		}
	}
}

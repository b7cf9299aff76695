/*
 * Holds the settings for a kind of raid: the possible raider entity types, the raider count
 * bounds, the per-population extra, a grace period, and a period with variance for timing. The
 * settings are read through getters and are saved and loaded as one inner State object.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class RaidParameters : SelfSerializable
	{
		class State
		{
            public EntityTypeRef<PhysicalEntityType>[] EntityTypes = null;
            public TimeValue HarcoreTimer;
            public int Min;
            public int Max;
            public int ExtraRaiderPerPopulation;
            public TimeValue GracePeriod;
			public TimeValue Period;
			public TimeValue Variance;
		}
    
        private State mState = new State();
        public RaidParameters(EntityTypeRef<PhysicalEntityType>[] entityTypes, TimeValue hardcoreTimer, int min, int max, int extraRaiderPerPopulation, TimeValue gracePeriod, TimeValue period, TimeValue variance)
        {
            mState.HarcoreTimer = hardcoreTimer;
            mState.EntityTypes = entityTypes;
            mState.Min = min;
            mState.Max = max;
            mState.ExtraRaiderPerPopulation = extraRaiderPerPopulation;
            mState.GracePeriod = gracePeriod;
            mState.Period = period;
            mState.Variance = variance;
        }
        /// <summary>
        /// Leaves every State field at its default value; deserialize can fill them.
        /// </summary>
        public RaidParameters() { }

		public TimeValue getHardcoreTimer()
		{
			return mState.HarcoreTimer;
		}

		/// <summary>
		/// Returns null when no entity types are set or the array is empty; otherwise it picks one
		/// type at random.
		/// </summary>
		public PhysicalEntityType getRandomEntityType()
        {
            if (mState.EntityTypes != null && mState.EntityTypes.Length > 0)
			{
				return mState.EntityTypes[RandomGenerator.Instance.range(mState.EntityTypes.Length)].Value;
			}
			return null;
		}

		/// <summary>
		/// Returns Period shifted by a random amount in ±Variance. Period 100 with Variance 20
		/// gives a value between 80 and 120.
		/// </summary>
		public float getRandomAttackTime()
		{
			return mState.Period.Value + RandomGenerator.Instance.range(-mState.Variance.Value, mState.Variance.Value);
		}

		public float getGracePeriod()
		{
			return mState.GracePeriod.Value;
		}

		public int getMin()
		{
			return mState.Min;
		}

		public int getMax()
		{
			return mState.Max;
		}

		public int getExtraRaiderPerPopulation()
		{
			return mState.ExtraRaiderPerPopulation;
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}
    }
}

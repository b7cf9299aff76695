/*
 * Stores a duration internally in seconds while remembering the unit it was written in. That lets
 * it read and write text such as "1.5m" or "0.5y" for the serializer.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Value with time units (minutes, seconds, years and ticks.)
	/// </summary>
	public struct TimeValue : StringSerializable
	{
		private float mTime;
		private TimeUnit mTimeUnit;

		/// <summary>
		/// Both fields must be assigned before a struct constructor may call an instance method,
		/// and init then overwrites them.
		/// </summary>
		public TimeValue(float time, TimeUnit timeUnit = TimeUnit.Seconds)
		{
			mTime = 0;
			mTimeUnit = TimeUnit.Seconds;

			init(time, timeUnit);
		}

		public void init(float time, TimeUnit timeUnit)
		{
			switch (timeUnit)
			{
				// One minute is 60 seconds and one game year is 4800 seconds. Seconds pass through
				// unchanged. For example, 0.5 years becomes 2400.
				case TimeUnit.Minutes:
					time *= 60f;
					break;
				case TimeUnit.GameYear:
					time *= 4800f;
					break;
			}

			mTime = time;
			mTimeUnit = timeUnit;
		}

		/// <summary>
		/// Always in seconds. Setting it leaves the remembered unit alone, so toString shows the
		/// new value in that unit.
		/// </summary>
		public float Value
		{
			get
			{
				return mTime;
			}
			set
			{
				mTime = value;
			}
		}

		public override string ToString()
		{
			return toString();
		}

		/// <summary>
		/// Converts back into the remembered unit. For example, 90 seconds stored as minutes prints
		/// "1.5m".
		/// </summary>
		public string toString()
		{
			switch (mTimeUnit)
			{
				case TimeUnit.Minutes: return (mTime/60f) + "m";
				case TimeUnit.GameYear: return (mTime/4800f) + "y";
			}

			return mTime.ToString();
		}

		/// <summary>
		/// Example: "2y" is parsed as 2 game years and stored as 9600. Text without a suffix is
		/// read as seconds.
		/// </summary>
		public void fromString(string str)
		{
			if (str.EndsWith("y"))
			{
				str = str.Replace("y", "");
				init(float.Parse(str), TimeUnit.GameYear);
			}
			else if (str.EndsWith("m"))
			{
				str = str.Replace("m", "");
				init(float.Parse(str), TimeUnit.Minutes);
			}
			else
			{
				init(float.Parse(str), TimeUnit.Seconds);
			}
		}
	}
}

// Stand-in for UnityEngine's ParticleSystem: of its modules' values only the emission rate is held; no particles are made.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		MinMaxCurve mRateOverTime = 10f;

		public int particleCount => 0;
		public MainModule main => new MainModule();
		public EmissionModule emission => new EmissionModule(this);
		public CollisionModule collision => new CollisionModule();

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { this.constant = constant; }
			public float constant { get; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MainModule
		{
			/// <summary>
			/// The value is dropped, as is burstCount's; in Unity both change the system.
			/// </summary>
			public float simulationSpeed { set { } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem mSystem;
			internal EmissionModule(ParticleSystem system) { mSystem = system; }
			public MinMaxCurve rateOverTime { get => mSystem.mRateOverTime; set => mSystem.mRateOverTime = value; }
			public int burstCount { set { } }
		}

		public struct CollisionModule
		{
			public void SetPlane(int index, Transform transform) { }
		}
	}
}

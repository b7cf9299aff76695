// Stand-in for UnityEngine's ParticleSystem: its modules are handles onto values the system holds; no particles are made.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		MinMaxCurve mRateOverTime = 10f;
		int mBurstCount;
		float mSimulationSpeed = 1f;
		Transform[] mPlanes = new Transform[6];

		public int particleCount => 0;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public CollisionModule collision => new CollisionModule(this);

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { this.constant = constant; }
			public float constant { get; set; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MainModule
		{
			readonly ParticleSystem mSystem;
			internal MainModule(ParticleSystem system) { mSystem = system; }
			public float simulationSpeed { get => mSystem.mSimulationSpeed; set => mSystem.mSimulationSpeed = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem mSystem;
			internal EmissionModule(ParticleSystem system) { mSystem = system; }
			public MinMaxCurve rateOverTime { get => mSystem.mRateOverTime; set => mSystem.mRateOverTime = value; }
			public int burstCount { get => mSystem.mBurstCount; set => mSystem.mBurstCount = value; }
		}

		public struct CollisionModule
		{
			readonly ParticleSystem mSystem;
			internal CollisionModule(ParticleSystem system) { mSystem = system; }
			public void SetPlane(int index, Transform transform) { mSystem.mPlanes[index] = transform; }
		}
	}
}

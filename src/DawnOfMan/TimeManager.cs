using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// The game speed. A real pause (menus, dialogs, the milestone view) and a fake pause (the
	/// pause button, primal vision, a time scale of 0) both stop game time, but only the real one
	/// counts for isRealPaused. The chosen speed is kept through a pause and returns on unpause.
	/// </summary>
	public class TimeManager : TransientSingleton<TimeManager>
	{
		private float mTimeScale = 1.0f;
		private bool mRealPaused = false;
		private bool mFakePaused = false;

		/// <summary>
		/// 0 while paused, otherwise the chosen speed.
		/// </summary>
		public float getTimeScale()
		{
			if (mRealPaused || mFakePaused)
			{
				return 0.0f;
			}
			return mTimeScale;
		}

		/// <summary>
		/// Follows the game when slower but speeds up less, like partial particles: 4x gives 2x.
		/// </summary>
		public float getPartialTimeScale()
		{
			float timeScale = getTimeScale();
			if (timeScale <= 1.0f)
			{
				return timeScale;
			}
			return Mathf.Sqrt(timeScale);
		}

		/// <summary>
		/// A scale of 0 is a fake pause that keeps the chosen speed; any other scale becomes the
		/// speed and ends a fake pause. A real pause stays until unpause.
		/// </summary>
		public void setTimeScale(float timeScale)
		{
			if (timeScale == 0.0f)
			{
				fakePause();
				return;
			}
			mTimeScale = timeScale;
			mFakePaused = false;
			onTimeScaleChanged();
		}

		public void setNormalSpeed()
		{
			setTimeScale(1.0f);
		}

		public void realPause()
		{
			mRealPaused = true;
			onTimeScaleChanged();
		}

		public void fakePause()
		{
			mFakePaused = true;
			onTimeScaleChanged();
		}

		/// <summary>
		/// Ends both pauses.
		/// </summary>
		public void unpause()
		{
			mRealPaused = false;
			mFakePaused = false;
			onTimeScaleChanged();
		}

		public bool isRealPaused()
		{
			return mRealPaused;
		}

		private void onTimeScaleChanged()
		{
			float timeScale = getTimeScale();
			TransientSingleton<EntityManager>.CurrentInstance.onTimeScaleChanged(timeScale);
			TransientSingleton<ParticleManager>.CurrentInstance.onTimeScaleChanged(timeScale);
			Singleton<SfxPlayer>.Instance.onTimeScaleChanged(timeScale);
		}
	}
}

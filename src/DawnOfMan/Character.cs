using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// An animal walking across the title scene: it moves along its forward direction at a fixed
	/// speed, and pausing freezes its walk animation.
	/// </summary>
	public class Character
	{
		private GameObject mGameObject;
		private Animation mAnimation;
		private float mSpeed;

		public Character(GameObject gameObject, float speed)
		{
			mGameObject = gameObject;
			mAnimation = gameObject.GetComponentInChildren<Animation>();
			mSpeed = speed;
		}

		public void advance(float timeStep)
		{
			Transform transform = mGameObject.transform;
			transform.position += transform.forward * (mSpeed * timeStep);
		}

		public void setPaused(bool paused)
		{
			mAnimation.enabled = !paused;
		}

		public void destroy()
		{
			Object.Destroy(mGameObject);
		}
	}
}

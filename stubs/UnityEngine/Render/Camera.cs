// Stand-in for UnityEngine's Camera: settings held, perspective projection from its transform, nothing rendered.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The latest camera made is the main one, unless the host says otherwise.
		public Camera() { main = this; }
		public static Camera main { get; set; }

		public float fieldOfView { get; } = 60f;
		public float nearClipPlane { get; } = 0.3f;
		public float aspect => (float)Screen.width / Screen.height;
		public bool allowHDR { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public Color backgroundColor { get; set; }
		public float[] layerCullDistances { get; set; } = new float[32];

		float tanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * tanHalfFov * aspect, (2f * position.y / Screen.height - 1f) * tanHalfFov, 1f);
			Quaternion rotation = transform.rotation;
			return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
		}

		// z is the depth in world units in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (local.z * tanHalfFov * aspect) + 1f) * 0.5f * Screen.width, (local.y / (local.z * tanHalfFov) + 1f) * 0.5f * Screen.height, local.z);
		}

		public bool RenderToCubemap(Cubemap cubemap) => false;

		internal override Object memberwiseCopy() => main = (Camera)base.memberwiseCopy();
	}
}

using DawnOfMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CleanupBehaviourTests
	{
		[Fact]
		public void TheMaterialsAndMeshesGivenAreFreedWithTheirObject()
		{
			GameObject gameObject = new GameObject("Placard");
			CleanupBehaviour cleanup = gameObject.AddComponent<CleanupBehaviour>();
			Material material = new Material(Shader.Find("Standard"));
			Mesh mesh = new Mesh();
			cleanup.addMaterial(material);
			cleanup.addMesh(mesh);

			Object.Destroy(gameObject);
			// The object goes at the end of the frame, and what it freed at the end of the next.
			Object.ProcessDestroyed();
			Object.ProcessDestroyed();

			Assert.True(material == null);
			Assert.True(mesh == null);
		}
	}
}

/*
 * Loads a transport type whose single model is a prefab named after its data file, and fixes its
 * category, selection mode and layer.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class TransportType : BuildableType
	{
		private Transform mAmchor = null;
		
		private State mState = new State();

		public TransportType()
		{
		}
		
		public override void load(string path)
		{
			var name = System.IO.Path.GetFileNameWithoutExtension(path);
			var dir = System.IO.Path.GetDirectoryName(path);

			base.load(path);
			
			// Replaces any models base.load set with one prefab found at Prefab plus the
			// camel-cased file name.
			mModels = new GameObject[1];
			var prefabDir = dir + "/Prefab" + Util.lowerCaseToCamelCase(name);
			mModels[0] = ResourceUtil.load<GameObject>(prefabDir);
			
			Deserializer.deserializePath(path, mState);
		}

		public AnimationType getAnimation()
		{
			return mState.Animation;
		}

		public override BuildableCategory getCategory()
		{
			return BuildableCategory.Transport;
		}

		public override SelectionMode getSelectionMode()
		{
			return SelectionMode.Simple;
		}

		public override int getLayer()
		{
			return GameConstants.HumansLayerIndex;
		}

		class State
		{
			public AnimationType Animation = AnimationType.Pulling;
		}
	}
}

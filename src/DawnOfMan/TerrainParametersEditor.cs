/*
 * A MonoBehaviour that holds a TerrainParameters object for the inspector, and Unity's OnValidate
 * message relays edits to its onValidate. setParameters swaps the reference itself and copies no
 * fields.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class TerrainParametersEditor : MonoBehaviour
	{
		public TerrainParameters TerrainParameters = new TerrainParameters();

		public void setDefaults()
		{
			TerrainParameters.setDefaults();
		}

		public TerrainParameters getParameters()
		{
			return TerrainParameters; 
		}

		public void setParameters(TerrainParameters terrainParameters)
		{
			TerrainParameters = terrainParameters;
		}

		public void OnValidate()
		{
			TerrainParameters.onValidate();
		}
	}
}

/*
 * Bundles the results of terrain generation and answers point queries on them: heightmap, splat
 * alphamap, trees, per-prototype detail density maps, water data, border directions and banks. The
 * getters hand out the stored arrays and list themselves, so changes made through them alter this
 * object's data. Height and detail queries scale world coordinates by the terrain size into grid
 * indices, then clamp those indices to the grid edges.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
/// <summary>
/// This class represents the output of terrain generation.
/// </summary>
public class GeneratedTerrain
{
	private TerrainParameters mParameters;
	private float[,] mHeightmap;
	private float[,,] mAlphamap;
    private int[][,] mDetails;
	private TreeInstance[] mTreeInstances;
    private Vector4[,] mBorderDirectionTexture;
    private WaterData[,] mWaterDataMap;
    private List<BankDefinition> mBanks;

	public GeneratedTerrain(TerrainParameters parameters, float[,] heightmap, float[,,] alphamap, TreeInstance[] treeInstances, int[][,] details,
                            WaterData[,] waterDataMap, Vector4[,] borderDirectionTexture, List<BankDefinition> banks)
	{
		mParameters = parameters;
		mHeightmap = heightmap;
		mAlphamap = alphamap;
		mTreeInstances = treeInstances;
        mDetails = details;
        mBorderDirectionTexture = borderDirectionTexture;
        mWaterDataMap = waterDataMap;
        mBanks = banks;
	}

	public float getHeight(Vector2 position)
	{
		// Only dimension 0 is read, and it is used for both axes, so this assumes a square
		// heightmap.
		int heightmapResolution = mHeightmap.GetLength(0);
		Vector3 terrainSize = mParameters.Main.getTerrainSize();
		// position.y holds the world z coordinate. The value rounds to the nearest sample: with
		// resolution 513 over 1024 units, x = 512 maps to 256.5, and RoundToInt takes the even
		// 256. Positions off the terrain clamp to the border row or column.
		int x = Mathf.Clamp(Mathf.RoundToInt(heightmapResolution * position.x / terrainSize.x), 0, heightmapResolution - 1);
		int y = Mathf.Clamp(Mathf.RoundToInt(heightmapResolution * position.y / terrainSize.z), 0, heightmapResolution - 1);
		return mHeightmap [x, y];
	}

    public bool hasEdibleDetail(Vector3 position)
    {
        int detailPrototypeCount = mParameters.Details.DetailPrototypes.Length;
        // This guard keeps positionToDetailCell from reading mDetails[0] when there are no
        // prototypes.
        if (detailPrototypeCount > 0) {
            Vector2i detailCell = positionToDetailCell(position);
            int x = detailCell.x;
            int y = detailCell.y;
            for (int i = 0; i < detailPrototypeCount; i++) {
                int[,] detailMap = mDetails[i];
                // Returns true as soon as any prototype both has a nonzero density in the cell and
                // is marked edible.
                if (detailMap[x, y] > 0 && mParameters.Details.DetailPrototypes[i].Edible) {
                    return true;
                }
            }
        }
        return false;
    }

	public TerrainParameters getParameters()
	{
		return mParameters;
	}

	public float[,] getHeightmap()
	{
		return mHeightmap;
	}

	public float[,,] getAlphamap()
	{
		return mAlphamap;
	}

	public TreeInstance[] getTreeInstances()
	{
		return mTreeInstances;
	}

    public int[][,] getDetails()
    {
        return mDetails;
    }

    public Vector4[,] getBorderDirectionTexture()
    {
        return mBorderDirectionTexture;
    }

    private Vector2i positionToDetailCell(Vector3 position)
    {
        // Unlike getHeight, this truncates instead of rounding and scales both axes by the
        // terrain's x size. With 1024 cells over 2048 units, x = 1000.9 gives cell 500. Negative
        // coordinates truncate toward zero and clamp to 0.
        int detailResolution = mDetails[0].GetLength(0);
        float chunkSize = mParameters.Main.getTerrainSize().x;
        int x = Mathf.Clamp((int)(detailResolution * position.x / chunkSize), 0, detailResolution - 1);
        int y = Mathf.Clamp((int)(detailResolution * position.z / chunkSize), 0, detailResolution - 1);
        return new Vector2i(x, y);
    }

    public WaterData[,] getWaterDataMap()
    {
        return mWaterDataMap;
    }

    public List<BankDefinition> getBanks()
    {
        return mBanks;
    }
}
}

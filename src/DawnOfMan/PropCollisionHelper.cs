/*
 * Marks cells of a square grid as blocked by props, one cell per world unit along x and z, and
 * answers whether a position falls in a blocked cell.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class PropCollisionHelper
{
    private bool[,] mPropCollisions;

    public PropCollisionHelper(int size)
    {
        // The grid is size cells on each side, and every cell starts unblocked.
        mPropCollisions = new bool[size, size];
    }

    public bool isBlocked(Vector3 position)
    {
        Vector2i cell = worldPositionToCell(position);
        // Positions outside 0..size-1 on x or z index past the array and throw
        // IndexOutOfRangeException.
        return mPropCollisions[cell.x, cell.y];
    }

    public void setBlocked(Vector3 position, float radius)
    {
        Vector2i positionCell = worldPositionToCell(position);
        Vector2i minPositionCell = worldPositionToCell(position - new Vector3(radius, 0.0f, radius));
        Vector2i maxPositionCell = worldPositionToCell(position + new Vector3(radius, 0.0f, radius));
        int size = mPropCollisions.GetLength(0);
        // Walks the bounding square of the radius and skips cells that fall off the grid. A cell
        // is marked when its distance from the center's cell, in whole cells, is below radius;
        // distance is measured between cell indices, not from the exact world position.
        for (int i = minPositionCell.x; i <= maxPositionCell.x; i++) {
            for (int j = minPositionCell.y; j <= maxPositionCell.y; j++) {
                if (i >= 0 && j >= 0 && i < size && j < size) {
                    float magnitude = (positionCell - new Vector2i(i, j)).magnitude();
                    if (magnitude < radius) {
                        mPropCollisions[i, j] = true;
                    }
                }
            }
        }
    }

    private Vector2i worldPositionToCell(Vector3 position)
    {
        // Flooring puts x = 3.9 and x = 3.0 both in cell 3, and x = -0.1 in cell -1.
        return new Vector2i(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
    }
}
}

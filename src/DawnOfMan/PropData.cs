/*
 * Pairs a prop's GameObject with its Minable, so callers get both from one object.
 */
using UnityEngine;

namespace DawnOfMan
{
public class PropData
{
    private GameObject mGameObject;
    private Minable mMinable;

    public PropData(GameObject gameObject, Minable minable)
    {
        mGameObject = gameObject;
        mMinable = minable;
    }

    public GameObject getGameObject()
    {
        return mGameObject;
    }

    public Minable getMinable()
    {
        return mMinable;
    }
}
}

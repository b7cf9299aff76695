/*
 * Pairs a model GameObject with an integer amount and exposes the amount as a percentage ratio, so
 * an amount of 40 gives 0.4.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class PartialModel
    {
        private int mAmount;
        private GameObject mModel;
        
        public PartialModel(GameObject model, int amount)
        {
            mModel = model;
            mAmount = amount;
        }

        public float getRatio()
        {
            return mAmount * 0.01f;
        }

        public int getAmount()
        {
            return mAmount;
        }

        public GameObject getModel()
        {
            return mModel;
        }
    }
}

/*
 * Holds environment settings that other code reads, plus lookups for per-tree altitude overrides
 * and for which deposits are allowed. A null Deposits list means no restriction, so every deposit
 * counts as present.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class EnvironmentDefinition 
{
    public SeasonDefinition[] Seasons;
    public TreeOverridePrototype[] TreeOverridePrototypes;
    public float ResourceFactor = 1.0f;
    public float FordDistanceFactor = 1.0f;
    public bool TreesEverywhere = false;
    public float[] NoiseAmplitudes = null;
    public string[] Trees = null;
    public string[] Deposits = null;
    public int MaxRiverForks = -1;
    public float SunAngleFactor = 1.0f;
    public float DistanceHeightOffset = float.MaxValue;
    
    public TreeOverridePrototype findTreeOverridePrototype(string treeId) 
    {
        // A linear scan that returns the first entry with a matching Id. It returns null when the
        // array is null or nothing matches.
        if (TreeOverridePrototypes != null) {
            for (int i = 0; i < TreeOverridePrototypes.Length; i++) {
                if (TreeOverridePrototypes [i].Id == treeId) {
                    return TreeOverridePrototypes [i];
                }
            }
        }
        return null;
    }

    public bool anyDeposits()
    {
        // A null list means unrestricted and gives true; an empty array gives false.
        return Deposits == null || Deposits.Length > 0;
    }

    public bool hasDeposit(string deposit)
    {
        return Deposits == null || Array.IndexOf(Deposits, deposit) != -1;
    }
}

public class TreeOverridePrototype
{
    public string Id;
    public float MinAltitude;
    public float MaxAltitude;
    public TreeOverridePrototype() {}
}
}

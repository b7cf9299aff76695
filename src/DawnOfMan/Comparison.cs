/*
 * Maps a ComparisonType to the matching integer comparison of a against b, so conditions can store
 * the operator as data.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
public static class Comparison
{
    public static bool compare(ComparisonType comparison, int a, int b)
    {
        switch(comparison)
        {
            case ComparisonType.Less:           return a <  b;
            case ComparisonType.LessOrEquals:   return a <= b;
            case ComparisonType.Equals:         return a == b;
            case ComparisonType.GreaterOrEquals:return a >= b;
            case ComparisonType.Greater:        return a >  b;
            // Any other value, including Count, throws.
            default: throw new Exception("Invalid comparison");
        }
    }
}
}

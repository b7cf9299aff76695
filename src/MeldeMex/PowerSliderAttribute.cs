/*
 * Stores an integer minimum, maximum and offset as a property attribute. The offset defaults to
 * zero.
 */
using UnityEngine;

namespace MeldeMex
{
    public class PowerSliderAttribute : PropertyAttribute
    {
        public int Min;
        public int Max;
        public int Offset;

        public PowerSliderAttribute(int min, int max, int offset = 0)
        {
            Min = min;
            Max = max;
            Offset = offset;
        }
    }
}

/*
 * Stores gameplay state for terrain trees in Unity TreeInstance fields. A width and height scale
 * of zero marks a removed tree. The color channels hold flags: red for resources, green for
 * planted, and blue for action progress as a byte. Alpha keeps the value DefaultColor set.
 * TreeInstance is a struct, so these methods change only the caller's copy or variable.
 */
using UnityEngine;

namespace DawnOfMan
{
	public class TreeUtil
	{
        /// <summary>
        /// Red 255 marks a new tree as holding resources, while green, blue and alpha start at 0.
        /// </summary>
        private static readonly Color32 DefaultColor = new Color32(255, 0, 0, 0);

		public static void init(ref TreeInstance instance, int prototypeIndex, Vector3 position, float scale, float rotation)
		{
			instance.prototypeIndex = prototypeIndex;
			instance.position = position;
			instance.heightScale = scale;
			instance.widthScale = scale;
			instance.rotation = rotation;
            instance.color = DefaultColor;
        }

        public static void remove(ref TreeInstance instance)
        {
            instance.widthScale = 0.0f;
            instance.heightScale = 0.0f;
        }

        public static void restore(ref TreeInstance instance, float scale)
        {
			instance.widthScale = scale;
            instance.heightScale = scale;
        }

        public static void setScale(ref TreeInstance instance, float scale)
        {
            instance.widthScale = scale;
            instance.heightScale = scale;
        }

		/// <summary>
		/// This version of setScale allows us to deal with the rogue issue of billboards failing to render x scales properly
		/// </summary>
		public static void setScale(ref TreeInstance instance, float widthScale, float heightScale)
		{
			instance.widthScale = widthScale;
			instance.heightScale = heightScale;
		}

        public static void setResources(ref TreeInstance instance, bool resources)
        {
            instance.color = new Color32(resources ? (byte)255 : (byte)0, instance.color.g, instance.color.b, instance.color.a);
        }

        public static void setPlanted(ref TreeInstance instance, bool planted)
        {
            instance.color = new Color32(instance.color.r, planted ? (byte)255 : (byte)0, instance.color.b, instance.color.a);
        }

        public static void setActionProgress(ref TreeInstance instance, float actionProgress)
        {
            // Rounds to the nearest byte step and clamps: 0.5 becomes 127.5, which rounds to 128
            // and reads back as about 0.502, and any value above 1 stores 255.
            instance.color = new Color32(instance.color.r, instance.color.g, (byte)Mathf.Clamp(Mathf.RoundToInt(actionProgress * 255.0f), 0, 255), instance.color.a);
        }

        public static bool isRemoved(TreeInstance instance)
        {
            // Checks only widthScale, which matches remove because remove zeroes both scales.
            return instance.widthScale == 0.0f;
        }

        public static bool hasResources(TreeInstance instance)
        {
            // A removed tree never reports resources, even when its red channel is still set.
            return instance.widthScale > 0.0f && instance.color.r > 0;
        }

        public static bool isPlanted(TreeInstance instance)
        {
            return instance.color.g > 0;
        }

        public static float getActionProgress(TreeInstance instance)
        {
            return Mathf.Clamp01(instance.color.b / 255.0f);
        }
    }
}

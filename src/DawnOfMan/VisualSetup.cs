/*
 * Holds one serializable set of visual parameters (tree and prop variation indices, ground
 * textures, sky gradient and scattering, light, and grass detail settings) edited in the Unity
 * inspector. Field initializers give defaults to new instances, while the Range attributes only
 * bound inspector sliders. onValidate forwards validation to the texture entries, and
 * getDetailCutoff packs the two detail toggles into a color.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    [Serializable]
    public class VisualSetup
    {
        public string Id;

        [Header("Trees")]
        public int TreeVariationIndex;
        public Color TreeHiddenColor;

        [Header("Props")]
        public int PropVariationIndex;

        [Header("Ground Textures")]
        public TextureParameters[] Textures;

        [Header("Sky")]
        public Color SkyColor = Constants.ColorBlue;
        public Color HorizonColor = Constants.ColorCyan;
        [Range(0, 20)]
        public float GradientFactor = 4;
        [Range(-1, 1)]
        public float GradientOffset = 0;
        [Range(0, 500)]
        public float ScatteringHeight = 200;
        [Range(0, 1)]
        public float ScatteringExcludeFarPixels = 1;
        [Range(0, 0.01f)]
        public float ScatteringIntensity = 0.001f;

        [Header("Light")]
        public Color LightColor = Constants.ColorWhite;
        public Color LightAmbient = Constants.ColorGray;
        public float LightAngle = 45;

        [Header("Details")]
        [Tooltip("RGB is an additive tint, where 128 is neutral. Alpha is multiplicative.")]
        public Color GrassTint = new Color32(128, 128, 128, 255);
        public float DetailSnowAmount = 0;
        public bool ShowBlueDetails = false;
        public bool ShowGreenDetails = false;

        //--------------------------------------------------------------------------------------------------------------
        // EDITOR FUNCTIONS
        //--------------------------------------------------------------------------------------------------------------

        public void onValidate()
        {
            // Textures must be non-null here, and each entry is validated in array order.
            foreach (var setup in Textures)
            {
                setup.onValidate();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        // ACCESS HELPERS
        //--------------------------------------------------------------------------------------------------------------

        public Color getDetailCutoff()
        {
            // Red is always 2, and alpha is 1 from the three-argument constructor. For example,
            // green shown and blue hidden gives (2, 2, 0.5, 1).
            return new Color(2, ShowGreenDetails ? 2 : 0.5f, ShowBlueDetails ? 2 : 0.5f);
        }

        public override string ToString()
        {
            return Id;
        }

        public VisualSetup()
        {

        }
    }
}

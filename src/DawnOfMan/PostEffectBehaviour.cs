/*
 * Applies a full-screen material to the game camera's rendered image. The static enable and
 * disable methods find this component on the current camera object and switch it on or off, and
 * enable also stores the material. While the component is enabled, OnRenderImage blits the source
 * through that material into the destination.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class PostEffectBehaviour : MonoBehaviour
    {
        private Material mMaterial;

        public PostEffectBehaviour()
        {
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // With no material stored, nothing is blitted.
            if (mMaterial != null)
            {
                Graphics.Blit(src, dest, mMaterial);
            }
        }

        public static void enable(Material material)
        {
            GameObject cameraObj = TransientSingleton<GameCamera>.CurrentInstance.getCameraObject();
            PostEffectBehaviour effect = cameraObj.GetComponent<PostEffectBehaviour>();

            effect.enabled = true;

            effect.mMaterial = material;
        }

        public static void disable()
        {
            GameObject cameraObj = TransientSingleton<GameCamera>.CurrentInstance.getCameraObject();
            PostEffectBehaviour effect = cameraObj.GetComponent<PostEffectBehaviour>();

            effect.enabled = false;
        }
    }
}

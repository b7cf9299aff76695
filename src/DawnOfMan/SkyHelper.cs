/*
 * Owns the skydome model around a terrain and switches its material between one sky texture and a
 * blend of two. createSkydome must run before the set methods, because it fetches the material
 * they write to. setSky selects the plain shader, while setSkyTransitionInit switches to the
 * transition shader with both textures at blend 0, and setSkyTransition then moves the blend.
 * destroy removes the dome and its material.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    //*****************************************************************************************
    //
    //*****************************************************************************************

    public class SkyHelper
    {
        //*****************************************************************************************
        //
        //*****************************************************************************************

        static readonly int ShaderIdSkyTexture = Shader.PropertyToID("_SkyTexture");
        /// <summary>
        /// Property ids are computed once and shared by all instances, so the set calls don't look
        /// up names each time.
        /// </summary>
        static readonly int ShaderIdSkyTextureTransition = Shader.PropertyToID("_SkyTextureTransition");
        static readonly int ShaderIdTransition = Shader.PropertyToID("_Transition");

        //*****************************************************************************************
        //
        //*****************************************************************************************

        GameObject mSkydome;
        Material mMaterial;

        Shader mSkyShader;
        Shader mSkyShaderTransition;

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public SkyHelper()
        {
            // Both shaders are found at construction, before any dome exists.
            mSkyShader = Shader.Find("DawnOfMan/Skydome");
            mSkyShaderTransition = Shader.Find("DawnOfMan/SkydomeTransition");
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void destroy()
        {
            // The material is destroyed separately because Renderer.material returns a
            // per-renderer copy that is not destroyed together with the object.
            Object.Destroy(mSkydome);
            Object.Destroy(mMaterial);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void createSkydome(GameObject terrainObject, TerrainParameters terrainParameters)
        {
            var terrainSize = terrainParameters.Main.getTerrainSize();
            var terrainCenter = new Vector3(terrainSize.x * 0.5f, 0.0f, terrainSize.z * 0.5f);

            mSkydome = ResourceUtil.instantiate<GameObject>("Terrain/Skydome/PrefabSkydome");
            mSkydome.name = "Skydome";
            mSkydome.transform.position = terrainCenter;
            // With worldPositionStays false, the terrain-centre value becomes the local position,
            // so the dome is centred relative to the terrain object and scaled to 10000.
            mSkydome.transform.SetParent(terrainObject.transform, false);
            mSkydome.transform.localScale = Vector3.one * 10000.0f;

            // Reading .material gives a copy owned by this renderer, so the shader and texture
            // changes below don't alter the prefab's material asset.
            mMaterial = mSkydome.GetComponentInChildren<Renderer>().material;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        // NOTE: Could move up a level (destroy old, create new, assign new, or initial sky params
        public void setSky(Texture2D sky)
        {
            
            // Switching back to the plain shader ends any transition that is in progress.
            mMaterial.shader = mSkyShader;
            mMaterial.SetTexture(ShaderIdSkyTexture, sky);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setSkyTransitionInit(Texture2D sky, Texture2D skyTransition)
        {

            mMaterial.shader = mSkyShaderTransition;
            mMaterial.SetTexture(ShaderIdSkyTexture, sky);
            mMaterial.SetTexture(ShaderIdSkyTextureTransition, skyTransition);
            // Blend 0 shows the first sky; setSkyTransition moves it toward skyTransition.
            mMaterial.SetFloat(ShaderIdTransition, 0.0f);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setSkyTransition(float transition)
        {
            // Only changes the blend value. setSkyTransitionInit has to have selected the
            // transition shader and textures for it to have a visible effect.
            mMaterial.SetFloat(ShaderIdTransition, transition);
        }
    }
}

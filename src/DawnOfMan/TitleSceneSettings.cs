using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Model in the title settings class.
    /// </summary>
    [System.Serializable]
    public class Model
    {
        [HideInInspector]
        public string Name;
        public GameObject Prefab;
        public AnimationClip Clip;
        public float Speed = 1.0f;

        /// <summary>
        /// Method called when changes occur in the editor.
        /// </summary>
        public void onValidate()
        {
            if (Prefab != null)
            {
                // Keeps the hidden Name in step with the assigned prefab; with no prefab the old
                // name is kept.
                Name = EditorUtil.getCleanName(Prefab);
            }
        }
    }

    /// <summary>
    /// Initial model in the title settings class.
    /// </summary>
    [System.Serializable]
    public class InitialModel
    {
        [HideInInspector]
        public string Name;
        public GameObject Prefab;
        public Vector3 Position;

        /// <summary>
        /// Method called when changes occur in the editor.
        /// </summary>
        public void onValidate()
        {
            if (Prefab != null)
            {
                // Same naming rule as Model: the hidden Name follows the prefab and is left as is
                // while no prefab is assigned.
                Name = EditorUtil.getCleanName(Prefab);
            }
        }
    }

    /// <summary>
    /// Class representing settings for the title scene.
    /// </summary>
    public class TitleSceneSettings : MonoBehaviour
    {
        public Color FogColor = Color.red;
        public FogMode FogMode = FogMode.Exponential;
        public float FogDensity = 0.002f;

        public InitialModel[] InitialModels;
        public Model[] Models;

        private static TitleSceneSettings mTitleSceneSettings;

        /// <summary>
        /// Retrieves the singleton instance.
        /// </summary>
        public static TitleSceneSettings Instance
        {
            get
            {
                // Loaded lazily from the prefab asset on first access and cached in a static for
                // later calls.
                if (mTitleSceneSettings == null)
                {
                    GameObject title = ResourceUtil.load<GameObject>("Main/Title/PrefabTitleSceneSettings");
                    // The component comes from the loaded prefab asset, not a scene instance, so
                    // its values are shared by every caller.
                    mTitleSceneSettings = title.GetComponent<TitleSceneSettings>();
                }

                return mTitleSceneSettings;
            }
        }

        /// <summary>
        /// Gets all title models.
        /// </summary>
        /// <returns>The title models.</returns>
        public Model[] getModels()
        {
            return Models;
        }

        /// <summary>
        /// Gets a random title model.
        /// </summary>
        /// <returns>The title model.</returns>
        public Model getRandomModel()
        {
            // Throws if Models is empty.
            return Models[RandomGenerator.Instance.range(0, Models.Length)];
        }
    }
}

using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    // A MonoBehaviour that resembles an entry point, there's a bunch of callbacks that are forwarded to the game manager.
    public class GameBehaviour : MonoBehaviour
    {
        public GameBehaviour()
        {
        }

        #region Unity MonoBehaviour Functions

        /// <summary>
        /// Errors are still rendered after a failure, but the game's GUI stops.
        /// </summary>
        void OnGUI()
        {
            ErrorManager.render();

            if (!ErrorManager.hasErrorOcurred())
            {
                // Ignore layout events.
                if (Event.current.type != EventType.Layout)
                {
                    Singleton<GameManager>.Instance.onGui();
                }
            }
        }

        void FixedUpdate()
        {
            if (!ErrorManager.hasErrorOcurred())
            {
                // Time.deltaTime inside FixedUpdate gives the fixed timestep.
                Singleton<GameManager>.Instance.fixedUpdate(Time.deltaTime);

                if (Singleton<GameManager>.Instance.isEndOfFramePending())
                {
                    StartCoroutine(onEndOfFrame());
                }
            }
        }

        void Update()
        {
            ErrorManager.update(Time.unscaledDeltaTime);

            if (!ErrorManager.hasErrorOcurred())
            {
                Singleton<GameManager>.Instance.update(Time.unscaledDeltaTime);
            }
        }

        // VSync and FPS Limit script.
        // Set as auto and checks every focus.
        void OnApplicationFocus(bool focusStatus)
        {
            if (focusStatus)
            {
                if (Singleton<Settings>.Instance.isReady())
                {
                    // Set V-Sync/FPS Limit here for does options that are available only after initialization.
                    QualitySettings.vSyncCount = (!Singleton<Settings>.Instance.getVSync()) ? 0 : 1;
                    Application.targetFrameRate = Singleton<Settings>.Instance.getFpsLimit();
                }
            }
            else
            {
                // Cap the frame rate when alt tabbed to prevent cpu hogging.
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 60;
            }
        }

        #endregion

        System.Collections.IEnumerator onEndOfFrame()
        {
            yield return new WaitForEndOfFrame();

            Singleton<GameManager>.Instance.onEndOfFrame();
        }

        void OnApplicationQuit()
        {
            Singleton<GameManager>.Instance.onQuit();
        }
    }
}

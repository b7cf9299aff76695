/*
 * Abstract base for a game state. Every hook is an empty virtual method, and the queries by
 * default report a finished load (true, progress 1), no loading screen and no texture. A subclass
 * overrides only the members it needs.
 */
using UnityEngine;

namespace DawnOfMan
{
    public abstract class GameState
    {
        protected GameState()
        {

        }

        public virtual void init()
        {

        }

        public virtual void destroy()
        {

        }

        public virtual void updateLoad()
        {

        }

        public virtual void onReady()
        {

        }

        public virtual bool isLoaded()
        {
            return true;
        }

        public virtual float getLoadProgress()
        {
            return 1.0f;
        }

        public virtual bool requiresLoadingScreen()
        {
            return false;
        }

        public virtual void fixedUpdate(float timeStep, int frameIndex)
        {

        }

        public virtual void update(float timeStep)
        {

        }

        public virtual void onGui()
        {

        }

        public virtual void onPostRender()
        {

        }

        /// <summary>
        /// Null is the default, matching requiresLoadingScreen returning false.
        /// </summary>
        public virtual Texture2D getLoadingScreen()
        {
            return null;
        }
    }
}

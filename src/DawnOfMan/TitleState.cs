using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Base class for an individual title state.
    /// </summary>
    public abstract class TitleState
    {
        /// <summary>
        /// Null until setGameStateTitle is called; setState depends on it being set first.
        /// </summary>
        protected GameStateTitle mGameStateTitle;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected TitleState()
        {
        }

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public virtual void init()
        {
        }

        /// <summary>
        /// Destroys the state.
        /// </summary>
        public virtual void destroy()
        {
        }

        /// <summary>
        /// Performs update duties by the state.
        /// </summary>
        /// <param name="timeStep">Time in seconds since last method call.</param>
        public virtual void update(float timeStep)
        {
        }

        /// <summary>
        /// Draws OnGUI mode elements.
        /// </summary>
        public virtual void onGui()
        {
        }

        /// <summary>
        /// Sets the given title state.
        /// </summary>
        /// <param name="titleState">The title state.</param>
        protected void setState(TitleState titleState)
        {
            // Hands the switch to the owning title game state, which decides when this state is
            // replaced.
            mGameStateTitle.setTitleState(titleState);
        }

        /// <summary>
        /// Sets the game title state.
        /// </summary>
        /// <param name="gameStateTitle">The game state.</param>
        public void setGameStateTitle(GameStateTitle gameStateTitle)
        {
            mGameStateTitle = gameStateTitle;
        }
    }
}

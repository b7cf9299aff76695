/*
 * Drives the game's top-level loop by holding one active GameState and moving it from loading to
 * ready. The constructor sets up error reporting, refuses to run on any engine version other than
 * the expected one, and enters the init state through setState. Every later state change also goes
 * through setState, which destroys the old state, initialises the new one, restarts the fade and
 * clears the ready flag. While not ready, update steps the state's loading and onGui draws a
 * loading screen or a full fade. Once the state is loaded, a key press, or a state without a
 * loading screen, calls onReady, and from then on update, fixedUpdate, onGui and onPostRender are
 * forwarded to the state.
 */
using UnityEngine;
using System;
using MeldeMex;

namespace DawnOfMan
{
    // Game manager, contains most of the managers and controls the main flow of the game.
    public class GameManager : Singleton<GameManager>
    {
        /// <summary>
        /// Hint text for the loading screen. setState picks a new one only when the new state needs
        /// a loading screen; otherwise the old text is kept.
        /// </summary>
        private string mLoadingHint;

        // Main game state machine.
        private GameState mGameState;

        private ScreenRenderer mScreenRenderer;
        /// <summary>
        /// Fade-in time left after the state becomes ready. setState resets it to 1, update counts
        /// it down, and onGui draws the fade while it is above zero.
        /// </summary>
        private float mFadeTimer = 1.0f;

        /// <summary>
        /// Step counter handed to the state's fixedUpdate, wrapping from 63 back to 0.
        /// </summary>
        private int mFrameIndex = 0;

        /// <summary>
        /// False from setState until onReady is called. It decides which branch update,
        /// fixedUpdate, onGui and onPostRender take.
        /// </summary>
        private bool mReady = false;

        /// <summary>
        /// Toggled by Ctrl+Shift+U in onGui. When false, the state and the GUI manager are not
        /// drawn, but the fade still is.
        /// </summary>
        private bool mRenderGui = true;

        // Timing.
        private PerformanceTimer mUpdateTimer = new PerformanceTimer("GameManager.update()");
        private PerformanceTimer mFixedUpdateTimer = new PerformanceTimer("GameManager.fixedUpdate()");
        private PerformanceTimer mGuiUpdateTimer = new PerformanceTimer("GameManager.onGui()");

        public GameManager()
        {
            Platform platform = Platform.Instance;
            ErrorManager.init("0.5.2");

            // Check the Unity version.
            if (!Application.unityVersion.StartsWith("2017.3.1"))
            {
                // Throwing here stops construction before any state is entered.
                throw new System.Exception("You need to run this using Unity 2017.3.1, you are using: " + Application.unityVersion);
            }

            mScreenRenderer = new ScreenRenderer();

            // Enter init state.
            setState(new GameStateInit());
        }

        public void update(float timeStep)
        {
            mUpdateTimer.startSample();

            mScreenRenderer.update(timeStep);

            Singleton<MusicPlayer>.Instance.update(timeStep);

            Singleton<GuiManager>.Instance.update(timeStep);

            // Ready state, let the game state update.
            if (mReady)
            {
                // Update fade.
                if (mFadeTimer > 0)
                {
                    // Counts down only after ready, so the fade starts at full strength when
                    // loading ends. The timer can go slightly negative, which onGui treats as
                    // finished.
                    mFadeTimer -= timeStep;
                }

                mGameState.update(timeStep);
            }
            else
            {
                // updateLoad is called once per frame until the state reports it is loaded, so
                // loading is spread across frames.
                if (!mGameState.isLoaded())
                {
                    mGameState.updateLoad();
                }

                // Determine if we finished loading so that we can go into a ready state.
                if (mGameState.isLoaded())
                {
                    // A state with a loading screen waits on the finished screen until any key is
                    // held. Other states become ready on the first frame after loading completes.
                    if (Input.anyKey || !mGameState.requiresLoadingScreen())
                    {
                        mGameState.onReady();
                        mReady = true;
                    }
                }
            }

            mUpdateTimer.stopSample();
        }

        public void fixedUpdate(float timeStep)
        {
            mFixedUpdateTimer.startSample();

            // Ready state, let the game state update.
            if (mReady)
            {
                mGameState.fixedUpdate(timeStep, mFrameIndex);

                mFrameIndex = (mFrameIndex + 1) % 64;
            }

            // Sound effects, GUI fixed updates and the scheduler run even while loading.
            Singleton<SfxPlayer>.Instance.update(timeStep);
            Singleton<GuiManager>.Instance.fixedUpdate(timeStep);

            // Update scheduler.
            GameApi.Instance.update(timeStep);

            mFixedUpdateTimer.stopSample();
        }

        public void onGui()
        {
            mGuiUpdateTimer.startSample();

            if (mReady)
            {

                // Check if gui toggle combo was pressed.
                if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.U && Event.current.control && Event.current.shift)
                {
                    // Acts on key release, so holding the combo toggles only once.
                    mRenderGui = !mRenderGui;
                }

                if (mRenderGui)
                {
                    mGameState.onGui();
                    Singleton<GuiManager>.Instance.onGui();
                }

                // Fade.
                if (mFadeTimer > 0)
                {
                    // Fade strength follows the remaining timer, e.g. 0.5 after half a unit of
                    // ready time.
                    mScreenRenderer.renderFade(mFadeTimer);
                }
            }
            else
            {
                // Loading screen.
                if (mGameState.requiresLoadingScreen())
                {
                    mScreenRenderer.renderLoading(mGameState.getLoadingScreen(), mGameState.isLoaded(), mGameState.getLoadProgress(), mLoadingHint);
                }
                else
                {
                    // States without a loading screen show a full fade while they load.
                    mScreenRenderer.renderFade(1.0f);
                }
            }

            if (Event.current.type == EventType.KeyUp)
            {
                if (Event.current.keyCode == KeyCode.SysReq)
                {
                    // Checked in both ready and loading branches; the argument is 2 with Shift
                    // held, otherwise 1.
                    Util.takeScreenshot(Event.current.shift ? 2 : 1);
                }
            }

            mGuiUpdateTimer.stopSample();
        }

        public void onPostRender()
        {
            if (mReady)
            {
                mGameState.onPostRender();
            }
        }

        public bool isEndOfFramePending()
        {
            return false;
        }

        public void onEndOfFrame()
        {
        }

        public void onQuit()
        {
            mGameState.destroy();

            GameApi.Instance.destroy();
        }

        public void setState(GameState gameState)
        {
            // Begin fading screen.
            mFadeTimer = 1.0f;
            // Cleared before the old state is destroyed, so the next update and onGui calls take
            // the loading branch for the new state.
            mReady = false;

            // Cleanup previous state.
            if (mGameState != null)
            {
                mGameState.destroy();
            }

            mGameState = gameState;
            mGameState.init();

            // Pick a new random hint.
            if (mGameState.requiresLoadingScreen())
            {
                int hintCount = StringList.getStringCount("hint");
                Profile profile = Singleton<Profile>.Instance;

                // The profile's hint counter modulo the hint count picks the string, e.g. counter
                // 7 with 5 hints selects hint_2. The counter is then advanced through
                // incrementNextHint and the profile is saved.
                mLoadingHint = StringReplacer.replace(StringList.get("hint_" + (profile.getNextHint() % hintCount)));
                profile.incrementNextHint(hintCount);
                profile.save();
            }
        }

        public string getCurrentGameStateId()
        {
            string fullName = mGameState.GetType().Name;

            // Returns the text after the last dot of the type name; a name without a dot is
            // returned whole.
            return fullName.Split('.')[(fullName.Split('.').Length - 1)];
        }
    }
}

/*
 * Provides a navigation graph of linked nodes with per-search A* bookkeeping, paths through that
 * graph whose walk positions are nudged away from node centres, particle effects that follow a
 * global time scale and shut down in stages, and a platform layer for user, achievements and file
 * storage. Paths read node links and positions, and ParticleManager owns its wrappers and polls
 * them each update until they report destruction. The platform layer is a chain: GameApi registers
 * one static instance, its generic version creates a UserGeneric, and that user owns a
 * FileHelperGeneric that reads and writes under the user's Documents folder. Readiness flows back
 * up the same chain, from file helper to user to GameApi.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// Graph vertex with outgoing links, per-link costs, bit flags and A* state. addLink records a
    /// link only on this node, so a two-way connection needs a call on each node.
    /// </summary>
    public class NavigationNode
    {
        /// <summary>
        /// mLinks and mLinkCosts are parallel arrays, so index i of one matches index i of the
        /// other. Both are null, not empty, when the node has no links.
        /// </summary>
        private NavigationNode[] mLinks;
        private float[] mLinkCosts;
        private Vector3 mPosition;
        /// <summary>
        /// Created on the first open and then reused by later searches. Its execution id tells
        /// whether the data belongs to the current search, so nodes need no reset between searches.
        /// </summary>
        private AStarData mAStarData;
        private NodeFlags mFlags;
        private NavigationColor mNavigationColor = null;
        private bool mActive = true;

        public NavigationNode(Vector3 position, NodeFlags flags)
        {
            mPosition = position;
            mFlags = flags;
        }

        /// <summary>
        /// Each call grows both arrays by one element, so they stay the same length. Adding the
        /// same neighbour twice stores it twice.
        /// </summary>
        public void addLink(NavigationNode link, float cost)
        {
            if (mLinks == null)
            {
                mLinks = new[] { link };
                mLinkCosts = new[] { cost };
            }
            else
            {
                Array.Resize(ref mLinks, mLinks.Length + 1);
                mLinks[mLinks.Length - 1] = link;

                Array.Resize(ref mLinkCosts, mLinkCosts.Length + 1);
                mLinkCosts[mLinkCosts.Length - 1] = cost;
            }
        }

        /// <summary>
        /// Removes the first entry equal to link by moving the last entry into its slot and
        /// shrinking both arrays, so link order is not kept but cost pairs stay aligned. Example:
        /// links [A,B,C] minus A gives [C,B]. Removing the only link sets both arrays back to null,
        /// and a link that is absent throws.
        /// </summary>
        public void removeLink(NavigationNode link)
        {
            for (var i = 0; i < mLinks.Length; i++)
            {
                if (mLinks[i] == link)
                {
                    if (mLinks.Length == 1)
                    {
                        mLinks = null;
                        mLinkCosts = null;
                    }
                    else
                    {
                        // When the match is already the last entry, shrinking alone drops it.
                        if (i < mLinks.Length - 1)
                        {
                            mLinks[i] = mLinks[mLinks.Length - 1];
                            mLinkCosts[i] = mLinkCosts[mLinkCosts.Length - 1];
                        }

                        Array.Resize(ref mLinks, mLinks.Length - 1);
                        Array.Resize(ref mLinkCosts, mLinkCosts.Length - 1);
                    }

                    return;
                }
            }

            throw new Exception("Could not find link to remove");
        }

        public Vector3 getPosition()
        {
            return mPosition;
        }

        public void setPosition(Vector3 position)
        {
            mPosition = position;
        }

        /// <summary>
        /// Returns the stored array itself, or null when the node has no links, so callers must
        /// check for null.
        /// </summary>
        public NavigationNode[] getLinks()
        {
            return mLinks;
        }

        public float[] getLinkCosts()
        {
            return mLinkCosts;
        }

        public bool isActive()
        {
            return mActive;
        }

        public void setActive(bool active)
        {
            mActive = active;
        }

        public AStarData getAStarData()
        {
            return mAStarData;
        }

        /// <summary>
        /// A node counts as open only for the search whose id matches. Data left from an earlier
        /// search reads as neither open nor closed.
        /// </summary>
        public bool isOpen(int executionId)
        {
            return mAStarData != null && mAStarData.isOpen() && mAStarData.getExecutionId() == executionId;
        }

        public bool isClosed(int executionId)
        {
            return mAStarData != null && !mAStarData.isOpen() && mAStarData.getExecutionId() == executionId;
        }

        /// <summary>
        /// Reinitialises the reused AStarData with executionId, tagging it for the current search.
        /// </summary>
        public void open(int executionId)
        {
            if (mAStarData == null)
            {
                mAStarData = new AStarData();
            }

            mAStarData.init(executionId);
        }

        /// <summary>
        /// Needs a prior open call, because mAStarData stays null until then.
        /// </summary>
        public void close()
        {
            mAStarData.close();
        }

        public bool hasAnyFlag(NodeFlags flags)
        {
            return (mFlags & flags) != 0;
        }

        public void clearFlags()
        {
            mFlags = NodeFlags.None;
        }

        public void addFlags(NodeFlags flags)
        {
            mFlags |= flags;
        }

        public void removeFlags(NodeFlags flags)
        {
            // Clears only the given bits through an integer mask. Example: Water|ShallowWater
            // minus Water leaves ShallowWater.
            mFlags = (NodeFlags) ((int) mFlags & ~(int) flags);
        }

        public bool isInWater()
        {
            return hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater);
        }

        /// <summary>
        /// Steepest link: for each neighbour, divides the height difference by the straight-line
        /// distance and keeps the largest ratio. Example: a neighbour 3 higher and 4 across
        /// horizontally gives 3/5 = 0.6. A node with no links throws GameException.
        /// </summary>
        public float calculateSlope()
        {
            var slope = 0.0f;
            if (mLinks == null)
            {
                throw new GameException("Node at: " + mPosition + " with flags " + mFlags + " has no links");
            }

            var linkCount = mLinks.Length;
            for (var i = 0; i < linkCount; i++)
            {
                slope = Mathf.Max(slope, Mathf.Abs(mLinks[i].getPosition().y - mPosition.y) / (mLinks[i].getPosition() - mPosition).magnitude);
            }

            return slope;
        }

        public override string ToString()
        {
            return mPosition + ", " + mFlags;
        }

        /// <summary>
        /// Returns -1 when no navigation colour has been assigned.
        /// </summary>
        public int getColorIndex()
        {
            if (mNavigationColor != null)
            {
                return mNavigationColor.getIndex();
            }

            return -1;
        }

        public void setNavigationColor(NavigationColor navigationColor)
        {
            mNavigationColor = navigationColor;
        }

        public void setY(float y)
        {
            mPosition.y = y;
        }

        /// <summary>
        /// Drops this node's own links and deactivates it. Neighbours that link to it keep their
        /// references.
        /// </summary>
        public void destroy()
        {
            mLinks = null;
            mLinkCosts = null;
            mActive = false;
        }
    }

    /// <summary>
    /// Ordered list of nodes from start towards the target, plus a parallel list of walk positions.
    /// init offsets the positions from the node centres.
    /// </summary>
    public class NavigationPath
    {
        /// <summary>
        /// isComputed treats every status except Processing as a finished result.
        /// </summary>
        public enum Status
        {
            Processing,
            Full,
            Partial,
            Blocked
        }

        private Vector3 mTargetPosition;
        private NavigationNode mTargetNode;
        /// <summary>
        /// mNodes and mPositions stay index-aligned. addNodeFront and popNode change both lists,
        /// and init shifts positions but removes from both lists.
        /// </summary>
        private readonly List<NavigationNode> mNodes = new List<NavigationNode>();
        private readonly List<Vector3> mPositions = new List<Vector3>();
        private PathingFlags mPathingFlags;
        /// <summary>
        /// Starts as Full, not Processing, so a new path reads as computed until setStatus changes
        /// it.
        /// </summary>
        private Status mStatus = Status.Full;

        public NavigationPath(Vector3 targetPosition, NavigationNode targetNode, PathingFlags flags)
        {
            mTargetPosition = targetPosition;
            mTargetNode = targetNode;
            mPathingFlags = flags;
        }

        public void setStatus(Status status)
        {
            mStatus = status;
        }

        /// <summary>
        /// Inserting at the front lets a caller that walks back from the goal through predecessors
        /// end up with nodes in forward order. The position is copied from the node at insert time.
        /// </summary>
        public void addNodeFront(NavigationNode node)
        {
            mNodes.Insert(0, node);
            mPositions.Insert(0, node.getPosition());
        }

        public List<NavigationNode> getNodes()
        {
            return mNodes;
        }

        public List<Vector3> getPositions()
        {
            return mPositions;
        }

        public bool contains(NavigationNode node)
        {
            return mNodes.Contains(node);
        }

        public bool anyNodes()
        {
            return mNodes.Count > 0;
        }

        public int getNodeCount()
        {
            return mNodes.Count;
        }

        /// <summary>
        /// Throws on an empty path, so check anyNodes first.
        /// </summary>
        public NavigationNode getFirstNode()
        {
            return mNodes[0];
        }

        public Vector3 getFirstPosition()
        {
            return mPositions[0];
        }

        public Vector3 getTargetPosition()
        {
            return mTargetPosition;
        }

        public NavigationNode getTargetNode()
        {
            return mTargetNode;
        }

        /// <summary>
        /// Advances the path by dropping the front entry from both lists. RemoveAt(0) shifts every
        /// remaining element down.
        /// </summary>
        public void popNode()
        {
            mNodes.RemoveAt(0);
            mPositions.RemoveAt(0);
        }

        public Status getStatus()
        {
            return mStatus;
        }

        public bool isPartial()
        {
            return mStatus == Status.Partial;
        }

        public bool isComputed()
        {
            return mStatus != Status.Processing;
        }

        /// <summary>
        /// Moves only interior positions, in two passes, leaving the first and last untouched, and
        /// then drops the final entry. Call it once after all nodes are added, since each call
        /// shifts positions again and removes another node.
        /// </summary>
        public void init()
        {
            // add offset towards common link
            for (var i = 1; i < mNodes.Count - 1; i++)
            {
                // commonLink is a neighbour shared by the previous and next node, other than the
                // current node.
                var commonLink = findCommonLink(mNodes[i - 1], mNodes[i], mNodes[i + 1]);
                 // Skips the shift when the node lies within sqrt(0.5), about 0.71 units, of the
                 // midpoint of its neighbours, which means the path is nearly straight here.
                 // Example: previous (0,0,0), next (2,0,0), node (1,0,0.5) gives a squared
                 // distance of 0.25 < 0.5, so it is skipped.
                 if (((mNodes[i-1].getPosition() + mNodes[i+1].getPosition()) * 0.5f - mNodes[i].getPosition()).sqrMagnitude < 0.5f)
                    continue;
                // An inactive shared neighbour gives no pull.
                if (commonLink != null && commonLink.isActive())
                {
                    var offsetDirection = (commonLink.getPosition() - mNodes[i].getPosition()).normalized;
                    // Shifts the walk position 0.75 units towards the shared neighbour, cutting
                    // the corner formed by previous, node and next.
                    mPositions[i] += offsetDirection * 0.75f;
                }
            }

            // add random offset
            for (var i = 1; i < mNodes.Count - 1; i++)
            {
                var node = mNodes[i];
                var links = node.getLinks();
                if (links != null && links.Length > 0)
                {
                    var randomLink = links[Singleton<RandomGenerator>.Instance.range(0, links.Length)];
                    var offsetDirection = (randomLink.getPosition() - node.getPosition()).normalized;
                    // Crossing the path direction (next minus previous) with up gives a horizontal
                    // vector across the path. Flipping whenever the dot product is positive keeps
                    // each random offset on the side where that dot product is zero or negative.
                    if (Vector3.Dot(offsetDirection, Vector3.Cross(mNodes[i + 1].getPosition() - mNodes[i - 1].getPosition(), Constants.Vector3Up).normalized) > 0.0f)
                    {
                        offsetDirection = -offsetDirection;
                    }

                    // The random size is between 0 and 0.25 units, well below the 0.75 corner
                    // shift.
                    mPositions[i] += offsetDirection * Singleton<RandomGenerator>.Instance.range(0.0f, 0.25f);
                }
            }

            // remove last
            if (mNodes.Count > 0)
            {
                mNodes.RemoveAt(mNodes.Count - 1);
                mPositions.RemoveAt(mPositions.Count - 1);
            }
        }

        /// <summary>
        /// Scans every pair across both link arrays and returns the first shared neighbour in
        /// previousNode's link order, or null. Both neighbours are expected to have non-null link
        /// arrays.
        /// </summary>
        private NavigationNode findCommonLink(NavigationNode previousNode, NavigationNode node, NavigationNode nextNode)
        {
            var previousLinks = previousNode.getLinks();
            for (var i = 0; i < previousLinks.Length; i++)
            {
                var nextLinks = nextNode.getLinks();
                for (var j = 0; j < nextLinks.Length; j++)
                {
                    if (previousLinks[i] == nextLinks[j] && previousLinks[i] != node)
                        return previousLinks[i];
                }
            }

            return null;
        }

        public override string ToString()
        {
            return "NavPath(" + mStatus + ", nodes: " + mNodes.Count + ", target: " + mTargetPosition + ")";
        }

        public bool hasAnyFlag(PathingFlags flags)
        {
            return (mPathingFlags & flags) != 0;
        }
    }

    /// <summary>
    /// Creates particle prefabs under one shared parent object, wraps each one, and applies the
    /// current time scale. Each update it drops wrappers that report they have destroyed their
    /// object.
    /// </summary>
    public class ParticleManager : TransientSingleton<ParticleManager>
    {
        private GameObject mParent;
        private float mTimeScale = 1.0f;
        private readonly List<ParticleWrapper> mWrappers = new List<ParticleWrapper>();
        private readonly List<ParticleWrapper> mPendingRemoval = new List<ParticleWrapper>();

        /// <summary>
        /// Turns direction into a rotation facing along it, then delegates to the rotation
        /// overload.
        /// </summary>
        public ParticleWrapper create(GameObject prefab, Vector3 position, Vector3 direction, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
        {
            return create(prefab, position, Quaternion.LookRotation(direction), particleTimeScale, originator);
        }

        public ParticleWrapper create(GameObject prefab, Vector3 position, Quaternion rotation, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
        {
            // The parent is created lazily. Unity's overloaded null check also makes this true
            // after the parent object has been destroyed, so a new parent is then created.
            if (mParent == null)
            {
                mParent = new GameObject();
                mParent.name = "Particles";
            }

            var particleObject = UnityEngine.Object.Instantiate(prefab, position, rotation, mParent.transform);

            var wrapper = new ParticleWrapper(particleObject, particleTimeScale, originator);
            // Any other ParticleTimeScale value leaves the prefab's own simulation speed
            // untouched.
            if (particleTimeScale == ParticleTimeScale.Full)
            {
                wrapper.setTimeScale(mTimeScale);
            }
            else if (particleTimeScale == ParticleTimeScale.Partial)
            {
                wrapper.setTimeScale(getPartialTimeScale(mTimeScale));
            }

            mWrappers.Add(wrapper);
            return wrapper;
        }

        public ParticleWrapper create(GameObject prefab, Vector3 position, ParticleTimeScale particleTimeScale = ParticleTimeScale.Full, string originator = null)
        {
            return create(prefab, position, Quaternion.identity, particleTimeScale, originator);
        }

        /// <summary>
        /// Finished wrappers are collected first and removed afterwards, so mWrappers is not
        /// changed while it is being walked by index.
        /// </summary>
        public void update(float timeStep)
        {
            var count = mWrappers.Count;
            for (var i = 0; i < count; i++)
            {
                if (mWrappers[i].update(timeStep))
                {
                    mPendingRemoval.Add(mWrappers[i]);
                }
            }

            var removalCount = mPendingRemoval.Count;
            for (var i = 0; i < removalCount; i++)
            {
                mWrappers.Remove(mPendingRemoval[i]);
            }

            mPendingRemoval.Clear();
        }

        /// <summary>
        /// Reapplies the new scale to every live wrapper by its mode, so running effects change
        /// speed along with new ones.
        /// </summary>
        public void onTimeScaleChanged(float timeScale)
        {
            mTimeScale = timeScale;
            var count = mWrappers.Count;
            for (var i = 0; i < count; i++)
            {
                var particleTimeScale = mWrappers[i].getParticleTimeScale();
                if (particleTimeScale == ParticleTimeScale.Full)
                {
                    mWrappers[i].setTimeScale(mTimeScale);
                }
                else if (particleTimeScale == ParticleTimeScale.Partial)
                {
                    mWrappers[i].setTimeScale(getPartialTimeScale(mTimeScale));
                }
            }
        }

        public override void destroy()
        {
            base.destroy();
            UnityEngine.Object.Destroy(mParent);
        }

        /// <summary>
        /// Damps speed-ups only. A scale at or below 1 passes through, and a larger one is replaced
        /// by its square root. Example: 4 becomes 2, and 0.5 stays 0.5.
        /// </summary>
        private float getPartialTimeScale(float timeScale)
        {
            if (timeScale <= 1.0f)
            {
                return timeScale;
            }

            return Mathf.Sqrt(timeScale);
        }
    }

    /// <summary>
    /// Drives one effect through Running, then Stopping, then WaitingToDestroy. update returns true
    /// on the call that destroys the GameObject, which tells the manager to drop the wrapper.
    /// </summary>
    public class ParticleWrapper
    {
        /// <summary>
        /// Marks that no stop countdown is pending. It is only counted down in the Stopping state.
        /// </summary>
        private const float InvalidTime = float.MaxValue;

        private GameObject mObject;
        private ParticleSystem[] mParticleSystems;
        /// <summary>
        /// Emission rates captured at construction. setEmissionRatio scales from these, so repeated
        /// ratios do not compound.
        /// </summary>
        private float[] mOriginalRates;
        private ParticleState mState = ParticleState.Running;
        private float mTimeLeft = InvalidTime;
        private ParticleTimeScale mParticleTimeScale = ParticleTimeScale.Full;
        private string mOriginator;

        public ParticleWrapper(GameObject gameObject, ParticleTimeScale particleTimeScale, string originator)
        {
            mParticleTimeScale = particleTimeScale;
            mObject = gameObject;
            mParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            mOriginalRates = new float[mParticleSystems.Length];
            mOriginator = originator;
            for (var i = 0; i < mParticleSystems.Length; i++)
            {
                // Only the constant part of each rate is read.
                mOriginalRates[i] = mParticleSystems[i].emission.rateOverTime.constant;
            }
        }

        public bool update(float timeStep)
        {
            switch (mState)
            {
                // Counts down the stop delay, then zeroes emission and bursts so existing
                // particles can finish their lifetime before destruction.
                case ParticleState.Stopping:
                    mTimeLeft -= timeStep;
                    if (mTimeLeft <= 0.0f)
                    {
                        for (var i = 0; i < mParticleSystems.Length; i++)
                        {
                            // Unity's module structs pass writes through to the particle system,
                            // so assigning to this local copy takes effect.
                            var emission = mParticleSystems[i].emission;
                            emission.rateOverTime = 0;
                            emission.burstCount = 0;
                        }

                        mState = ParticleState.WaitingToDestroy;
                    }

                    break;
                // Destroys the object once no system has live particles and returns true.
                case ParticleState.WaitingToDestroy:
                    if (!anyParticlesLeft())
                    {
                        UnityEngine.Object.Destroy(mObject);
                        return true;
                    }

                    break;
            }

            return false;
        }

        private bool anyParticlesLeft()
        {
            for (var i = 0; i < mParticleSystems.Length; i++)
            {
                if (mParticleSystems[i].particleCount > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The default of 0 makes emission stop on the next update.
        /// </summary>
        public void stop(float time = 0.0f)
        {
            mTimeLeft = time;
            mState = ParticleState.Stopping;
        }

        /// <summary>
        /// Sets simulationSpeed on every child system, scaling how fast the whole effect plays.
        /// </summary>
        public void setTimeScale(float timeScale)
        {
            for (var i = 0; i < mParticleSystems.Length; i++)
            {
                var main = mParticleSystems[i].main;
                main.simulationSpeed = timeScale;
            }
        }

        /// <summary>
        /// Scales each system's captured rate. Example: a ratio of 0.5 on an original 20 per second
        /// gives 10.
        /// </summary>
        public void setEmissionRatio(float ratio)
        {
            for (var i = 0; i < mParticleSystems.Length; i++)
            {
                var emission = mParticleSystems[i].emission;
                emission.rateOverTime = ratio * mOriginalRates[i];
            }
        }

        public ParticleTimeScale getParticleTimeScale()
        {
            return mParticleTimeScale;
        }

        public void setPosition(Vector3 position)
        {
            mObject.transform.position = position;
        }

        public string getOriginator()
        {
            return mOriginator;
        }
    }

    /// <summary>
    /// Callback-based file storage: results arrive through the delegates, either before the call
    /// returns or later, depending on the subclass. save and delete each wrap one FileOp and pass
    /// it to write.
    /// </summary>
    public abstract class FileHelper
    {
        public delegate void ListFilesCallback(string[] files);

        public delegate void LoadCallback(FileOpResult result, byte[] data);

        public delegate void WriteCallback(FileOpResult result, string errorMessage);

        public abstract bool isReady();

        public abstract void update();

        public abstract void listFiles(string folder, ListFilesCallback callback);

        public abstract void load(string folder, string filename, LoadCallback callback);

        /// <summary>
        /// Applies a batch of save and delete ops inside one folder and reports a single combined
        /// result.
        /// </summary>
        public abstract void write(string folder, FileOp[] ops, WriteCallback callback);

        public void save(string folder, string filename, byte[] data, WriteCallback callback)
        {
            write(folder, new[] { new FileOpSave(filename, data) }, callback);
        }

        public void delete(string folder, string filename, WriteCallback callback)
        {
            write(folder, new[] { new FileOpDelete(filename) }, callback);
        }
    }

    public class FileOpSave : FileOp
    {
        public readonly byte[] Data;

        public FileOpSave(string filename, byte[] data) : base(filename)
        {
            Data = data;
        }
    }

    public class FileOpDelete : FileOp
    {
        public FileOpDelete(string filename) : base(filename)
        {
        }
    }

    /// <summary>
    /// Holds a filename relative to the folder that is passed to write.
    /// </summary>
    public abstract class FileOp
    {
        public readonly string Filename;

        protected FileOp(string filename)
        {
            Filename = filename;
        }
    }

    /// <summary>
    /// Base for platform services. The constructor registers this object as the single static
    /// instance, and constructing a second one throws.
    /// </summary>
    public abstract class GameApi
    {
        public class Params
        {
            public readonly string[] RegisteredFolders;

            protected Params(string[] registeredFolders)
            {
                RegisteredFolders = registeredFolders;
            }
        }

        /// <summary>
        /// Last id sent, so setRichPresence forwards only changes. It starts as null, so the first
        /// non-null id is sent.
        /// </summary>
        private string mRichPresenceId = null;

        protected GameApi()
        {
            if (mInstance != null)
            {
                throw new Exception("GameApi has already been instantiated");
            }

            mInstance = this;
        }

        public abstract string getName();

        public abstract void destroy();

        public abstract void update(float timeStep);

        public abstract bool isReady();

        public abstract User getUser();

        public abstract void unlockAchievement(string id);

        public abstract bool isAchievementUnlocked(string id);

        protected abstract void setRichPresenceInternal(string id);

        public void setRichPresence(string id)
        {
            if (id != mRichPresenceId)
            {
                mRichPresenceId = id;
                setRichPresenceInternal(id);
            }
        }

        /// <summary>
        /// Returns null when getUser returns null, rather than throwing itself.
        /// </summary>
        public FileHelper getFileHelper()
        {
            FileHelper fileHelper = null;
            var user = getUser();
            if (user != null)
            {
                fileHelper = user.getFileHelper();
            }

            return fileHelper;
        }

        public static GameApi Instance
        {
            get
            {
                if (mInstance == null)
                {
                    throw new Exception("GameApi must be instantiated before use");
                }

                return mInstance;
            }
        }

        public virtual bool isCommunityContentEnabled()
        {
            return false;
        }

        public virtual bool isWorkshopEnabled()
        {
            return false;
        }
        public virtual List<string> getWorkshopItems()
        {
            return null;
        }

        public virtual void openWorkshop(string tag)
        {
        }

        protected static GameApi mInstance = null;
    }

    public abstract class User
    {
        public abstract bool isReady();

        public abstract void update();

        public abstract string getName();

        public abstract Texture2D getAvatar();

        public abstract FileHelper getFileHelper();
    }

    /// <summary>
    /// Synchronous file storage rooted at a product-named folder under MyDocuments. Every callback
    /// runs before the method returns.
    /// </summary>
    public class FileHelperGeneric : FileHelper
    {
        private static readonly char Slash = System.IO.Path.DirectorySeparatorChar;
        private readonly string mBasePath;
        private readonly string[] mRegisteredFolders;

        public FileHelperGeneric(string[] fileHelperFolders)
        {
            // Spaces become underscores before the name conversion, and the result names the base
            // folder, which is created at construction.
            var productName = Util.lowerCaseToCamelCase(Application.productName.Replace(" ", "_"));
            mBasePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Slash + productName;
            System.IO.Directory.CreateDirectory(mBasePath);
            mRegisteredFolders = fileHelperFolders;
        }

        public override bool isReady()
        {
            return true;
        }

        public override void update()
        {
        }

        /// <summary>
        /// Passes null, not an empty array, when the folder does not exist. Otherwise names are
        /// sorted newest first by last write time.
        /// </summary>
        public override void listFiles(string folder, ListFilesCallback callback)
        {
            string[] files = null;
            folder = mBasePath + Slash + folder;
            if (System.IO.Directory.Exists(folder))
            {
                var directoryInfo = new System.IO.DirectoryInfo(folder);
                var info = directoryInfo.GetFiles();
                Array.Sort(info, compareByDate);
                files = new string[info.Length];

                for (int i = 0; i < info.Length; i++)
                {
                    files[i] = info[i].Name;
                }
            }

            callback(files);
        }

        private int compareByDate(System.IO.FileInfo a, System.IO.FileInfo b)
        {
            // Negating the comparison sorts by descending last write time.
            return -a.LastWriteTime.CompareTo(b.LastWriteTime);
        }

        /// <summary>
        /// A missing file reports Error with null data. Read exceptions propagate to the caller.
        /// </summary>
        public override void load(string folder, string filename, LoadCallback callback)
        {
            var filepath = mBasePath + Slash + folder + Slash + filename;
            FileOpResult result = FileOpResult.Error;
            byte[] data = null;
            if (System.IO.File.Exists(filepath))
            {
                data = System.IO.File.ReadAllBytes(filepath);
                result = FileOpResult.Ok;
            }

            callback(result, data);
        }

        /// <summary>
        /// Only write checks folder registration; listFiles and load accept any folder. The result
        /// is Ok only when every op completed, and errorMessage keeps the message of the last
        /// failed save. The callback may be null here.
        /// </summary>
        public override void write(string folder, FileOp[] ops, WriteCallback callback)
        {
            checkFolderIsRegistered(folder);

            folder = mBasePath + Slash + folder;
            System.IO.Directory.CreateDirectory(folder);
            var allFilesSaved = true;
            string errorMessage = null;
            foreach (var o in ops)
            {
                var completed = false;
                var filename = folder + Slash + o.Filename;
                if (o is FileOpSave)
                {
                    try
                    {
                        var s = (FileOpSave)o;
                        // The full data goes to a _tmp file first, then replaces the target. If
                        // writing the temp file fails, the existing file is left untouched.
                        // GetDirectoryName plus CreateDirectory allows filenames that contain
                        // subfolders.
                        var tmpFilename = filename + "_tmp";
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
                        System.IO.File.WriteAllBytes(tmpFilename, s.Data);
                        System.IO.File.Delete(filename);
                        System.IO.File.Move(tmpFilename, filename);
                        completed = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        errorMessage = e.Message;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        errorMessage = e.Message;
                    }
                }
                else if (o is FileOpDelete)
                {
                    // Exceptions from a delete are not caught here. They propagate out of write,
                    // skipping the remaining ops and the callback.
                    System.IO.File.Delete(filename);
                    completed = true;
                }
                else
                {
                    throw new Exception("Unhandled FileOp type");
                }

                // Once false it stays false, while the remaining ops still run.
                allFilesSaved = allFilesSaved && completed;
            }

            var result = allFilesSaved ? FileOpResult.Ok : FileOpResult.Error;

            if (callback != null)
            {
                callback(result, errorMessage);
            }
        }

        private void checkFolderIsRegistered(string folder)
        {
            foreach (var registeredFolder in mRegisteredFolders)
            {
                if (registeredFolder.Equals(folder))
                {
                    return;
                }
            }

            throw new Exception("Folder '" + folder + "' has not been registered");
        }
    }

    /// <summary>
    /// Defers every operation by mDelay milliseconds on a thread-pool timer and then runs the
    /// synchronous base code. Callbacks therefore run on pool threads, and isReady stays false
    /// until the init timer fires.
    /// </summary>
    public class FileHelperGenericEmulateAsync : FileHelperGeneric
    {
        private int mDelay;
        private bool mIsInitialised = false;
        private System.Threading.Timer mInitTimer;
        private readonly List<System.Threading.Timer> mTimers = new List<System.Threading.Timer>();

        public FileHelperGenericEmulateAsync(string[] registeredFolders, int asyncDelayMs = 1000) : base(registeredFolders)
        {
            mDelay = asyncDelayMs;
            // Fires once after mDelay, because the Infinite period prevents repeats.
            mInitTimer = new System.Threading.Timer(obj => { mIsInitialised = true; }, null, mDelay,
                System.Threading.Timeout.Infinite);
        }

        public override bool isReady()
        {
            return mIsInitialised;
        }

        public override void listFiles(string folder, ListFilesCallback callback)
        {
            startTimer(() => ListFilesNext(folder, callback));
        }

        public override void load(string folder, string filename, LoadCallback callback)
        {
            startTimer(() => LoadNext(folder, filename, callback));
        }

        public override void write(string folder, FileOp[] ops, WriteCallback callback)
        {
            startTimer(() => WriteNext(folder, ops, callback));
        }

        /// <summary>
        /// The timer is kept in mTimers until it fires, so the garbage collector cannot take it
        /// before the delay has passed.
        /// </summary>
        private void startTimer(System.Action operation)
        {
            System.Threading.Timer timer = null;
            // Created disarmed so it is already in mTimers, and the captured timer variable is
            // assigned, before it can fire. Change arms it afterwards.
            timer = new System.Threading.Timer(obj => { releaseTimer(timer); operation(); }, null,
                System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            lock (mTimers)
            {
                mTimers.Add(timer);
            }

            timer.Change(mDelay, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Locked because timer callbacks run concurrently on pool threads. The timer is removed
        /// from the list before it is disposed.
        /// </summary>
        private void releaseTimer(System.Threading.Timer timer)
        {
            lock (mTimers)
            {
                mTimers.Remove(timer);
            }

            timer.Dispose();
        }

        /// <summary>
        /// Calling through base reaches FileHelperGeneric's synchronous code instead of looping
        /// back into this class's deferring overrides.
        /// </summary>
        private void ListFilesNext(string folder, ListFilesCallback callback)
        {
            base.listFiles(folder, callback);
        }

        private void LoadNext(string folder, string filename, LoadCallback callback)
        {
            base.load(folder, filename, callback);
        }

        private void WriteNext(string folder, FileOp[] ops, WriteCallback callback)
        {
            base.write(folder, ops, callback);
        }
    }

    /// <summary>
    /// Keeps unlocked achievement ids in a list serialized to achievements.sav under
    /// Util.getFilesFolder()/Achievements. The list is loaded at construction and rewritten on each
    /// new unlock.
    /// </summary>
    public class GameApiGeneric : GameApiGenericBase
    {
        public class ParamsGeneric : Params
        {
            public ParamsGeneric(string[] registeredFolders) : base(registeredFolders)
            {
            }
        }

        private class State
        {
            public List<string> Achievements;

            public State()
            {
                Achievements = new List<string>();
            }
        }

        private string mAchievementFolderPath;
        private string mAchievementFilePath;
        private State mState = new State();

        /// <summary>
        /// The base constructors run first, registering the instance and creating the user. Without
        /// an existing file, the state starts empty.
        /// </summary>
        public GameApiGeneric(ParamsGeneric parameters) : base(parameters)
        {
            mAchievementFolderPath = Util.getFilesFolder() + "/Achievements";
            mAchievementFilePath = mAchievementFolderPath + "/achievements.sav";
            System.IO.Directory.CreateDirectory(mAchievementFolderPath);
            if (System.IO.File.Exists(mAchievementFilePath))
            {
                Deserializer.deserializePath(mAchievementFilePath, mState);
            }
        }

        public override string getName()
        {
            return "Generic";
        }

        /// <summary>
        /// Repeated unlocks of the same id do nothing. A new unlock shows a 5-second toast and
        /// saves the whole list at once.
        /// </summary>
        public override void unlockAchievement(string id)
        {
            checkReady();
            if (!isAchievementUnlocked(id))
            {
                mState.Achievements.Add(id);
                Singleton<GuiManager>.Instance.showToast(StringList.get("achievement_completed", StringList.get("achievement_" + id)), 5f);
                save();
            }
        }

        public override bool isAchievementUnlocked(string id)
        {
            checkReady();
            return mState.Achievements.Contains(id);
        }

        /// <summary>
        /// Only enforces readiness and sends the id nowhere.
        /// </summary>
        protected override void setRichPresenceInternal(string id)
        {
            checkReady();
        }

        public override bool isCommunityContentEnabled()
        {
            return true;
        }

        /// <summary>
        /// Serializes the entire state and overwrites the file directly.
        /// </summary>
        private void save()
        {
            checkReady();
            var serializer = new Serializer();
            serializer.serialize(mState);
            serializer.close();
            System.IO.File.WriteAllBytes(mAchievementFilePath, serializer.getData());
        }
    }

    /// <summary>
    /// Readiness is delegated to the user, which delegates to its file helper. update skips the
    /// user until it is ready.
    /// </summary>
    public abstract class GameApiGenericBase : GameApi
    {
        protected User mUser;

        public GameApiGenericBase(Params parameters)
        {
            mUser = new UserGeneric(parameters.RegisteredFolders);
        }

        public override void destroy()
        {
        }

        public override void update(float timeStep)
        {
            if (!isReady())
            {
                return;
            }

            mUser.update();
        }

        public override bool isReady()
        {
            return mUser != null && mUser.isReady();
        }

        /// <summary>
        /// Guard for members that depend on the user, and it throws until isReady is true.
        /// </summary>
        protected void checkReady()
        {
            if (!isReady())
            {
                throw new Exception("GameApi is not ready yet");
            }
        }

        public override User getUser()
        {
            checkReady();
            return mUser;
        }
    }

    /// <summary>
    /// Uses the operating system account name, has no avatar, and owns a FileHelperGeneric, which
    /// is ready at once. A GameApiGeneric is therefore ready right after construction.
    /// </summary>
    public class UserGeneric : User
    {
        private FileHelperGeneric mFileHelper;

        public UserGeneric(string[] registeredFolders)
        {
            mFileHelper = new FileHelperGeneric(registeredFolders);
        }

        public override bool isReady()
        {
            return mFileHelper.isReady();
        }

        public override void update()
        {
            mFileHelper.update();
        }

        public override string getName()
        {
            return Environment.UserName;
        }

        public override Texture2D getAvatar()
        {
            return null;
        }

        public override FileHelper getFileHelper()
        {
            return mFileHelper;
        }
    }
}

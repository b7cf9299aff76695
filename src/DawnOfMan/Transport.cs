/*
 * Models a pulled vehicle that a human, or an animal with a human, is attached to. Each update it
 * follows the first attached entity at a fixed pull distance, turns toward it, plays a moving
 * animation while the puller moves and redraws rope lines when the type pulls with rope. The
 * distances and anchor points (pull distance, rope anchor, resource anchors) are read from tagged
 * child objects of the model once it is built, so they stay empty or zero until then. Stored slots
 * are shown as prop models on the resource anchors. Transport-specific persistent data lives in a
 * TransportSaveState that the constructor links into the buildable save state.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System.Collections.Generic;
    using UnityEngine;


    [DerivedSaveState(typeof(Transport.TransportSaveState))]
    public class Transport : Buildable
    {
        public Transport()
        {
            // Linking the transport save state as the derived state lets it be serialized together
            // with the buildable data.
            mBuildableSaveState.DerivedState = this.mTransportSaveState;
        }

        #region Entity Interface
        public override void initState( int entityId, EntityType entityType, EntityParameters parameters )
        {
            // Base fills id, type and team first; the producer structure is then read from the
            // same parameters and kept as an entity reference in the transport save state.
            base.initState(entityId, entityType, parameters);
            this.mTransportSaveState.ProducerStructure = new EntityRef<Structure>(parameters.getProducerStructure());
        }

        public override void destroy()
        {
            base.destroy();

            // The base call has already marked the entity destroyed; these scene references are
            // dropped so no later update uses rope, load or anchor objects of a removed transport.
            this.mRopes = null;
            this.mPullerRopeAnchors = null;
            this.mLoad = null;
            this.mRopeAnchor = null;
            this.mResourceAnchors = null;
        }

        public override void init()
        {
            base.init();

            // Anchors only exist on the built model, so an unbuilt transport keeps a pull distance
            // of zero until onBuilt runs.
            if (isBuilt())
            {
                updateAnchors();
            }

            this.mHasAnimation = getModel().GetComponentInChildren<Animation>() != null;

            // The "Load" object is optional; when present, its visibility is restored from the
            // saved flag so a reloaded transport shows the same state.
            this.mLoad = Util.getObjectWithTextTag(getGameObject(), "Load");

            if (this.mLoad != null)
            {
                this.mLoad.SetActive(this.mTransportSaveState.LoadVisible);
            }

            // Props are rebuilt from the current slot contents; updateProps throws on a destroyed
            // transport, so init must not run after destroy.
            updateProps();
        }

        protected override void onBuilt()
        {
            base.onBuilt();

            // The built model now has its tagged anchors, so pull distance, rope anchor and
            // resource anchors are read again here.
            updateAnchors();

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
            // The producer structure's GUI is refreshed too, since its view can depend on this
            // transport being finished.
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this.mTransportSaveState.ProducerStructure.Value);
        }

        protected override GameObject instantiateModel( GameObject model )
        {
            GameObject instance = base.instantiateModel(model);

            // A new model instance can differ in whether it has an Animation or a "Load" object,
            // so both are looked up again and the saved load visibility is reapplied.
            this.mHasAnimation = getModel().GetComponentInChildren<Animation>() != null;

            this.mLoad = Util.getObjectWithTextTag(instance, "Load");

            if (this.mLoad != null)
            {
                this.mLoad.SetActive(this.mTransportSaveState.LoadVisible);
            }

            return instance;
        }

        protected override void updateAnchors()
        {
            // The pull distance is the local z of the HumanAnchor, or of the AnimalAnchor when
            // there is none; if neither exists the previous value stays.
            GameObject humanAnchor = Util.getObjectWithTextTag(getModel(), "HumanAnchor");

            if (humanAnchor == null)
            {
                humanAnchor = Util.getObjectWithTextTag(getModel(), "AnimalAnchor");
            }

            if (humanAnchor != null)
            {
                this.mPullDistance = humanAnchor.transform.localPosition.z;
            }

            // Rope and resource anchors are taken from the child object rather than from the
            // model.
            this.mRopeAnchor = Util.getObjectWithTextTag(this.mChildObject, "RopeAnchor");
            this.mResourceAnchors = Util.getObjectsWithTextTag(this.mChildObject, "ResourceAnchor");
        }

        public override void update( float timeStep )
        {
            base.update(timeStep);

            var puller = getAttachedEntity() as Being;

            // Only the first attached entity drives movement, and only when it is a Being.
            if (puller != null)
            {
                var offset = puller.getPosition() - getPosition();
                var distance = offset.magnitude;

                // Offsets of 0.1 or less are ignored, which avoids normalizing a near-zero vector
                // and jittering when the puller is on top of the transport.
                if (distance > 0.1f)
                {
                    var currentDirection = getDirection();
                    this.mTargetDirection = offset.normalized;

                    Vector3 moveTowardsDirection;
                    // When the puller is within 90 degrees of the current facing, the direction
                    // turns gradually by at most timeStep * 0.5 of vector length; when it is
                    // behind, the transport snaps to face it at once.
                    if (Vector3.Dot(this.mTargetDirection, currentDirection) > 0.0f)
                    {
                        moveTowardsDirection = Vector3.MoveTowards(currentDirection, this.mTargetDirection, timeStep * 0.5f);
                    }
                    else
                    {
                        moveTowardsDirection = this.mTargetDirection;
                    }

                    // Example: puller at (0,0,5), transport at (0,0,0), pull distance 2: distance
                    // 5 exceeds 2, target direction is (0,0,1), so the transport is placed at
                    // (0,0,3). Within the pull distance only the facing changes.
                    if (distance > this.mPullDistance)
                    {
                        var position = puller.getPosition() - this.mPullDistance * this.mTargetDirection;

                        setTransform(position, moveTowardsDirection);
                    }
                    else
                    {
                        setDirection(moveTowardsDirection);
                    }
                }
            }

            if (this.mHasAnimation)
            {
                // mPlayingAnimation makes sure the looping animation is started once when the
                // puller starts moving and stopped once when it stops, instead of being restarted
                // every frame.
                if (puller != null && puller.isMoving())
                {
                    if (!this.mPlayingAnimation)
                    {
                        playAnimation(AnimationType.Moving, WrapMode.Loop, null);
                        this.mPlayingAnimation = true;
                    }
                }
                else
                {
                    if (this.mPlayingAnimation)
                    {
                        stopAnimation();
                        this.mPlayingAnimation = false;
                    }
                }
            }

            if (this.mPhysicalEntitySaveState.SlotStorage != null)
            {
                // Carried slot items are kept in step with the transport's new position.
                this.mPhysicalEntitySaveState.SlotStorage.updatePositionsFromParent();
            }

            var node = getAttachedEntity();

            if (node != null)
            {
                // The puller's nearest active node is cached for the transport.
                this.mNearestActiveNode = node.getNearestActiveNode();
            }

            updateRopes( );
        }

        /// <summary>
        /// Draws one line per attachment from the transport's rope anchor to each puller's right
        /// hand, or to the puller object itself when it has no HandAnchorRight.
        /// </summary>
        private void updateRopes()
        {
            if (hasAnyFlag(EntityFlags.PullWithRope))
            {
                if (isBuilt())
                {
                    // Ropes are rebuilt only when their number no longer matches the attachment
                    // count; the old rope objects are destroyed first so they do not pile up under
                    // the transport.
                    if (this.mRopes == null || this.mRopes.Length != getAttachmentCount())
                    {
                        if (this.mRopes != null)
                        {
                            for (int i = 0; i < this.mRopes.Length; ++i)
                            {
                                UnityEngine.Object.Destroy(this.mRopes[i].gameObject);
                            }
                        }

                        this.mRopes = new LineRenderer[getAttachmentCount()];

                        for (int i = 0; i < this.mRopes.Length; ++i)
                        {
                            var ropeGameObject = new GameObject();
                            ropeGameObject.name = "rope" + i;
                            // Parenting the rope objects to the transport means they are removed
                            // along with it.
                            ropeGameObject.transform.parent = getGameObject().transform;

                            var ropeRenderer = ropeGameObject.AddComponent<LineRenderer>();
                            ropeRenderer.positionCount = 2;
                            ropeRenderer.startWidth = 0.1f;
                            ropeRenderer.endWidth = 0.1f;
                            ropeRenderer.material = GlobalResources.getMaterial(GlobalMaterial.Rope);

                            this.mRopes[i] = ropeRenderer;
                        }

                        this.mPullerRopeAnchors = new GameObject[this.mRopes.Length];

                        // Puller anchors are indexed like the attached entities at rebuild time,
                        // so mRopes[i] and mPullerRopeAnchors[i] belong to the same puller.
                        for (int i = 0; i < this.mPullerRopeAnchors.Length; ++i)
                        {
                            GameObject pullerObject = this.mPhysicalEntitySaveState.AttachedEntities[i].getGameObject();

                            GameObject handAnchorRight = Util.getObjectWithTextTag(pullerObject, "HandAnchorRight");

                            this.mPullerRopeAnchors[i] = handAnchorRight == null ? pullerObject : handAnchorRight;
                        }
                    }

                    // Rope endpoints are reset every frame because both the transport and its
                    // pullers move.
                    for (int i = 0; i < this.mRopes.Length; ++i)
                    {
                        var pullerObject = this.mPullerRopeAnchors[i];

                        if (pullerObject != null)
                        {
                            var ropeRenderer = this.mRopes[i];
                            ropeRenderer.SetPosition(0, this.mRopeAnchor.transform.position);
                            ropeRenderer.SetPosition(1, this.mPullerRopeAnchors[i].transform.position);
                        }
                    }
                }
            }
        }
        #endregion

        #region Queries
        public bool isAttached()
        {
            return this.mPhysicalEntitySaveState.AttachedEntities != null && this.mPhysicalEntitySaveState.AttachedEntities.Count > 0;
        }

        /// <summary>
        /// Linear search comparing with ==; throws when the entity is not attached, so callers must
        /// only ask for attached entities.
        /// </summary>
        public int getAttachmentIndex( PhysicalEntity physicalEntity )
        {
            if (this.mPhysicalEntitySaveState.AttachedEntities != null)
            {
                for (int i = 0; i < this.mPhysicalEntitySaveState.AttachedEntities.Count; ++i)
                {
                    if (this.mPhysicalEntitySaveState.AttachedEntities[i] == physicalEntity)
                    {
                        return i;
                    }
                }
            }

            throw new System.Exception("Could not find puller index for entity: " + physicalEntity + ", in transport: " + this);
        }

        /// <summary>
        /// A transport is free when it is usable and no one is heading for it. For animal-pulled
        /// types the attached animal must have exactly one attachment. Other types must have no
        /// attachments at all.
        /// </summary>
        public bool isFree()
        {
            if (isOperational() && getTargeterCount() == 0)
            {
                if (hasAnyFlag(EntityFlags.PulledByAnimal))
                {
                    var animal = (Animal)getAttachedEntity();

                    if (animal != null)
                    {
                        if (animal.getAttachmentCount() == 1)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (getAttachmentCount() == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool canAttachHuman()
        {
            if (!isOperational())
            {
                return false;
            }

            // Animal-pulled transports take a human only through their animal, and only while that
            // animal's attachment count is exactly one.
            if (hasAnyFlag(EntityFlags.PulledByAnimal))
            {
                var animal = (Animal)getAttachedEntity();

                if (animal != null)
                {
                    if (animal.getAttachmentCount() == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }

            // Example: with a maximum of 2 attachments and 1 attached, another human can still
            // attach.
            return needsAttachments();
        }

        public bool isUnpowered()
        {
            // True for an animal-pulled transport that is usable but has no animal attached and no
            // one on the way.
            return hasAnyFlag(EntityFlags.PulledByAnimal) && isOperational() && !isAttached() && getTargeterCount() == 0;
        }

        public TransportType getTransportType()
        {
            return (TransportType)this.mSaveState.EntityType.Value;
        }

        public override bool isOperational()
        {
            // A transport being recycled, meaning any nonzero recycle progress, counts as not
            // operational even though it is built.
            return isDestroyed() == false && isBuilt() && this.mBuildableSaveState.RecycleProgress == 0.0f;
        }

        public bool needsAttachments()
        {
            return getAttachmentCount() < getTransportType().getMaxAttachments();
        }

        public override Vector3 getTargetingPosition()
        {
            if (isBuilt())
            {
                // A built transport is approached at the point one pull distance ahead of it.
                // Example: at (0,0,0) facing (0,0,1) with pull distance 2, the target is (0,0,2),
                // where a puller stands.
                return getPosition() + getDirection() * this.mPullDistance;
            }
            else
            {
                return base.getTargetingPosition();
            }
        }

        public override float getTargetDistance()
        {
            if (isBuilt())
            {
                return 1.0f;
            }
            else
            {
                return base.getTargetDistance();
            }
        }

        public override bool isMobile()
        {
            return true;
        }

        public float getPullDistance()
        {
            return this.mPullDistance;
        }
        #endregion

        #region Actions
        public void attachHuman( Human human )
        {
            // For animal-pulled types the human is attached to the animal, not to the transport,
            // and attaching to a dead animal throws.
            if (hasAnyFlag(global::DawnOfMan.EntityFlags.PulledByAnimal))
            {
                var animal = (Animal)getAttachedEntity();

                if (animal.isDead())
                {
                    throw new System.Exception("Trying to attach to dead animal: " + human);
                }

                animal.attach(human);
            }
            else
            {
                attach(human);
            }

            // Clears whatever prop the human was holding once they start pulling.
            human.setActiveProp(null, null, null);
        }

        public Human getAttachedHuman()
        {
            // For animal-pulled types the human is two links away: transport, then animal, then
            // the animal's attached human.
            if (hasAnyFlag(global::DawnOfMan.EntityFlags.PulledByAnimal))
            {
                PhysicalEntity node = getAttachedEntity();

                if (node != null)
                {
                    return node.getAttachedEntity() as Human;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return getAttachedEntity() as Human;
            }
        }

        /// <summary>
        /// Fills each resource anchor with the model of the next non-empty slot. Example: slot
        /// amounts [0,3,0,5] and three anchors give slot 1 on anchor 0 and slot 3 on anchor 1, and
        /// anchor 2 stays empty. Slot storage must exist whenever resource anchors are present.
        /// </summary>
        public void updateProps( )
        {
            if (this.isDestroyed())
            {
                throw new System.Exception("Trying to update props in destroyed transport: " + this.mSaveState.Id);
            }

            if (this.mResourceAnchors != null && this.mResourceAnchors.Length > 0)
            {
                int slotIndex = 0;
                int slotCount = this.mPhysicalEntitySaveState.SlotStorage.getSlotCount();

                for (int i = 0; i < this.mResourceAnchors.Length; ++i)
                {
                    // The old props are cleared first, so an anchor with no remaining slot ends up
                    // empty.
                    Util.destroyChildren(this.mResourceAnchors[i]);

                    slotIndex = getNextSlotIndex(slotIndex);

                    if (slotIndex < slotCount)
                    {
                        GameObject propModel = this.mPhysicalEntitySaveState.SlotStorage.getSlot(slotIndex).getEntityType().getModel(0);

                        GameObject prop = GameObject.Instantiate<GameObject>(propModel);
                        prop.transform.SetParent(this.mResourceAnchors[i].transform, false);

                        slotIndex++;
                    }
                }
            }
        }

        public void setLoadVisible(bool visible)
        {
            // The flag is stored in save state so that init and instantiateModel can reapply it
            // after loading or a model change.
            this.mTransportSaveState.LoadVisible = visible;

            if (this.mLoad != null)
            {
                this.mLoad.SetActive(visible);
            }
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Skips slots with an amount of zero and returns the slot count when no non-empty slot
        /// remains.
        /// </summary>
        private int getNextSlotIndex(int slotIndex)
        {
            int slotCount = this.mPhysicalEntitySaveState.SlotStorage.getSlotCount();

            while (slotIndex < slotCount && this.mPhysicalEntitySaveState.SlotStorage.getSlot(slotIndex).getAmount() == 0)
            {
                slotIndex++;
            }

            return slotIndex;
        }
        #endregion

        #region Overridden Functions
        public override List<ContextAction> getContextActions()
        {
            var actions = new List<ContextAction>(8);

            if (!isBuilt())
            {
                actions.Add(new ContextAction(ContextActionType.CancelConstruction, ContextActionFlags.None));
            }

            // The priority action is only offered while unbuilt, and it toggles between up and
            // down according to the current high-priority flag.
            if (shouldHavePriorityContextAction())
            {
                if (this.mPhysicalEntitySaveState.HighPriority)
                {
                    actions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
                }
                else
                {
                    actions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
                }
            }

            return actions;
        }

        protected override void onConditionDecay( bool wasOperational )
        {
            // Decay only removes a transport that no human is pulling; once its condition reaches
            // the minimum, its items are dropped before the entity is destroyed and a message is
            // logged.
            if (getAttachedHuman() == null)
            {
                if (this.mCondition.isMin())
                {
                    dropAllItems(null);
                    TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
                    TransientSingleton<DawnOfMan.MessageLog>.CurrentInstance.add(StringList.get("message_transport_decay", getName()), GlobalResources.getIcon(Icon.Decay), getIcon(), this, MessageFlags.Condensable);
                }
            }
        }

        public override void tick( float timeStep )
        {
            base.tick(timeStep);

            // Neutral-team transports with nothing attached are removed on the next tick.
            if (getAttachmentCount() == 0 && getTeam() == Team.Neutral)
            {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
            }
        }

        public override bool shouldHavePriorityContextAction()
        {
            return !isBuilt();
        }

        public override OrientedVolume calculateBoundingVolume()
        {
            if (hasAnyFlag(EntityFlags.PulledByAnimal))
            {
                // Animal-pulled transports use a fixed 1.5-unit box raised 0.75 units, so its base
                // sits on the transport's origin.
                return new OrientedVolume(getGameObject().transform, new BoundingBox(new Vector3(0.0f, 0.75f, 0.0f), new Vector3(1.5f, 1.5f, 1.5f)));
            }
            else
            {
                return base.calculateBoundingVolume();
            }
        }

        public override bool canStoreEntity( PhysicalEntityType entityType )
        {
            // A very heavy transport can hold very heavy entities even when the base rules would
            // refuse them.
            if (hasAnyFlag(EntityFlags.VeryHeavy) && entityType.hasAnyFlag(EntityFlags.VeryHeavy))
            {
                return true;
            }

            return base.canStoreEntity(entityType);
        }

        public Structure getProducerStructure()
        {
            return this.mTransportSaveState.ProducerStructure.Value;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Transport data saved as the derived state: whether the load object is shown and which
        /// structure produced the transport.
        /// </summary>
        public class TransportSaveState
        {
            public bool LoadVisible = false;
            public EntityRef<Structure> ProducerStructure = default(EntityRef<Structure>);
        }

        /// <summary>
        /// Rope lines and puller anchors are rebuilt together in updateRopes and share indices.
        /// </summary>
        private LineRenderer[] mRopes = null;
        private GameObject[] mPullerRopeAnchors = null;
        private GameObject mLoad = null;
        private GameObject mRopeAnchor = null;
        private GameObject[] mResourceAnchors = null;
        private TransportSaveState mTransportSaveState = new TransportSaveState();
        private Vector3 mTargetDirection;
        private bool mPlayingAnimation = false;
        private bool mHasAnimation = false;
        /// <summary>
        /// Stays zero until a human or animal anchor is found; it sets both the follow distance and
        /// the targeting point.
        /// </summary>
        private float mPullDistance = 0.0f;
        #endregion
    }

}

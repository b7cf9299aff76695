/*
 * Gives each in-world entity a Unity scene object, a saved pose, slot-based inventory, stats,
 * targeters, attachments and a warning billboard. All saved data sits in one nested save-state
 * object that the base entity's save state points to. The lifecycle runs initState (pose,
 * container and slot storage from parameters), then preInit and init (slot wiring, plus a scene
 * object when active). activate and deactivate switch between a live GameObject and a pose held
 * only in the save state; destroyObject and serialize copy the live transform back so the two
 * agree. Inventory moves go through SlotStorage, toggle the moved item's active state and fire
 * onInventoryUpdated on each side that changed.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
  public abstract class PhysicalEntity : Entity
  {
    /// <summary>
    /// Holds every saved per-entity value; the constructor hands this object to the base save state
    /// as DerivedState, so anything stored here is written and read with the base data.
    /// </summary>
    public class PhysicalEntitySaveState
    {
      public SerializableTransform Transform;
      public List<Stat> Stats;
      public SlotStorage SlotStorage;
      public EntityList<Being> Targeters;
      public EntityList<PhysicalEntity> AttachedEntities;
      public SlotRef Container;
      public List<ContextActionType> RepeatContextActions;
      /// <summary>
      /// True means the entity owns a scene object; false means it exists only inside a container
      /// slot, with Transform holding its last pose.
      /// </summary>
      public bool Active = true;
      public StatusFlags StatusFlags = StatusFlags.None;
      public object DerivedState;
      public bool HighPriority = false;
    }

    /// <summary>
    /// Shader property id looked up once so each new warning-sign material can set _YOffset without
    /// a string lookup.
    /// </summary>
    private static readonly int YOffset = Shader.PropertyToID("_YOffset");

    /// <summary>
    /// WarningSign.Count stands for "no sign". updateWarningSigns compares it with the newly
    /// computed sign, so resetting it to Count makes the next tick rebuild whatever sign applies.
    /// </summary>
    private WarningSign mCurrentSign = WarningSign.Count;
    private Color mCurrentSignColor;
    private GameObject mCurrentSignObject;
    private Material mCurrentSignMaterial;

    /// <summary>
    /// Found in init from the entity's position and replaceable through setNearestActiveNode.
    /// </summary>
    protected MeldeMex.NavigationNode mNearestActiveNode;

    protected PhysicalEntitySaveState mPhysicalEntitySaveState = new PhysicalEntitySaveState();

    /// <summary>
    /// Filled lazily by getGameplaySize and never cleared in this class, so the first measurement
    /// is kept even after the scene object is rebuilt.
    /// </summary>
    protected Nullable<Vector3> mGameplaySize;

    /// <summary>
    /// Built from the model mesh in createObject and cleared in destroyObject; getHeight,
    /// getSignPosition and the half-size queries throw while it is null, so they only work on
    /// active entities.
    /// </summary>
    protected OrientedVolume mBoundingVolume;

    protected AnimationPlayer mAnimationPlayer;

    /// <summary>
    /// mObject is an empty root that carries the entity transform; mRendererObject is the model
    /// instance parented under it, so moving the model alone does not change the logical position.
    /// </summary>
    protected GameObject mObject;
    protected GameObject mRendererObject;

    public PhysicalEntity()
    {
      // Runs before initState or deserialization, so the base save state already references this
      // object when either fills or writes it.
      mSaveState.DerivedState = mPhysicalEntitySaveState;
    }

    public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
    {
      // Pose and an empty container reference are filled before the base call. SlotStorage is
      // created only when the type yields slot definitions, which is why every inventory helper
      // below must tolerate a null SlotStorage.
      mPhysicalEntitySaveState.Transform = new SerializableTransform(parameters.getPosition(), parameters.getRotation());
      mPhysicalEntitySaveState.Container = new SlotRef(null);
      base.initState(entityId, entityType, parameters);

      SlotDefinition[] slots = getSlotDefinitions();
      if (slots != null)
      {
        mPhysicalEntitySaveState.SlotStorage = new SlotStorage();
        mPhysicalEntitySaveState.SlotStorage.initState(slots, getPhysicalEntityType().getStorageRestrictions());
      }
    }

    public override void preInit()
    {
      SlotDefinition[] slots = getSlotDefinitions();
      if (slots != null)
      {
        // Precondition: SlotStorage already exists, from initState or from deserialization,
        // whenever getSlotDefinitions returns non-null.
        mPhysicalEntitySaveState.SlotStorage.preInit(this, slots, getPhysicalEntityType().getStorageRestrictions());
       }

    }

    public override void init()
    {
      base.init();

      SlotDefinition[] slots = getSlotDefinitions();
      if (slots != null)
      {
        mPhysicalEntitySaveState.SlotStorage.init(this, slots, getPhysicalEntityType().getStorageRestrictions(), getPhysicalEntityType().getDurabilityFactor());
      }

      // Only active entities get a scene object; inactive ones are expected to sit in a container
      // slot.
      if (mPhysicalEntitySaveState.Active)
      {
        createObject();
      }

      // An inactive entity without a container would have neither a scene object nor a holder, so
      // it is forced active and given a scene object, with a visual warning.
      if (!mPhysicalEntitySaveState.Active && mPhysicalEntitySaveState.Container.Value == null)
      {
        ErrorManager.visualWarning("Inactive entity has no parent: " + getName(), 120.0f);
        mPhysicalEntitySaveState.Active = true;
        createObject();
      }

      // getPosition reads the live root if createObject ran above, otherwise the saved pose.
      mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
    }

    /// <summary>
    /// The saved pose is overwritten first because createObject copies it onto the new root.
    /// Calling this on an already active entity throws inside createObject, since mObject still
    /// exists.
    /// </summary>
    public void activate(Vector3 position, Quaternion rotation)
    {
      mPhysicalEntitySaveState.Transform = new SerializableTransform(position, rotation);

      createObject();

      mPhysicalEntitySaveState.Active = true;

      onActivate();
    }

    /// <summary>
    /// Order matters: destroyObject copies the live transform into the save state before Active
    /// flips, and resetting mCurrentSign makes a later activation rebuild the warning sign.
    /// </summary>
    public void deactivate()
    {
      if (!mPhysicalEntitySaveState.Active)
      {
        throw new GameException("Trying to deactivate an already inactive object: " + getName());
      }

      destroyObject();

      mPhysicalEntitySaveState.Active = false;

      mCurrentSign = WarningSign.Count;

      onDeactivate();
    }

    /// <summary>
    /// Rebuilds the scene object in place; the pose survives because destroyObject saves it and
    /// createObject restores it. The fresh AnimationPlayer is then set to loop the idle animation
    /// with a 0.2 blend.
    /// </summary>
    public void rectivate()
    {
      destroyObject();
      createObject();

      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.play(AnimationType.Idle, WrapMode.Loop, 0.2f, AnimationFlags.None, null);
      }
    }

    /// <summary>
    /// Default deactivation breaks every attachment on both sides; overrides that keep this
    /// behaviour must call the base.
    /// </summary>
    protected virtual void onDeactivate()
    {
      detachAll();
    }

    protected virtual void onActivate()
    {

    }


    /// <summary>
    /// Builds the hierarchy in this order: empty root, model instance under it, name, layer,
    /// animations, saved pose, then bounding volume. Throws if an object already exists or the
    /// model cannot be loaded.
    /// </summary>
    protected void createObject()
    {
      PhysicalEntityType entityType = getPhysicalEntityType();
      if (mObject != null)
      {
        throw new Exception("Trying to create object that is already created: " + getName());
      }

      GameObject modelObject = getModel();
      if (modelObject == null)
      {
        throw new GameException("Could not load model for entity: " + getEntityType().getId());
      }

      mObject = new GameObject();
      mRendererObject = instantiateModel(modelObject);

      // Each collider's whole game object is destroyed, not just the component; picking instead
      // goes through the oriented bounding volume in intersectsRay.
      Collider[] colliderComponents = mRendererObject.GetComponentsInChildren<Collider>();
      foreach (Collider collider in colliderComponents)
      {
        GameObject.Destroy(collider.gameObject);
      }

      // Subclasses see the model before it is parented, layered and posed.
      onModelCreated(mRendererObject);

      mRendererObject.transform.parent = mObject.transform;

      // EntityManager decides the scene parent, so the positions read through localPosition are
      // relative to that parent.
      mObject.transform.parent = TransientSingleton<EntityManager>.CurrentInstance.getParentObject(this).transform;

      // Spaces are removed from name plus subtitle, e.g. "Stone" and " Pile" give "StonePile".
      mObject.name = (getName() + getSubtitle()).Replace(" ", string.Empty);

      mObject.SetActive(true);
      mRendererObject.SetActive(true);

      // Applied after parenting so the layer reaches the model and all its children.
      Util.setLayerRecursive(mObject, entityType.getLayer());

      AnimationVariants[] entityTypeAnimations = entityType.getAnimations();
      if (entityTypeAnimations != null)
      {
        if (entityTypeAnimations != null)
        {
          // A model that already has an Animation component keeps its own clips; only a freshly
          // added component receives the type's animation variants. Either way a new
          // AnimationPlayer wraps the component.
          Animation animationComponent = mRendererObject.GetComponent<Animation>();
          if (animationComponent == null)
          {
            animationComponent = mRendererObject.AddComponent<Animation>();

            for (int i = 0; i < entityTypeAnimations.Length; i++)
            {
              addAnimations(entityTypeAnimations[i], animationComponent);
            }
          }

          mAnimationPlayer = new AnimationPlayer(this, animationComponent);
        }
      }

      // The pose goes onto the root after all children are attached, and calculateBoundingVolume
      // then reads that posed root transform.
      mPhysicalEntitySaveState.Transform.copyTo(mObject.transform);

      mBoundingVolume = calculateBoundingVolume();
    }

    protected virtual void addAnimations(AnimationVariants variants, Animation component)
    {
      // Base entities pass Age.Count and Gender.Count; overrides can add clips for other values.
      variants.addToComponent(component, Age.Count, Gender.Count);
    }

    public virtual void onModelCreated(GameObject model)
    {

    }

    /// <summary>
    /// Inverse of createObject. Copying the live transform back first is what lets getPosition and
    /// a later activate keep the last pose. The sign material came from Renderer.material, a
    /// per-renderer copy, so it is destroyed explicitly.
    /// </summary>
    protected void destroyObject()
    {
      if (mObject == null)
      {
        throw new Exception("Trying to destroy object that is already destroyed");
      }

      mPhysicalEntitySaveState.Transform.copyFrom(mObject.transform);
      GameObject.Destroy(mObject);

      mObject = null;
      mRendererObject = null;
      mAnimationPlayer = null;
      mBoundingVolume = null;

      GameObject.Destroy(mCurrentSignMaterial);
      mCurrentSignMaterial = null;
    }

    public bool isActive()
    {
      return mPhysicalEntitySaveState.Active;
    }

    public virtual bool isSelectable()
    {
      return isActive();
    }

    /// <summary>
    /// After the base end, stored items are dropped into the world and all attachments are broken.
    /// </summary>
    public override void end()
    {
      base.end();

      dropAllItems();
      detachAll();
    }

    /// <summary>
    /// Final teardown: releases slot storage, the scene object and the sign material and marks the
    /// entity inactive, without saving the pose as destroyObject does.
    /// </summary>
    public override void destroy()
    {
      base.destroy();

      mPhysicalEntitySaveState.SlotStorage = null;

      GameObject.Destroy(mObject);
      mObject = null;

      mRendererObject = null;

      mPhysicalEntitySaveState.Active = false;

      mAnimationPlayer = null;

      GameObject.Destroy(mCurrentSignMaterial);
      mCurrentSignMaterial = null;
    }

    /// <summary>
    /// Each animation wrapper does nothing when there is no player, that is, for an inactive
    /// entity; 0.2 is the default blend time.
    /// </summary>
    public void playAnimation(AnimationType animation, WrapMode wrapMode, SfxDefinition3D sound = null)
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.play(animation, wrapMode, 0.2f, AnimationFlags.None, sound);
      }
    }

    public void playAnimation(AnimationType animation, AnimationType secondaryAnimation, WrapMode wrapMode, SfxDefinition3D sound = null)
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.play(animation, secondaryAnimation, wrapMode, 0.2f, AnimationFlags.None, sound);
      }
    }

    public void playAnimation(AnimationType animation, WrapMode wrapMode, float interpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.play(animation, wrapMode, interpolationTime, flags, sound);
      }
    }

    public void stopAnimation()
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.stop();
      }
    }

    public virtual AnimationClip[] getAnimations(AnimationType animation)
    {
      return getPhysicalEntityType().getAnimations(animation, Age.Count, Gender.Count);
    }

    public virtual float getAnimationSpeedScale(AnimationType animationType)
    {
      return 1.0f;
    }

    /// <summary>
    /// Reports 0 when there is no player, so callers that wait for an animation get no wait on
    /// inactive entities.
    /// </summary>
    public float getLongestVariant(AnimationType animation)
    {
      if (mAnimationPlayer == null)
      {
        return 0.0f;
      }

      return mAnimationPlayer.getLongestVariant(animation);
    }

    public void playLastFrame(AnimationType animation)
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.playLastFrame(animation);
      }
    }

    /// <summary>
    /// Returns 0 when there is no player.
    /// </summary>
    public float getAnimationTime(AnimationType animation)
    {
      if (mAnimationPlayer != null)
      {
        return mAnimationPlayer.getAnimationTime(animation);
      }

      return 0.0f;
    }

    public override void onTimeScaleChanged(float timeScale)
    {
      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.onTimeScaleChanged(timeScale);
      }
    }

    // Accessors

    public PhysicalEntityType getPhysicalEntityType()
    {
      // The cast throws if the stored entity type is not a PhysicalEntityType.
      return (PhysicalEntityType)mSaveState.EntityType.Value;
    }

    public GameObject getGameObject()
    {
      return mObject;
    }

    public GameObject getRendererObject()
    {
      return mRendererObject;
    }

    public virtual GameObject getSelectionObject()
    {
      return getGameObject();
    }

    /// <summary>
    /// Reads the root's localPosition while active and the saved pose otherwise, so position stays
    /// available while the entity is stored.
    /// </summary>
    public Vector3 getPosition()
    {
      if (mObject != null)
      {
        return mObject.transform.localPosition;
      }

      return mPhysicalEntitySaveState.Transform.getPosition();
    }

    /// <summary>
    /// The bounding-volume centre exists only while active; otherwise the plain position is
    /// returned.
    /// </summary>
    public Vector3 getCenter()
    {
      if (mBoundingVolume != null)
      {
        return mBoundingVolume.getCenter();
      }

      return getPosition();
    }

    public virtual Vector3 getTargetingPosition()
    {
      return getPosition();
    }

    public virtual Vector3 getMissileTarget()
    {
      return getCenter();
    }

    public virtual Vector3 getVelocity()
    {
      return Constants.Vector3Zero;
    }

    /// <summary>
    /// Rotates the forward axis by the current rotation, e.g. a 90 degree turn about y gives (1, 0,
    /// 0); getRight does the same with the right axis.
    /// </summary>
    public Vector3 getDirection()
    {
      if (mObject != null)
      {
        return mObject.transform.localRotation * Constants.Vector3Forward;
      }

      return mPhysicalEntitySaveState.Transform.getRotation() * Constants.Vector3Forward;
    }

    public Vector3 getRight()
    {
      if (mObject != null)
      {
        return mObject.transform.localRotation * Constants.Vector3Right;
      }

      return mPhysicalEntitySaveState.Transform.getRotation() * Constants.Vector3Right;
    }

    public Quaternion getRotation()
    {
      if (mObject != null)
      {
        return mObject.transform.localRotation;
      }

      return mPhysicalEntitySaveState.Transform.getRotation();
    }

    /// <summary>
    /// Writes only the live root, so it needs an active entity.
    /// </summary>
    public void setDirection(Vector3 direction)
    {
      mObject.transform.localRotation = Quaternion.LookRotation(direction);
    }

    public List<Stat> getStats()
    {
      return mPhysicalEntitySaveState.Stats;
    }

    /// <summary>
    /// Counts only stats whose isEnabled is true; 0 when no stat list exists.
    /// </summary>
    public int getEnabledStatCount()
    {
      int count = 0;

      if (mPhysicalEntitySaveState.Stats != null)
      {
        int statCount = mPhysicalEntitySaveState.Stats.Count;
        for (int i = 0; i < statCount; i++)
        {
          if (mPhysicalEntitySaveState.Stats[i].isEnabled())
          {
            count++;
          }
        }
      }

      return count;
    }

    /// <summary>
    /// The stat is created only when hasStat returns true (the default); otherwise null is
    /// returned. Stat types are not checked for repeats, so two calls with the same type add two
    /// entries.
    /// </summary>
    public Stat addStat(StatType statType, Icon icon = Icon.Count, WarningSign warningSign = WarningSign.Count)
    {
      if (hasStat(statType))
      {
        Stat stat = new Stat(statType, icon, warningSign);

        if (mPhysicalEntitySaveState.Stats == null)
        {
          mPhysicalEntitySaveState.Stats = new List<Stat>();
        }

        mPhysicalEntitySaveState.Stats.Add(stat);

        return stat;
      }

      return null;
    }

    /// <summary>
    /// Assumes the stat list exists; getStat likewise indexes it directly.
    /// </summary>
    public int getStatCount()
    {
      return mPhysicalEntitySaveState.Stats.Count;
    }

    public Stat getStat(int i)
    {
      return mPhysicalEntitySaveState.Stats[i];
    }

    public virtual GameObject getCollisionModel()
    {
      return getModel();
    }

    /// <summary>
    /// Always loads model variant 0 of the type.
    /// </summary>
    public virtual GameObject getModel()
    {
      PhysicalEntityType entityType = getPhysicalEntityType();
      return entityType.getModel(0);
    }

    protected virtual GameObject instantiateModel(GameObject model)
    {
      return GameObject.Instantiate(model);
    }

    /// <summary>
    /// Height is the gameplay size's y; throws for inactive entities.
    /// </summary>
    public float getHeight()
    {
      if (mBoundingVolume == null)
      {
        throw new Exception("Can not get height for inactive entity: " + getName());
      }

      return getGameplaySize().y;
    }

    /// <summary>
    /// The sign floats one unit above the gameplay height, e.g. height 1.8 at y 10 places it at y
    /// 12.8.
    /// </summary>
    public virtual Vector3 getSignPosition()
    {
      if (mBoundingVolume == null)
      {
        throw new Exception("Can not get sign for inactive entity: " + getName());
      }

      return getPosition() + Constants.Vector3Up * (getHeight() + 1.0f);
    }

    /// <summary>
    /// Half of the larger footprint side, e.g. a 4 by 2 footprint gives 2; getMinHalfSize gives 1
    /// for the same footprint.
    /// </summary>
    public float getMaxHalfSize()
    {
      if (mBoundingVolume == null)
      {
        throw new Exception("Can not get size of inactive entity: " + getName());
      }

      Vector3 halfSize = getGameplaySize() * 0.5f;
      return Mathf.Max(halfSize.x, halfSize.z);
    }

    public float getMinHalfSize()
    {
      if (mBoundingVolume == null)
      {
        throw new Exception("Can not get size of inactive entity: " + getName());
      }

      Vector3 halfSize = getGameplaySize() * 0.5f;
      return Mathf.Min(halfSize.x, halfSize.z);
    }

    // Serialization

    public override void serialize(Serializer serializer, SerializerState serialzerState)
    {
      // The live pose is copied into the save state so the base serialize writes the current
      // position rather than the last stored one.
      if (mObject != null)
      {
        mPhysicalEntitySaveState.Transform.copyFrom(mObject.transform);
      }

      base.serialize(serializer, serialzerState);
    }

    public override void deserialize(Deserializer deserializer, DeserializerState deserialzerState)
    {
      base.deserialize(deserializer, deserialzerState);
    }

    public int getSlotCount()
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.getSlotCount();
      }

      return 0;
    }

    /// <summary>
    /// Indexes slot storage directly, so callers must check getSlotCount first.
    /// </summary>
    public Slot getSlot(int i)
    {
      return mPhysicalEntitySaveState.SlotStorage.getSlot(i);
    }

    /// <summary>
    /// Returns the first item found in a Resource slot, or null without storage.
    /// </summary>
    public PhysicalEntity getFirstItem()
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.getFirstItem(SlotType.Resource);
      }

      return null;
    }

    public PhysicalEntity findItem(EntityFlags flag) {
      if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                return mPhysicalEntitySaveState.SlotStorage.findOfType(flag);
            }

            return null;

    }

    /// <summary>
    /// The match is cast with as, so a found item that is not a Resource yields null.
    /// </summary>
    public Resource findResource(EntityFlags flag)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findOfType(flag) as Resource;
      }

      return null;

    }

    public Resource findItem(SlotType slotType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findInSlotType(slotType);
      }

      return null;
    }

    public Resource findItem(ResourceType resourceType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findOfType(resourceType);
      }

      return null;
    }

    public Resource findItemWithLockedState(ResourceType resourceType, bool locked)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findItemWithLockedState(resourceType, locked);
      }

      return null;
    }

    /// <summary>
    /// Puts a stored item back into the world at this entity's pose and snaps it to the floor. The
    /// item must be unlocked, inactive and held in this storage; each violation throws
    /// GameException.
    /// </summary>
    public void extractItem(PhysicalEntity entity)
    {
      if (entity.isLocked())
      {
        throw new GameException("Trying to extract locked item: " + entity.getName() + " from " + this);
      }

      if (entity.isActive())
      {
        throw new GameException("Trying to extract active item: " + entity.getName() + " from " + this);
      }

      if (!mPhysicalEntitySaveState.SlotStorage.removeItem(entity))
      {
        throw new GameException("Could not find item to activate: " + entity.getName() + " from " + this);
      }

      entity.activate(getPosition(), getRotation());
      entity.snapToFloor();
      onInventoryUpdated();
    }

    /// <summary>
    /// Picks up an active world item: it must pass canStoreEntity and be accepted by addItem, and
    /// only then is it deactivated. Returns false when refused; throws when the item is already
    /// inactive.
    /// </summary>
    public bool storeItem(PhysicalEntity item, SlotType slotType = SlotType.Count)
    {
      if (canStoreEntity(item.getPhysicalEntityType()))
      {
        if (!item.isActive())
        {
          throw new Exception("Trying to store inactive item: " + item.getName());
        }

        if (mPhysicalEntitySaveState.SlotStorage.addItem(item, slotType))
        {
          item.deactivate();
          onInventoryUpdated();

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves an item between two storages without activating it. For an inactive item setPosition
    /// writes only the saved pose, placing it at the receiver's targeting position for a later
    /// extraction. Throws if the target refuses after removal; returns false if this storage does
    /// not hold the item.
    /// </summary>
    public bool transferItemTo(PhysicalEntity entity, PhysicalEntity item, SlotType slotType = SlotType.Count)
    {
      if (entity.canStoreEntity(item.getPhysicalEntityType()))
      {
        if (item.isLocked())
        {
          throw new Exception("Trying to extract locked resource: " + item + ", to " + entity);
        }

        if (mPhysicalEntitySaveState.SlotStorage.removeItem(item))
        {
          if (!entity.mPhysicalEntitySaveState.SlotStorage.addItem(item, slotType))
          {
            throw new Exception("Failed to add " + item.getName() + " to " + entity.getName());
          }

          item.setPosition(entity.getTargetingPosition());
          onInventoryUpdated();
          entity.onInventoryUpdated();

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// SlotType.Count here matches every slot. Items are walked from the last index down because
    /// each transfer removes one, so the lower indices stay valid; failed transfers are skipped.
    /// </summary>
    public void storeAllResources(PhysicalEntity storage, SlotType slotType = SlotType.Resource)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        int slotDefinitionCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
        for (int i = 0; i < slotDefinitionCount; i++)
        {
          Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
          if (slot.getSlotType() == slotType || slotType == SlotType.Count)
          {
            for (int j = slot.getAmount() - 1; j >= 0; j--)
            {
              transferItemTo(storage, slot.getEntity(j), SlotType.Count);
            }
          }
        }
      }
    }

    /// <summary>
    /// Unlike the slot-type overload, this one stops at the first failed transfer and leaves the
    /// rest in place.
    /// </summary>
    public void storeAllResources(PhysicalEntity storage, EntityFlags entityFlags)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        int slotDefinitionCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
        for (int i = 0; i < slotDefinitionCount; i++)
        {
          Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);

          for (int j = slot.getAmount() - 1; j >= 0; j--)
          {
            PhysicalEntity item = slot.getEntity(j);
            if (item.hasAnyFlag(entityFlags))
            {
              if (!transferItemTo(storage, item, SlotType.Count))
              {
                return;
              }
            }
          }
        }
      }
    }

    public void dropAllItems(List<PhysicalEntity> list = null)
    {
      dropItems(SlotType.Count, EntityFlags.None, list);
    }

    /// <summary>
    /// SlotType.Count matches every slot and EntityFlags.None every entity type; a slot without an
    /// entity type fails any other flag filter. Index 0 is extracted until the slot is empty
    /// because extractItem removes it, and dropped items are appended to list when one is given.
    /// </summary>
    public void dropItems(SlotType slotType = SlotType.Count, EntityFlags flags = EntityFlags.None, List<PhysicalEntity> list = null)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        int slotDefinitionCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
        for (int i = 0; i < slotDefinitionCount; i++)
        {
          Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
          if (slot.getSlotType() == slotType || slotType == SlotType.Count)
          {
            EntityType entityType = slot.getEntityType();
            if (flags == EntityFlags.None || (entityType != null && entityType.hasAnyFlag(flags)))
            {
              while (slot.getAmount() > 0)
              {
                PhysicalEntity item = slot.getEntity(0);
                extractItem(item);

                if (list != null)
                {
                  list.Add(item);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A resource inside a structure is transferred from that structure; an active one lying in the
    /// world is picked up; anything else, such as an item held by another carrier, returns false.
    /// </summary>
    public bool loadResourceFromStructureOrGround(Resource resource, SlotType slotType = SlotType.Count)
    {
      Structure structure = resource.getParentStructure();
      if (structure != null)
      {
        return structure.transferItemTo(this, resource, slotType);
      }
      else if (resource.isActive())
      {
        return storeItem(resource, slotType);
      }

      return false;
    }

    public virtual void onInventoryUpdated()
    {

    }

    public int getContainedAmount(PhysicalEntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countOfType(entityType);
      }
      else
      {
        return 0;
      }
    }
    public int getContainedAmountWithLockedState(ResourceType resourceType, bool locked)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countOfTypeWithLockedState(resourceType, locked);
      }
      else
      {
        return 0;
      }
    }


    public EntityAmounts findLockedStateResources(bool lockedState)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findLockedStateResources(lockedState);
      }
      else
      {
        return null;
      }
    }
    
    public int getSpaceLeft(PhysicalEntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countSpaceLeft(entityType);
      }
      else
      {
        return 0;
      }
    }

    public bool containsAnyLockedEntities()
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.containsAnyLockedEntities();
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// True as soon as any slot of the given type holds at least one item.
    /// </summary>
    public bool isCarrying(SlotType slotType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        int slotDefinitionCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
        for (int i = 0; i < slotDefinitionCount; i++)
        {
          Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
          if (slot.getSlotType() == slotType)
          {
            if (slot.getAmount() > 0)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    public Resource findTool(ResourceAttribute attribute, bool freeOnly = false)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findTool(attribute, freeOnly);
      }

      return null;
    }

    /// <summary>
    /// Uses findTool's default, so tools that are not free also count.
    /// </summary>
    public ResourceType findToolType(ResourceAttribute attribute)
    {
      Resource resource = findTool(attribute);
      if (resource != null)
      {
        return resource.getResourceType();
      }

      return null;
    }

    public bool hasTool(ResourceAttribute attribute, bool freeOnly = false)
    {
      return findTool(attribute, freeOnly) != null;
    }

    /// <summary>
    /// Refuses everything while not operational or without slot storage; overrides can add further
    /// rules.
    /// </summary>
    public virtual bool canStoreEntity(PhysicalEntityType entityType)
    {
      if (isOperational())
      {
        if (mPhysicalEntitySaveState.SlotStorage != null)
        {
          return mPhysicalEntitySaveState.SlotStorage.canStoreEntity(entityType);
        }
      }

      return false;
    }

    public bool anySpaceLeft(SlotType slotType = SlotType.Resource)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.anySpaceLeft(slotType);
      }

      return false;
    }

    public bool anyEmptySlots(SlotType slotType = SlotType.Resource)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.anyEmptySlots(slotType);
      }

      return false;
    }

    public bool hasResourceSpace(PhysicalEntityType entityTypeToStore)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.hasResourceSpace(entityTypeToStore);
      }

      return false;
    }

    public int countEmptySlots(SlotType slotType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countEmptySlots(slotType);
      }

      return 0;
    }

    public float calculateSlotFillRatio(SlotType slotType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.calculateSlotFillRatio(slotType);
      }

      return 0;
    }

    public int countResources()
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countResources();
      }

      return 0;
    }

    /// <summary>
    /// First returns the type held by the first non-empty Resource slot whose type lacks VeryHeavy.
    /// Failing that, it asks the first attached Transport, or for a Human an attached Animal, in
    /// attachment order.
    /// </summary>
    public ResourceType getStoreableResource()
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        int slotDefinitionCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
        for (int i = 0; i < slotDefinitionCount; i++)
        {
          Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
          if (slot.getSlotType() == SlotType.Resource)
          {
            if (slot.getAmount() > 0)
            {
              if (!slot.getEntityType().hasAnyFlag(EntityFlags.VeryHeavy))
              {
                return (ResourceType)slot.getEntityType();
              }
            }
          }
        }
      }

      if (mPhysicalEntitySaveState.AttachedEntities != null)
      {
        for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++) 
        {
          PhysicalEntity entity = mPhysicalEntitySaveState.AttachedEntities[i];

          Transport transport = entity as Transport;
          if (transport != null)
          {
            return transport.getStoreableResource();
          }

          if (this is Human) // Only humans use carts or animals.
          {
            Animal animal = entity as Animal;
            if (animal != null)
            {
              return animal.getStoreableResource();
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Air entities hover 25 units above the floor. Floor-aligned ones tilt to the ground normal:
    /// Cross(right, normal) gives a forward vector on the slope that keeps the heading, e.g. right
    /// (1,0,0) with normal (0,1,0) gives (0,0,1). The aligned branch uses setTransform, so it needs
    /// a live object.
    /// </summary>
    public void snapToFloor()
    {
      Vector3 position = getPosition();
      PhysicalEntityType entityType = getPhysicalEntityType();

      if (entityType.getEnvironmentType() == EnvironmentType.Air)
      {
        setPosition(GameUtil.floorPosition(position) + Constants.Vector3Up * 25.0f);
      }
      else  if (isAlignedToFloor())
      {
        Vector3 floorNormal;
        Vector3 floorForward = getRotation() * Constants.Vector3Right;
        setTransform(GameUtil.floorPosition(position, out floorNormal), Quaternion.LookRotation(Vector3.Cross(floorForward, floorNormal)));
      }
      else 
      {
        setPosition(GameUtil.floorPosition(position));
      }
    }

    public virtual bool isAlignedToFloor()
    {
      return getEntityType().isAlignedToFloor();
    }

    public int countOfType(PhysicalEntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countOfType(entityType);
      }

      return 0;
    }

    public int countOfType(EntityFlags entityFlags)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.countOfType(entityFlags);
      }

      return 0;
    }

    public bool containsAny<T>() where T : PhysicalEntityType
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.containsAny<T>();
      }

      return false;
    }

    public bool containsAny(EntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.containsAny(entityType);
      }

      return false;
    }

    public bool containsAny(SlotType slotType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.containsAny(slotType);
      }

      return false;
    }

    /// <summary>
    /// Checked through findOfType, so it is true whenever any stored item has one of the flags.
    /// </summary>
    public bool containsAny(EntityFlags flags)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.findOfType(flags) != null;
      }

      return false;
    }

    public bool containsUnfilledSlots(EntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.containsUnfilledSlots(entityType);
      }

      return false;
    }

    public virtual EntityAmounts getExtractableResources()
    {
      return null;
    }

    public virtual ResourceAttribute getExtractionTool()
    {
      return ResourceAttribute.Count;
    }

    public EnvironmentType getEnvironmentType()
    {
      return getPhysicalEntityType().getEnvironmentType();
    }

    /// <summary>
    /// Both setTransform overloads write only the live root and need an active entity; setPosition
    /// also works while stored.
    /// </summary>
    public void setTransform(Vector3 position, Vector3 forward)
    {
      mObject.transform.localPosition = position;
      mObject.transform.localRotation = Quaternion.LookRotation(forward);
    }

    public void setTransform(Vector3 position, Quaternion rotation)
    {
      mObject.transform.localPosition = position;
      mObject.transform.localRotation = rotation;
    }

    public void setPosition(Vector3 position)
    {
      if (mObject != null)
      {
        mObject.transform.localPosition = position;
      }
      else
      {
        mPhysicalEntitySaveState.Transform.setPosition(position);
      }
    }

    public void setUp(Vector3 up)
    {
      mObject.transform.up = up;
    }

    /// <summary>
    /// Moves only the model in world space, leaving the root and thus getPosition unchanged.
    /// </summary>
    public void setRendererPosition(Vector3 position)
    {
      mRendererObject.transform.position = position;
    }

    // Game loop

    public virtual bool isOperational()
    {
      return true;
    }

    /// <summary>
    /// Advances the animation player each update while one exists.
    /// </summary>
    public override void update(float timeStep)
    {
      base.update(timeStep);

      if (mAnimationPlayer != null)
      {
        mAnimationPlayer.update(timeStep);
      }
    }

    public override void tick(float timeStep)
    {
      // Warning signs are refreshed before stale targeters are pruned.
      updateWarningSigns();
      updateTargeters();
    }

    private void updateWarningSigns()
    { 
      // Only active entities with a stat list get signs, since the billboard is parented to the
      // live root.
      if(isActive())
      {
        if(mPhysicalEntitySaveState.Stats != null)
        {
          Color color = Constants.ColorWhite;
          // Subclasses pick the sign and may tint color; alpha is then fixed at 0.9, so the stored
          // color always carries that alpha.
          WarningSign warningSign = calculateWarningSign(ref color);
          color.a = 0.9f;

          // When markers are hidden the sign becomes Count, which removes any existing billboard
          // on this tick.
          if (!TransientSingleton<EntityManager>.CurrentInstance.shouldShowMarkers())
          {
            warningSign = WarningSign.Count;
          }

          // The billboard is rebuilt only when the sign or its color changes; the old object and
          // material are destroyed first.
          if (warningSign != mCurrentSign || color != mCurrentSignColor)
          {
            GameObject.Destroy(mCurrentSignObject);
            GameObject.Destroy(mCurrentSignMaterial);

            if (warningSign != WarningSign.Count)
            {
              mCurrentSignObject = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.WarningSign), getSignPosition(), Quaternion.identity, mObject.transform);
              mCurrentSignObject.name = "Warning Sign " + warningSign;

              Util.setLayerRecursive(mCurrentSignObject, GameConstants.BillboardMarkersLayerIndex);

              // Renderer.material returns a per-renderer copy, which is why it is kept in
              // mCurrentSignMaterial and destroyed on teardown.
              mCurrentSignMaterial = mCurrentSignObject.GetComponentInChildren<Renderer>().material;
              mCurrentSignMaterial.mainTexture = GlobalResources.getWarningSign(warningSign);
              mCurrentSignMaterial.SetFloat(YOffset, 0.0f);
              mCurrentSignMaterial.color = color;
              mCurrentSignMaterial.name = "Warning Sign Material " + warningSign;
            }

            mCurrentSign = warningSign;
          }

          // Also runs after a rebuild, so the stored color catches up and an unchanged sign with a
          // new color is just retinted.
          if (color != mCurrentSignColor)
          {
            mCurrentSignColor = color;

            if (mCurrentSignMaterial != null)
            {
              mCurrentSignMaterial.color = mCurrentSignColor;
            }
          }
        }
      }
    }

    protected virtual WarningSign calculateWarningSign(ref Color color)
    {
      return WarningSign.Count;
    }

    /// <summary>
    /// Removes null or dead targeters; at most one entry is removed per call.
    /// </summary>
    public void updateTargeters()
    {
      if (mPhysicalEntitySaveState.Targeters != null)
      {
        int count = mPhysicalEntitySaveState.Targeters.Count;
        for (int i = 0; i < count; i++)
        {
          Being being = mPhysicalEntitySaveState.Targeters[i];

          if (being == null || being.isDead())
          {
            mPhysicalEntitySaveState.Targeters.removeAt(i);
            count--;
            i--;
            break; // There is a limit of 1 or infinite. So if we removed one, there can't be any more.
          }
        }
      }
    }

    /// <summary>
    /// A null slot stores an empty reference, which getContainer reports as null.
    /// </summary>
    public void setContainer(Slot slot)
    {
      mPhysicalEntitySaveState.Container = new SlotRef(slot);
    }

    public Slot getContainer()
    {
      return mPhysicalEntitySaveState.Container.Value;
    }

    /// <summary>
    /// The list is created on first use; the same being can be added more than once.
    /// </summary>
    public void addTargeter(Being targeter)
    {
      if (mPhysicalEntitySaveState.Targeters == null)
      {
        mPhysicalEntitySaveState.Targeters = new EntityList<Being>();
      }

      mPhysicalEntitySaveState.Targeters.add(targeter);
    }

    /// <summary>
    /// Removes only the first matching entry and assumes the list already exists.
    /// </summary>
    public void removeTargeter(Being targeter)
    {
      int count = mPhysicalEntitySaveState.Targeters.Count;
      for (int i = 0; i < count; i++)
      {
        if (mPhysicalEntitySaveState.Targeters[i] == targeter)
        {
          mPhysicalEntitySaveState.Targeters.removeAt(i);
          break;
        }
      }
    }

    public int getTargeterCount()
    {
      if (mPhysicalEntitySaveState.Targeters != null)
      {
        return mPhysicalEntitySaveState.Targeters.Count;
      }
      return 0;
    }

    public Being getTargeter(int i)
    {
      return mPhysicalEntitySaveState.Targeters[i];
    }

    /// <summary>
    /// null when the entity is not in a container or the container's owner is not a Structure.
    /// </summary>
    public Structure getParentStructure()
    {
      Slot container = getContainer();
      if (container != null)
      {
        return container.getParent() as Structure;
      }

      return null;
    }

    public PhysicalEntity getParent()
    {
      Slot container = getContainer();
      if (container != null)
      {
        return container.getParent();
      }

      return null;
    }

    /// <summary>
    /// Returns null when the type is missing or canHaveSlots is false, and a null result keeps
    /// initState from creating slot storage.
    /// </summary>
    public virtual SlotDefinition[] getSlotDefinitions()
    {
      PhysicalEntityType entityType = getPhysicalEntityType();
      if (entityType != null)
      {
        if (canHaveSlots())
        {
          return entityType.getSlots();
        }
      }

      return null;
    }

    public virtual float getSelectionRadius()
    {
      return 2.0f;
    }

    public virtual TerrainRef getWrappedTerrainEntity()
    {
      return null;
    }

    public virtual string getSelectionTooltip()
    {
      return getName();
    }

    public virtual bool isMobile()
    {
      return false;
    }

    /// <summary>
    /// Active entities use half their larger footprint side; stored ones fall back to 1.
    /// </summary>
    public virtual float getTargetDistance()
    {
      if (isActive())
      {
        return getMaxHalfSize();
      }

      return 1.0f;
    }

    public virtual DangerLevel getDangerLevel()
    {
      return DangerLevel.VeryLow;
    }

    public virtual bool canHaveSlots()
    {
      return true;
    }

    public virtual bool hasStat(StatType statType)
    {
      return true;
    }

    public virtual void onSelected()
    {

    }

    /// <summary>
    /// Attachment is two-way: each side lists the other, and each side's type caps its own count
    /// through getMaxAttachments.
    /// </summary>
    public void attach(PhysicalEntity entity)
    {
      attachPrivate(entity);
      entity.attachPrivate(this);
    }

    private void attachPrivate(PhysicalEntity entity)
    {
      if (mPhysicalEntitySaveState.AttachedEntities == null)
      {
        mPhysicalEntitySaveState.AttachedEntities = new EntityList<PhysicalEntity>();
      }

      if (mPhysicalEntitySaveState.AttachedEntities.Count >= getPhysicalEntityType().getMaxAttachments())
      {
        throw new Exception("Trying to attach too many things on " + this + ", trying to attach: " + entity);
      }

      mPhysicalEntitySaveState.AttachedEntities.add(entity);
    }

    /// <summary>
    /// Each partner drops this entity from its own list before this list is cleared; the partner's
    /// detachPrivate throws if it does not list this entity.
    /// </summary>
    public void detachAll()
    {
      if (mPhysicalEntitySaveState.AttachedEntities != null)
      {
        for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
        {
          mPhysicalEntitySaveState.AttachedEntities[i].detachPrivate(this);
        }

        mPhysicalEntitySaveState.AttachedEntities.clear();
      }
    }

    public void detach(PhysicalEntity entity)
    {
      detachPrivate(entity);
      entity.detachPrivate(this);
    }

    /// <summary>
    /// Removes the first matching entry; throws when the entity is not attached.
    /// </summary>
    private void detachPrivate(PhysicalEntity entity)
    {
      int count = mPhysicalEntitySaveState.AttachedEntities.Count;
      for (int i = 0; i < count; i++)
      {
        PhysicalEntity attachment = mPhysicalEntitySaveState.AttachedEntities[i];
        if (attachment == entity)
        {
          mPhysicalEntitySaveState.AttachedEntities.removeAt(i);
          return;
        }
      }

      throw new Exception("Could not find entity to detach: " + entity + ", from entity: " + this);
    }

    /// <summary>
    /// Returns the first attachment, or null when there are none.
    /// </summary>
    public PhysicalEntity getAttachedEntity()
    {
      if (mPhysicalEntitySaveState.AttachedEntities != null && mPhysicalEntitySaveState.AttachedEntities.Count > 0)
      {
        return mPhysicalEntitySaveState.AttachedEntities[0];
      }

      return null;
    }

    public int getAttachmentCount()
    {
      if (mPhysicalEntitySaveState.AttachedEntities != null)
      {
        return mPhysicalEntitySaveState.AttachedEntities.Count;
      }

      return 0;
    }

    /// <summary>
    /// Flags combine bitwise: setting A then B leaves A|B, and clearing A then leaves B.
    /// </summary>
    public void setStatusFlag(StatusFlags flag)
    {
      mPhysicalEntitySaveState.StatusFlags |= flag;
    }

    public void clearStatusFlag(StatusFlags flag)
    {
      mPhysicalEntitySaveState.StatusFlags &= ~flag;
    }

    public bool hasAnyStatusFlag(StatusFlags flag)
    {
      return (mPhysicalEntitySaveState.StatusFlags & flag) != StatusFlags.None;
    }

    public virtual float getMaxHealth()
    {
      return getPhysicalEntityType().getMaxHealth();
    }

    public virtual bool attackDamage(float damage, Being attacker)
    {
      throw new Exception("Physical entity has no attack damage function: " + getName());
    }

    public virtual bool isValidAttackTarget()
    {
      return !isDestroyed();
    }

    /// <summary>
    /// Close range always sees: e.g. min half sizes 1 and 0.5 make anything closer than 4.5 units
    /// visible. A Watchtower flag on either side also sees. Otherwise the navigation graph's line
    /// of sight between the nodes at both positions decides.
    /// </summary>
    public bool canSee(PhysicalEntity physicalEntty)
    {
      if (distance(physicalEntty) < physicalEntty.getMinHalfSize() + getMinHalfSize() + 3.0f)
      {
        return true;
      }
      else if (hasAnyFlag(EntityFlags.Watchtower) || physicalEntty.hasAnyFlag(EntityFlags.Watchtower))
      {
        return true;
      }

      NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

      Vector3 toOther = (physicalEntty.getPosition() - getPosition()).normalized;
      return navigationGraph.lineOfSight(navigationGraph.getNode(getPosition()), navigationGraph.getNode(physicalEntty.getPosition()));
    }

    /// <summary>
    /// Keeps the list free of repeats: adding an existing action or removing an absent one changes
    /// nothing.
    /// </summary>
    public void setRepeatContextAction(ContextActionType repeatContextAction, bool value)
    {
      if (mPhysicalEntitySaveState.RepeatContextActions == null)
      {
        mPhysicalEntitySaveState.RepeatContextActions = new List<ContextActionType>();
      }

      List<ContextActionType> contextActions = mPhysicalEntitySaveState.RepeatContextActions;
      if (value)
      {
        if (!contextActions.Contains(repeatContextAction))
        {
          contextActions.Add(repeatContextAction);
        }
      }
      else
      {
        if (contextActions.Contains(repeatContextAction))
        {
          contextActions.Remove(repeatContextAction);
        }
      }
    }

    public bool anyRepeatContextActions()
    {
      return mPhysicalEntitySaveState.RepeatContextActions != null && mPhysicalEntitySaveState.RepeatContextActions.Count > 0;
    }

    public bool isRepeatContextAction(ContextActionType repeatContextAction)
    {
      return mPhysicalEntitySaveState.RepeatContextActions != null && mPhysicalEntitySaveState.RepeatContextActions.Contains(repeatContextAction);
    }

    /// <summary>
    /// Setting the list to null is the cleared state; the queries treat null as empty.
    /// </summary>
    public void clearRepeatContextActions()
    {
      mPhysicalEntitySaveState.RepeatContextActions = null;
    }

    public virtual bool isConcealed()
    {
      return false;
    }

    public virtual void onSpawn()
    {

    }

    /// <summary>
    /// Uses the shared mesh bounds of the first MeshFilter under the root, placed by the root
    /// transform; returns null when there is none, which later makes the size queries throw.
    /// </summary>
    public virtual OrientedVolume calculateBoundingVolume()
    {
      MeshFilter meshFilter = getGameObject().GetComponentInChildren<MeshFilter>();
      if (meshFilter != null)
      {
        BoundingBox boundingBox = new BoundingBox(meshFilter.sharedMesh.bounds);
        return new OrientedVolume(getGameObject().transform, boundingBox);
      }

      return null;
    }

    public bool intersectsRay(Ray ray)
    {
      float distance = 0.0f;
      return intersectsRay(ray, out distance);
    }

    /// <summary>
    /// Without a bounding volume, i.e. when inactive, no ray hits and distance is 0.
    /// </summary>
    public bool intersectsRay(Ray ray, out float distance)
    {
      if(mBoundingVolume != null)
      {
        return mBoundingVolume.intersectsRay(ray, out distance);
      }

      distance = 0.0f;
      return false;
    }

    public OrientedVolume getBoundingVolume()
    {
      return mBoundingVolume;
    }

    /// <summary>
    /// Similar means the same entity type instance.
    /// </summary>
    public virtual bool isSimilar(PhysicalEntity physicalEntity)
    {
      return mSaveState.EntityType.Value == physicalEntity.getEntityType();
    }

    public virtual SfxDefinition3D getHitVoice()
    {
      return null;
    }

    /// <summary>
    /// Without slot storage nothing is allowed; setAllowedStoreEntity needs storage to exist.
    /// </summary>
    public bool isAllowedStoreEntity(EntityType entityType)
    {
      if (mPhysicalEntitySaveState.SlotStorage != null)
      {
        return mPhysicalEntitySaveState.SlotStorage.isAllowedEntity(entityType);
      }

      return false;
    }

    public void setAllowedStoreEntity(EntityType entityType, bool value)
    {
      mPhysicalEntitySaveState.SlotStorage.setAllowedEntity(entityType, value);
    }

    /// <summary>
    /// Computed once from bounding-box size times scale. Humans get a fixed 0.75 footprint with
    /// height size.x + 0.5, e.g. 1.3 gives 1.8. Other beings swap x and z. Other entities keep x
    /// and z. Non-human heights run from the entity position to the box top: centre y 11, position
    /// y 10, size y 2 give 2.
    /// </summary>
    public Vector3 getGameplaySize()
    {
      if (!mGameplaySize.HasValue)
      {
        if (mBoundingVolume != null)
        {
          Vector3 size = Vector3.Scale(mBoundingVolume.getSize(), mBoundingVolume.getScale());
          if (this is Human)
          {
            mGameplaySize = new Vector3(0.75f, size.x + 0.5f, 0.75f);
          }
          else if (this is Being)
          {
            mGameplaySize = new Vector3(size.z, mBoundingVolume.getCenter().y - getPosition().y + size.y * 0.5f, size.x);
          }
          else
          {
            mGameplaySize = new Vector3(size.x, mBoundingVolume.getCenter().y - getPosition().y + size.y * 0.5f, size.z);
          }
        }
        else
        {
          throw new Exception("Can not calculate gameplay size for entity: " + getName());
        }
      }

      return mGameplaySize.Value;
    }

    public float distance(PhysicalEntity other)
    {
      return Vector3.Distance(getPosition(), other.getPosition());
    }

    /// <summary>
    /// Same as distance with the vertical difference removed, e.g. (3, 5, 4) apart gives 5.
    /// </summary>
    public float flatDistance(PhysicalEntity other)
    {
      Vector3 difference = getPosition() - other.getPosition();
      difference.y = 0.0f;

      return difference.magnitude;
    }

    public void setNearestActiveNode(NavigationNode node)
    {
      mNearestActiveNode = node;
    }

    public NavigationNode getNearestActiveNode()
    {
      return mNearestActiveNode;
    }

    public virtual bool shouldHavePriorityContextAction()
    {
      return false;
    }

    public void setHighPriority(bool highPriority)
    {
      mPhysicalEntitySaveState.HighPriority = highPriority;
    }

    /// <summary>
    /// Runs the same sign refresh as tick without waiting for the next tick.
    /// </summary>
    public void refreshWarning() {
      updateWarningSigns();
    }


    public bool isHighPriority()
    {
      return mPhysicalEntitySaveState.HighPriority;
    }

    /// <summary>
    /// Only flips the saved flag; no scene object is created or destroyed, unlike activate and
    /// deactivate.
    /// </summary>
    public void setManuallyActive(bool active)
    {
      mPhysicalEntitySaveState.Active = active;
    }


    public virtual bool isLocked()
    {
      return false;
    }

    public virtual bool canEmptySlots()
    {
      return false;
    }
  }
}

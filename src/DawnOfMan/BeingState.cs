/*
 * Defines the base type for the states a being can be in. init stores the being and then calls
 * onInit. update and tick receive a time step, and destroy releases the being. Every virtual query
 * has a neutral default: no velocity, no path and no target, not moving or swimming, and tasks
 * allowed, so a subclass overrides only what its behaviour needs. Saved data goes through one
 * shared SaveState, whose DerivedState each subclass points at its own save object in its
 * constructor.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class BeingState : SelfSerializable
    {
        /// <summary>
        /// Serialized as one object, and DerivedState carries the subclass's save object, so this
        /// single wrapper can hold the data of any state type.
        /// </summary>
        protected class SaveState
        {
            public object DerivedState;
        }

        protected string mDescriptionId;
        protected Being mBeing;

        /// <summary>
        /// Created with the instance so a subclass constructor can assign DerivedState before
        /// serialize or deserialize ever touches it.
        /// </summary>
        protected SaveState mSaveState = new SaveState();

        public BeingState()
        {
            // Builds the string id from the runtime type name. For BeingStateBlocked, removing
            // "BeingState" leaves "Blocked", and the converted result gets the "description_"
            // prefix.
            mDescriptionId = "description_" + Util.camelCaseToLowerCase(GetType().Name.Replace("BeingState", ""));
        }

        /// <summary>
        /// mBeing is set before onInit runs, so overrides of onInit can rely on it.
        /// </summary>
        public virtual void init(Being being)
        {
            mBeing = being;

            onInit();
        }

        public virtual void onInit()
        {
        }

        public virtual void onFirstInit()
        {
        }

        public virtual void end()
        {
        }

        /// <summary>
        /// After this, defaults that read mBeing, such as getTargetPosition, no longer have a being
        /// to use.
        /// </summary>
        public virtual void destroy()
        {
            mBeing = null;
        }

        public virtual void update(float timeStep)
        {
        }

        public virtual void tick(float timeStep)
        {
        }

        public virtual Vector3 getVelocity()
        {
            return Constants.Vector3Zero;
        }

        public virtual bool isRecovering()
        {
            return false;
        }

        public virtual bool isSprinting()
        {
            return false;
        }

        public virtual bool isMoving()
        {
            return false;
        }

        public virtual string getDescription()
        {
            // A target text, when present, is passed as an argument to the localized string;
            // otherwise the id is looked up alone.
            string targetDescription = getTargetDescription();

            if (targetDescription != null)
                return StringList.get(mDescriptionId, targetDescription);
            else
                return StringList.get(mDescriptionId);
        }

        public virtual NavigationPath getNavigationPath()
        {
            return null;
        }

        public virtual HermiteSpline getSpline()
        {
            return null;
        }

        /// <summary>
        /// Without a specific target, the being's own position is reported.
        /// </summary>
        public virtual Vector3 getTargetPosition()
        {
            return mBeing.getPosition();
        }

        public virtual PhysicalEntity getTargetEntity()
        {
            return null;
        }

        public virtual TerrainRef getTargetTerrainRef()
        {
            return null;
        }

        public virtual Task getTaskParameter()
        {
            return null;
        }

        /// <summary>
        /// Built on getTargetEntity, so a subclass that overrides only getTargetEntity gets the
        /// target's name as its description.
        /// </summary>
        public virtual string getTargetDescription()
        {
            if (getTargetEntity() != null)
                return getTargetEntity().getName();

            return null;
        }

        public virtual bool isSwimming()
        {
            return false;
        }

        public virtual bool isConcealed()
        {
            return false;
        }

        /// <summary>
        /// Only mSaveState is written, so any data a subclass needs after loading must live in its
        /// DerivedState object.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public virtual void addSecondaryTarget(PhysicalEntity physicalEntity)
        {
        }

        public virtual EntityList<PhysicalEntity> getSecondaryTargets()
        {
            return null;
        }

        /// <summary>
        /// Both requirement checks default to true, so a state must override them to run on a dead
        /// or inactive being.
        /// </summary>
        public virtual bool requiresAlive()
        {
            return true;
        }

        public virtual bool requiresActive()
        {
            return true;
        }

        public virtual bool isFinalizingTask()
        {
            return false;
        }

        public virtual bool canUnclip()
        {
            return false;
        }

        public virtual bool canGoGetResourcesToStore()
        {
            return false;
        }

        public virtual bool isPlanting()
        {
            return false;
        }

        public virtual bool isHarvesting()
        {
            return false;
        }

        public virtual bool shouldReactToAttack(PhysicalEntity attacker)
        {
            return true;
        }

        public virtual bool isUnproductive()
        {
            return false;
        }

        public virtual bool areTasksAllowed()
        {
            return true;
        }
    }
}

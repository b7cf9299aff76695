/*
 * Abstract base for game entities. It keeps all persistent data in one SaveState object: id, type
 * reference, team, destroyed flag and a DerivedState slot for subclass data. initState must fill
 * that state before the type-based queries are used. The virtual lifecycle hooks do nothing here
 * and are meant to be overridden. destroy marks the entity destroyed and clears its type.
 * serialize and deserialize hand the whole SaveState object to the serializer, so whatever a
 * subclass puts in DerivedState goes along with it.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System.Collections.Generic;
    using UnityEngine;

    [IgnoreSaveState]
    public abstract class Entity : SelfSerializable
    {
        protected Entity( )
        {
        }

        /// <summary>
        /// Sets the type and id unconditionally; the team is only touched when parameters are
        /// given, so a null parameters object leaves the default team.
        /// </summary>
        public virtual void initState( int entityId, EntityType entityType, EntityParameters parameters )
        {
            this.mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
            this.mSaveState.Id = entityId;

            if (parameters != null)
            {
                // Team.Count is used as a "no team given" value here, so passing it keeps the
                // current team (Player for a fresh SaveState) instead of storing Count.
                if (parameters.getTeam() != Team.Count)
                {
                    this.mSaveState.Team = parameters.getTeam();
                }
            }
        }

        public virtual void preInit()
        {
        }

        public virtual void init()
        {
        }

        public virtual void update( float timeStep )
        {
        }

        public virtual void tick( float timeStep )
        {
        }

        public virtual void yearTick()
        {
        }

        public virtual void onSeasonStart( SeasonDefinition season, SeasonDefinition previousSeason )
        {
        }

        public virtual void end()
        {
        }

        public virtual void destroy()
        {
            // After this call, the type is null. Calls such as getName, getIcon and
            // hasAnyFlag must not be used, and hasAnyFlag throws instead.
            this.mSaveState.Destroyed = true;
            this.mSaveState.EntityType.Value = null;
        }

        public int getId()
        {
            return this.mSaveState.Id;
        }

        public virtual string getName()
        {
            return this.mSaveState.EntityType.Value.getName();
        }

        public virtual string getSubtitle()
        {
            return "";
        }

        public virtual Texture2D getIcon()
        {
            return this.mSaveState.EntityType.Value.getIcon();
        }

        public virtual string getDescription()
        {
            return "";
        }

        /// <summary>
        /// The serializer receives the SaveState object as a whole, including DerivedState, so
        /// subclass fields only persist if they are reachable from it.
        /// </summary>
        public virtual void serialize(Serializer serializer, SerializerState serialzerState)
        {
            serializer.serialize(this.mSaveState, serialzerState);
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(this.mSaveState, deserializerState);
        }

        public virtual void onTimeScaleChanged(float timeScale)
        {
        }

        public virtual bool isTemporary()
        {
            return false;
        }
        
        public virtual List<ContextAction> getContextActions()
        {
            return null;
        }

        /// <summary>
        /// Returns null once destroy has run, because destroy clears the referenced type.
        /// </summary>
        public EntityType getEntityType()
        {
            return this.mSaveState.EntityType.Value;
        }

        /// <summary>
        /// Replaces the whole type reference, whereas destroy only clears the Value of the existing
        /// one.
        /// </summary>
        protected void setEntityType( EntityType entityType )
        {
            this.mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
        }

        public virtual GuiLayout getTooltipLayout()
        {
            return null;
        }

        public override string ToString()
        {
            // Once the entity has been destroyed the type is null, so the class name is used instead.
            EntityType entityType = getEntityType();
            string result = entityType != null ? entityType.getId() : GetType().Name;

            if (this.isDestroyed())
            {
                result += " (Destroyed)";
            }

            return result;
        }

        #region Queries
        public bool hasAnyFlag(EntityFlags flags)
        {
            if (isDestroyed())
            {
                throw new GameException("Trying to query flag from destroyed entity: " + GetType().Name);
            }

            return this.mSaveState.EntityType.Value.hasAnyFlag(flags);
        }

        public bool isDestroyed()
        {
            return this.mSaveState.Destroyed;
        }

        public Team getTeam()
        {
            return this.mSaveState.Team;
        }

        public virtual bool hasColorIcon()
        {
            return false;
        }

        public virtual bool hasToUpdate()
        {
            return true;
        }
        #endregion

        public class SaveState
        {
            public int Id = 0;
            public EntityTypeRef<EntityType> EntityType = default(EntityTypeRef<EntityType>);
            /// <summary>
            /// Holds a subclass's own save-state object; it stays null unless a subclass assigns
            /// one.
            /// </summary>
            public object DerivedState = null;
            public bool Destroyed = false;
            /// <summary>
            /// Default team for any entity whose initState receives no team or receives Team.Count.
            /// </summary>
            public Team Team = DawnOfMan.Team.Player;
        }

        protected Entity.SaveState mSaveState = new SaveState();
    }

}

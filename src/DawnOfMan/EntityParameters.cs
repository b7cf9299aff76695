/*
 * Carries optional starting values for an entity about to be created: a position and rotation,
 * plus whichever group of other values the chosen constructor fills in. Each constructor sets only
 * its own group, and the rest keep their field defaults: the enum fields start at Count, the
 * variant at -1 and the build progress at 1. Getters expose the values, a few setters change them,
 * and snapToFloor can move the position, and sometimes the rotation, onto the ground before they
 * are read.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
    /// <summary>
    /// Holds a set of optional initial parameters for an entity.
    /// </summary>
    public class EntityParameters {
        private float mLength;                                          /// The optional length of the future entity
        private float mBuildProgress = 1f;                              /// Value between 0.0 and 1.0, [1.0 means fully built)
        /// <summary>
        /// Stays -1 unless one of the two constructors that take a variant sets it.
        /// </summary>
        private int mVariant = -1;
        /// <summary>
        /// Age, gender, wall model and team start at Count and keep it unless a constructor or
        /// setter assigns them.
        /// </summary>
        private Age mAge = Age.Count;
        private int mYearsOld = 0;
        private Gender mGender = Gender.Count;
        private WallModel mWallModel = WallModel.Count;
        private Team mTeam = Team.Count;
        private EntityAmounts mPendingMaterials;                        /// The materials are still pending to to bring to the tile
        private UnityEngine.Vector3 mPosition;                          /// The initial position of the entity
        private Quaternion mRotation;                                   /// The initial rotation of the entity
        private string mName;                                           /// A name assigned to the entity
        private Structure mProducerStructure = null;                    /// The producer structure, if any

        /// <summary>
        /// When omitted, the rotation is the zero-filled default Quaternion rather than identity.
        /// Years old is reset to 0 here, so callers that know an exact age in years use the next
        /// overload instead.
        /// </summary>
        public EntityParameters(UnityEngine.Vector3 position, Quaternion rotation = new Quaternion(), Age age = Age.Count, Gender gender = Gender.Count, string name = null) {
            mPosition = position;
            mRotation = rotation;

            mAge = age;
            mYearsOld = 0;
            mGender = gender;

            mName = name;
        }

        /// <summary>
        /// Takes an age in years instead of an Age value, so mAge is set to Count here.
        /// </summary>
        public EntityParameters(Vector3 position, Quaternion rotation, int yearsOld, Gender gender, string name) {
            mPosition = position;
            mRotation = rotation;

            mYearsOld = yearsOld;
            mAge = Age.Count;
            mGender = gender;

            mName = name;
        }

        /// <summary>
        /// Sets only the team; build progress stays 1 and the other fields keep their defaults.
        /// </summary>
        public EntityParameters(UnityEngine.Vector3 position, Quaternion rotation, Team team) {
            mPosition = position;
            mRotation = rotation;
            mTeam = team;
        }

        /// <summary>
        /// Build progress is forced to 0, so the entity starts unbuilt with its materials still
        /// pending. Only this overload sets the length.
        /// </summary>
        public EntityParameters(UnityEngine.Vector3 position, Quaternion rotation, EntityAmounts pendingMaterials, float length) {
            mPosition = position;
            mRotation = rotation;
            mPendingMaterials = pendingMaterials;
            mLength = length;
            mBuildProgress = 0f;
        }

        /// <summary>
        /// Build progress is passed in rather than defaulted, so a structure can be created at any
        /// stage between 0 and 1.
        /// </summary>
        public EntityParameters(UnityEngine.Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, WallModel wallModel = WallModel.Count) {
            mPosition = position;
            mRotation = rotation;
            mVariant = variant;
            mWallModel = wallModel;
            mBuildProgress = buildProgress;
            mPendingMaterials = pendingMaterials;
        }

        /// <summary>
        /// Same as the previous overload, but it records a producer structure instead of a wall
        /// model, which stays Count.
        /// </summary>
        public EntityParameters(UnityEngine.Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, Structure producerStructure) {
            mPosition = position;
            mRotation = rotation;
            mVariant = variant;
            mProducerStructure = producerStructure;
            mBuildProgress = buildProgress;
            mPendingMaterials = pendingMaterials;
        }

        public Vector3 getPosition() {
            return mPosition;
        }

        public Quaternion getRotation() {
            return mRotation;
        }

        public Age getAge() {
            return mAge;
        }

        public int getYearsOld() {
            return mYearsOld;
        }

        public Gender getGender() {
            return mGender;
        }

        public string getName() {
            return mName;
        }

        public void setPosition(Vector3 position) {
            mPosition = position;
        }

        public void setName(string name) {
            mName = name;
        }

        public int getVariant() {
            return mVariant;
        }

        public void setGender(Gender gender) {
            mGender = gender;
        }

        public void setAge(Age age) {
            mAge = age;
        }

        public WallModel getWallModel() {
            return mWallModel;
        }

        public float getBuildProgress() {
            return mBuildProgress;
        }

        public EntityAmounts getPendingMaterials() {
            return mPendingMaterials;
        }

        public float getLength() {
            return mLength;
        }

        public Team getTeam() {
            return mTeam;
        }

        public Structure getProducerStructure() {
            return mProducerStructure;
        }

        public void snapToFloor(EntityType entityType) {
            if (entityType.isAlignedToFloor()) {
                Vector3 normal;
                // Rotates the constant axis into the entity's current frame; keeping that axis
                // lets the rotation rebuilt below preserve the entity's heading.
                Vector3 up = mRotation * Constants.Vector3Right;
                mPosition = GameUtil.floorPosition(mPosition, out normal);
                // Forward becomes the cross of that axis with the floor normal and up becomes the
                // normal, which tilts the entity onto the slope. For example, an axis of (1,0,0)
                // on flat ground with normal (0,1,0) gives forward (0,0,1), so the result is the
                // identity rotation.
                mRotation = UnityEngine.Quaternion.LookRotation(Vector3.Cross(up, normal), normal);
            } else {
                // Entities that are not aligned to the floor only move to floor height, and their
                // rotation is left untouched.
                mPosition = GameUtil.floorPosition(mPosition);
            }
        }
    }
}

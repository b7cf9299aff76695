/*
 * Base for placement previews. Subclasses track a position, report validity, place the entity and
 * clean up. Two-point types also accept a second position, and modifiable types react to modify
 * with a direction.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public abstract class PlacedEntity {
		public virtual bool isDoublePosition() {
			return false;
		}
		public virtual bool isModifiable() {
			return false;
		}
		public virtual void modify(float direction) { }
		public virtual void updateSecondaryPosition(Vector3 position) { }
		public virtual string getHint() {
			return "";
		}
		public virtual SfxDefinition2D getPlaceSound() {
			return AudioList<AudioListGameUi>.Instance.StructurePlaced;
		}
		public virtual void resetVariant() { }

		public abstract void updatePosition(Vector3 position);
		public abstract void place();
		public abstract void destroy();
		public abstract bool isValid();

	}
}

/*
 * Draws one inventory slot: a background picked from the slot kind, the icon of the first held
 * entity, a shadowed count, and a tooltip string encoding the entity ids. The constructor picks
 * the empty-slot background and empty tooltip once, while render re-reads the slot each frame so
 * changes between empty and filled show at once. With a callback, a filled slot acts as a button:
 * render draws it, and onEvent detects the click, plays the skin click sound and calls back with
 * the stored parameter.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiSlot : GuiControl {
	private GUIStyle mButtonStyle;
	private GUIStyle mTextStyle;
	private VoidParameterCallback mCallback;
	private object mCallbackParameter;
	private Texture2D mImage;
	private Texture2D mBackgroundImage;
	private Texture2D mPreferredBackground;
	private GuiElementSize mElementSize;
	private string mEmptyTooltip;
	private Slot mSlot;
	private Vector2 mShadowOffset;

	public GuiSlot(Slot slot, GuiElementSize elementSize, VoidParameterCallback callback = null, object callbackParameter = null) {
		mElementSize = elementSize;
		mCallback = callback;
		mCallbackParameter = callbackParameter;
		mRect.width = GuiConstants.getIconSize(elementSize);
		mRect.height = mRect.width;
		SlotType slotType = slot.getSlotType();
		// Specific slot types are checked first. AnimalFood reuses the food icon. A SingleResource
		// slot gets the wood icon only when its resource is the log type; otherwise it falls
		// through to the capacity check.
		if (slotType == SlotType.Human) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotHuman);
		} else if (slotType == SlotType.Animal) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotAnimal);
		} else if (slotType == SlotType.Tool) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotTool);
		} else if (slotType == SlotType.Clothing) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotClothing);
		} else if (slotType == SlotType.Food) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotFood);
		} else if (slotType == SlotType.AnimalFood) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotFood);
		} else if (slotType == SlotType.SingleResource && slot.getSingleResourceType() == TransientSingleton<EntityTypeConstants>.CurrentInstance.getLogType()) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotWood);
		} else if (slot.getCapacity() > 1) {
			mPreferredBackground = GlobalResources.getIcon(Icon.SlotMultiple);
		} else {
			mPreferredBackground = GlobalResources.getIcon(Icon.Slot);
		}
		// choose background
		if (slot.getAmount() == 0) {
			mBackgroundImage = mPreferredBackground;
		} else {
			mBackgroundImage = GlobalResources.getIcon(Icon.Slot);
		}
		// determine tooltip
		mSlot = slot;
		// This chain differs from the background one: Wood and Rock have their own texts, and any
		// SingleResource names its resource. Capacity is checked only after all of these, so a
		// capacity-5 slot of another kind gets "tooltip_slot_multi" with "5".
		if (mSlot.getSlotType() == SlotType.Human) {
			mEmptyTooltip = StringList.get("tooltip_slot_human");
		} else if (mSlot.getSlotType() == SlotType.Animal) {
			mEmptyTooltip = StringList.get("tooltip_slot_animal");
		} else if (mSlot.getSlotType() == SlotType.Tool) {
			mEmptyTooltip = StringList.get("tooltip_slot_tool");
		} else if (mSlot.getSlotType() == SlotType.Food) {
			mEmptyTooltip = StringList.get("tooltip_slot_food");
		} else if (mSlot.getSlotType() == SlotType.AnimalFood) {
			mEmptyTooltip = StringList.get("tooltip_slot_animal_food");
		} else if (mSlot.getSlotType() == SlotType.Clothing) {
			mEmptyTooltip = StringList.get("tooltip_slot_clothing");
		} else if (mSlot.getSlotType() == SlotType.SingleResource) {
			mEmptyTooltip = StringList.get("tooltip_slot_single_resource", mSlot.getSingleResourceType().getName());
		} else if (mSlot.getSlotType() == SlotType.Wood) {
			mEmptyTooltip = StringList.get("tooltip_slot_wood");
		} else if (mSlot.getSlotType() == SlotType.Rock) {
			mEmptyTooltip = StringList.get("tooltip_slot_rock");
		} else if (mSlot.getCapacity() > 1) {
			mEmptyTooltip = StringList.get("tooltip_slot_multi", mSlot.getCapacity().ToString());
		} else {
			mEmptyTooltip = StringList.get("tooltip_slot");
		}
		// The shadow offset is a base of 2 passed through GuiConstants.getAdjustedSize and used on
		// both axes.
		float shadowOffset = GuiConstants.getAdjustedSize(2.0f);
		mShadowOffset = new Vector2(shadowOffset, shadowOffset);
	}

	public override void render() {
		createStyle();
		EntityType entityType = mSlot.getEntityType();
		// Only the first held entity's icon is shown, whatever the amount.
		if (mSlot.getAmount() > 0) {
			mBackgroundImage = GlobalResources.getIcon(Icon.Slot);
			mImage = mSlot.getEntity(0).getIcon();
		} else {
			mBackgroundImage = mPreferredBackground;
			mImage = null;
		}
		GUI.DrawTexture(mRect, mBackgroundImage);
		if (mImage != null) {
			// With a callback the icon is drawn as a button so the skin's hover and active
			// backgrounds appear; the click itself is handled in onEvent.
			if (mCallback != null) {
				GUI.Button(mRect, mImage, mButtonStyle);
			} else {
				GUI.DrawTexture(mRect, mImage);
			}
		}
		// draw text
		string tooltip = "";
		string text = "";
		// Human and animal slots identify one entity, as "Entity:<id>", and never show a count.
		if (mSlot.getSlotType() == SlotType.Human || mSlot.getSlotType() == SlotType.Animal) {
			if (mSlot.getAmount() > 0) {
				tooltip = "Entity:" + mSlot.getEntity(0).getId();
			} else {
				tooltip = mEmptyTooltip;
			}
			// The label's text is empty; it exists to carry the tooltip over the slot.
			GUI.Label(mRect, new GUIContent("", null, tooltip));
		} else {
			// For other slots, a null entity type is treated as empty and gets the empty tooltip
			// with no count.
			if (entityType != null) {
				// get amount
				int amount = mSlot.getAmount();
				// For type id T holding entities 7, 8 and 9, the tooltip is
				// "EntityType:T,Entity:7,Entity:8,Entity:9" and the text is "3"; a single entity
				// shows no number.
				tooltip = "EntityType:" + entityType.getId();
				for (int i = 0; i < amount; i++) {
					tooltip += ",Entity:" + mSlot.getEntity(i).getId();
				}
				if (amount > 1) {
					text = amount.ToString();
				}
			} else {
				tooltip = mEmptyTooltip;
			}
		}
		// The black copy is drawn at the slot rect and the normal-colored copy is drawn offset up
		// and left, so the black one reads as a shadow to the lower right. The old color is
		// restored so later elements are not tinted.
		Color oldColor = GUI.color;
		GUI.color = Constants.ColorBlack;
		GUI.Label(mRect, new GUIContent(text, null, tooltip), mTextStyle);
		GUI.color = oldColor;
		// This shifts mRect itself for the second label and then moves it back, so it keeps its
		// original position after the frame.
		mRect.position -= mShadowOffset;
		GUI.Label(mRect, new GUIContent(text, null, tooltip), mTextStyle);
		mRect.position += mShadowOffset;
	}

	public override void onEvent() {
		// mImage is whatever the last render chose, so clicks only register on a slot that was
		// drawn filled in that render.
		if (mImage != null && mCallback != null) {
			if (GUI.Button(mRect, mImage, mButtonStyle)) {
				Singleton<SfxPlayer>.Instance.play2D(Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Click));
				mCallback(mCallbackParameter);
			}
		}
	}

	/// <summary>
	/// Styles are built on the first render. The count sits bottom-right, and overflow clipping
	/// lets wide numbers extend past the slot instead of being cut.
	/// </summary>
	private void createStyle() {
		if (mTextStyle == null) {
			mTextStyle = new GUIStyle(GUI.skin.label);
			mTextStyle.padding = new RectOffset(0, 0, 0, 0);
			mTextStyle.alignment = TextAnchor.LowerRight;
			mTextStyle.fontStyle = FontStyle.Bold;
			mTextStyle.fontSize = GuiConstants.getFontSize(mElementSize);
			mTextStyle.clipping = TextClipping.Overflow;
		}
		if (mButtonStyle == null) {
			GuiSkin skin = Singleton<GuiManager>.Instance.getSkin();
			mButtonStyle = new GUIStyle(GUI.skin.button);
			mButtonStyle.padding = new RectOffset(0, 0, 0, 0);
			// No normal background, so an idle button shows only its icon; the hover and active
			// backgrounds come from the skin.
			mButtonStyle.normal.background = null;
			mButtonStyle.hover.background = skin.getTexture(SkinTexture.SmallButtonHover);
			mButtonStyle.active.background = skin.getTexture(SkinTexture.SmallButtonActive);
		}
	}
}
}

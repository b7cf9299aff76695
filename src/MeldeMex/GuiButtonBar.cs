/*
 * An icon button that lays a ButtonBar skin texture over its width in proportion to a value from a
 * callback, and puts that value as a percentage before the tooltip. Its height is cut to three
 * quarters, and update must run before render to refresh the value.
 */
using UnityEngine;

namespace MeldeMex
{
public class GuiButtonBar : GuiButton
{	
	public GuiButtonBar(Texture2D image, string tooltip, GuiElementSize size, FloatCallback valueCallback, VoidParameterCallback callback = null, object tag = null, int flags = 0)
		: base(image, tooltip, size, callback, tag, flags)
	{
		mTooltip = tooltip;
		mValueCallback = valueCallback;
		mRect.height *= 0.75f;
		mValue = valueCallback();
	}
	
	public override void render()
	{	
		base.render();
	
		if(mValue > 0.0f)
		{
			GUI.DrawTexture(new Rect(mRect.position, new Vector2(getSize().x * mValue, getSize().y)), GuiManager.Instance.getSkin().getTexture(SkinTexture.ButtonBar));
		}
	}

	public override void update(float timeStep)
	{
		mValue = mValueCallback();

		// Tack on a bit of info
		if(mValue > 0.0f)
		{
			// A value of 0.4 gives the tooltip "40% " followed by the stored text.
			setTooltip(Mathf.RoundToInt(mValue * 100.0f) + "% " + mTooltip);
		}
	}

	private float mValue;
	private string mTooltip;
	private FloatCallback mValueCallback;

}
}

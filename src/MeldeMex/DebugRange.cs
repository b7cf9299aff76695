/*
 * Debug float bound to a small slider; slider moves update the stored value and invoke the
 * optional callback.
 */
namespace MeldeMex
{
	public class DebugRange : DebugValue
	{
		private FloatParameterCallback mCallback;
		private float mValue;

		private GuiSlider mSlider;

		public DebugRange(string name, float value, FloatParameterCallback callback) : base(name)
		{
			mValue = value;
			mCallback = callback;
		}

		public override GuiElement createControls ()
		{
			mSlider = new GuiSlider(onChanged, GuiElementSize.Small, GuiFlags.None);
			mSlider.setValue(mValue);
			return mSlider;
		}

		public float getValue ()
		{
			return mValue;
		}

		public void setValue (float value)
		{
			mValue = value;

			// The slider exists only after createControls, so an earlier setValue just stores the
			// value for the slider to start from.
			if (mSlider != null)
				mSlider.setValue(value);
		}

		private void onChanged (float value)
		{
			mValue = value;
			if (mCallback != null)
			{
				mCallback(value);
			}
		}
	}
}

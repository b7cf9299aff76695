/*
 * Packs the water sound type, humidity and sound intensity into three bytes.
 */
using UnityEngine ;

namespace DawnOfMan {
public struct WaterData {
	private byte mWaterSound ;
	private byte mHumidity ;
	private byte mSoundIntensity ;

	public WaterData( byte humidity , WaterSound waterSound , float intensity ) {
		mHumidity = humidity ;
		mWaterSound = ( byte )waterSound ;
		// Intensity maps 0..1 onto 0..255, truncating and clamping; for example, 0.5 gives 127,
		// which reads back as about 0.498.
		mSoundIntensity = ( byte )Mathf.Clamp( ( int )( intensity * 255.0f ) , 0 , 255 ) ;
	}
	
	public WaterSound getWaterSound() {
		return ( WaterSound )mWaterSound ;
	}
	
	public float getSoundIntensity() {
		return mSoundIntensity / 255.0f ;
	}
	
	public byte getHumidity() {
		return mHumidity ;
	}
	
	public void setHumidity( byte humidity ) {
		mHumidity = humidity ;
	}
}
}

using DawnOfMan;
using MeldeMex;
using Xunit;

// Game speed and the two pauses, as the speed buttons, the pause button, primal vision and the
// menus use them. SfxPlayer's game speed shows what the managers were told.
public class TimeManagerTests
{
	private static TimeManager create()
	{
		new EntityManager(null);
		new ParticleManager();
		return new TimeManager();
	}

	[Fact]
	public void FakePauseStopsTimeAndUnpauseRestoresTheSpeed()
	{
		TimeManager timeManager = create();
		timeManager.setTimeScale(4f);
		Assert.Equal(4f, timeManager.getTimeScale());
		Assert.Equal(2f, timeManager.getPartialTimeScale());

		timeManager.fakePause();
		Assert.Equal(0f, timeManager.getTimeScale());
		Assert.False(timeManager.isRealPaused());
		Assert.Equal(0f, SfxPlayer.Instance.getGameSpeed());

		timeManager.unpause();
		Assert.Equal(4f, timeManager.getTimeScale());
		Assert.Equal(4f, SfxPlayer.Instance.getGameSpeed());
	}

	[Fact]
	public void TimeScaleZeroPausesLikeThePauseButton()
	{
		TimeManager timeManager = create();
		timeManager.setTimeScale(2f);
		timeManager.setTimeScale(0f);
		Assert.Equal(0f, timeManager.getTimeScale());
		Assert.False(timeManager.isRealPaused());

		// GameGuiManager.togglePause unpauses when the scale reads 0.
		timeManager.unpause();
		Assert.Equal(2f, timeManager.getTimeScale());

		timeManager.setTimeScale(0f);
		timeManager.setNormalSpeed();
		Assert.Equal(1f, timeManager.getTimeScale());
	}

	[Fact]
	public void RealPauseHoldsUntilUnpause()
	{
		TimeManager timeManager = create();
		timeManager.realPause();
		Assert.True(timeManager.isRealPaused());
		Assert.Equal(0f, timeManager.getTimeScale());

		// A new speed is kept for after the menu, but time stays stopped.
		timeManager.setTimeScale(8f);
		Assert.Equal(0f, timeManager.getTimeScale());
		Assert.Equal(0f, SfxPlayer.Instance.getGameSpeed());

		timeManager.unpause();
		Assert.False(timeManager.isRealPaused());
		Assert.Equal(8f, timeManager.getTimeScale());
		Assert.Equal(System.MathF.Sqrt(8f), timeManager.getPartialTimeScale(), 4);
	}
}

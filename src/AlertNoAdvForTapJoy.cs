/// <summary>
/// Alert that shows a localized message on each enable. Tapping Yes plays the click sound, calls
/// playBgMusic, and closes with a null callback.
/// </summary>
public class AlertNoAdvForTapJoy : AlertBase
{
	public GKText mainText;
	
	public GKObject Yes;
	
	void OnEnable()
	{
		CoreText ct = CoreText.sharedObject();
		mainText.text = ct.getCurrentLocale("main_alertnoadvtapjoy_maintext");
		mainText.ForceUpdateMesh();
		
		Yes.onTap += this.OnYesTap;
	}
	
	void OnDisable()
	{
		Yes.onTap -= this.OnYesTap;
	}
	
	void OnDestroy()
	{
		Yes.onTap -= this.OnYesTap;
	}
	
	void OnYesTap(GKBase self, int tapCount)
	{
		playBtnClickMusic();
		playBgMusic();
		Close(null);
	}
}

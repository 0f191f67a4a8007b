/// <summary>
/// Alert whose Yes button runs the action passed to Show. The tap handler is added on enable and
/// removed on disable or destroy, and tapping Yes does not close the alert.
/// </summary>
public class AlertInternetRequired : AlertBase
{
	public GKText mainText;
	public GKText yesText;
	
	public GKObject Yes;
	
	private System.Action YesTap;
	
	void OnEnable()
	{
		Yes.onTap += this.OnYesTap;
	}
	
	public void Show(bool withPixel, System.Action onYesTap)
	{
		YesTap = onYesTap;
		Open(withPixel);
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
		if(YesTap != null)
		{
			YesTap();
		}
	}
}

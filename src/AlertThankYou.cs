/*
 * Thank-you alert that closes itself three seconds after opening and then runs onSuccess; starting
 * it also sets MainMenu.auth_type to 1.
 */
using UnityEngine;

public class AlertThankYou : AlertBase {
	
	public AlertCallback onSuccess;
	
	public GKText Title;
	public GKText Subtitle;

	void OnEnable ()
	{
		onClose += OnClose;
		CoreText coreText = CoreText.sharedObject();
		Title.text = coreText.getCurrentLocale("main_thankyou_title");
		Title.ForceUpdateMesh();
		Subtitle.text = coreText.getCurrentLocale("main_thankyou_subtitle");
		Subtitle.ForceUpdateMesh();
	}
	
	/// <summary>
	/// Unsubscribes itself, so onSuccess runs once per enable.
	/// </summary>
	void OnClose()
	{
		onClose -= OnClose;
		if (onSuccess != null)
			onSuccess();
	}

    void Close()
    {
        base.Close(() => { });
    }
	
	
	public override void Open (bool withPixel = true) {
		 base.Open(withPixel);
		// Invoke finds the parameterless Close by name, which closes through the base with an
		// empty callback.
		Invoke("Close", 3.0f);

	}
	
	void OnDisable ()
	{
	}
	
	void Start()
	{
        MainMenu.auth_type = 1;
	}
}

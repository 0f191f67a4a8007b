/*
 * Holds per-task settings for a free-coin row and turns them into localized text, and a
 * MonoBehaviour displays one such row. The descriptor's Refresh chooses the cost and fills the
 * title, text and button text from locale keys, switching to the alternate keys for states other
 * than SHOW and HIDE. The row's Init stores the descriptor and wires the button once. The row's
 * Refresh copies the descriptor's strings into labels and chooses sprites, button enabling,
 * visibility and colors by JobState. The row only copies strings, so AlertFreeCoins refreshes the
 * descriptor before the row.
 */
using UnityEngine;
using System;

[Serializable]
public class AlertFreeCoinsItemDescr
{
	[SerializeField]
	public Color	textColor;
	[SerializeField]
	public FreeCoinJob job;
	[SerializeField]
	public string spriteName;
	[SerializeField]
	public string coinsSpriteName;
	[SerializeField]
	public string grayCoinsSpriteName;
	[SerializeField]
	public string graySpriteName;
	[SerializeField]
	public string buttonNormal;
	[SerializeField]
	public string grayButtonNormal;
	[HideInInspector]
	public string title;
	[HideInInspector]
	public string text;
	[HideInInspector]
	public string buttonText;
	[HideInInspector]
	public string cost;
	[SerializeField]
	public string titleShortName;
	[SerializeField]
	public string textShortName;
	[SerializeField]
	public string buttonTextShortName;
	[SerializeField]
	public string titleAlterShortName;
	[SerializeField]
	public string textAlterShortName;
	[SerializeField]
	public string buttonTextAlterShortName;
	[SerializeField]
	public string parseConstantName;
	[HideInInspector]
	public JobState state = JobState.SHOW;
	[HideInInspector]
	public string appName = string.Empty;

	public void Refresh (string defaultCost)
	{
		CoreText coreText = CoreText.sharedObject ();

		if ( ! string.IsNullOrEmpty(appName))
		{
			cost = defaultCost;
		}
		else
		{
			cost = ParseConstants.instance.GetString (parseConstantName, defaultCost);
		}

		// SHOW and HIDE share the normal keys, and any other state, such as GRAY, uses the
		// alternate keys; @APPNAME is replaced only in the normal text.
		if (state == JobState.SHOW || state == JobState.HIDE)
		{
			title = coreText.getCurrentLocale (titleShortName);
			text = coreText.getCurrentLocale (textShortName).Replace ("@NUMBER", cost);
			text = text.Replace ("@APPNAME", appName);
			buttonText = coreText.getCurrentLocale (buttonTextShortName);
		}
		else
		{
			title = coreText.getCurrentLocale (titleAlterShortName);
			text = coreText.getCurrentLocale (textAlterShortName).Replace ("@NUMBER", cost);
			buttonText = coreText.getCurrentLocale (buttonTextAlterShortName);
		}
	}

}

public class AlertFreeCoinsItem : MonoBehaviour
{
	public UISprite icon;
	public UILabel title;
	public UILabel text;
	public UIButton doButton;
	public UISprite normal;
	public UISprite hover;
	public UISprite coins;
	public UILabel buttonText;
	public UILabel cost;
	public UITable coinsPriceTable;

	/// <summary>
	/// Guards Init so the click delegate is added to doButton only once; later Init calls are
	/// ignored, even with a different descriptor or callback.
	/// </summary>
	bool isInited = false;

	[HideInInspector]
	public AlertFreeCoinsItemDescr currentDescr;

	EventDelegate onButtonClick;
	System.Action onDoButtonPress;

	public void Init (AlertFreeCoinsItemDescr itemDecr, System.Action onDoButtonPress)
	{
		if (! isInited)
		{
			isInited = true;
			currentDescr = itemDecr;
			this.onDoButtonPress = onDoButtonPress;
			// The delegate calls the captured callback parameter, and a null callback makes the
			// click do nothing.
			onButtonClick = new EventDelegate(delegate {
				if (onDoButtonPress != null)
					onDoButtonPress();
			});

			doButton.onClick.Add(onButtonClick);

			Refresh ();
		}
	}

	/// <summary>
	/// Copies the descriptor's strings into the labels and re-lays the price table, then applies
	/// the state. HIDE deactivates the whole row GameObject, SHOW activates it with the normal
	/// sprites, and GRAY keeps it visible but disables the button and switches to the gray sprites
	/// and colors. A state not listed leaves the sprites and visibility unchanged.
	/// </summary>
	public void Refresh ()
	{
		CoreText coreText = CoreText.sharedObject ();

		title.text = currentDescr.title;
		buttonText.text = currentDescr.buttonText;
		cost.text = currentDescr.cost;
		text.text = currentDescr.text;

		// Re-lays the coin price table at once, after the cost text has been replaced.
		coinsPriceTable.repositionNow = true;
		coinsPriceTable.Reposition();

		if (currentDescr.state == JobState.HIDE)
		{
			coins.spriteName = currentDescr.coinsSpriteName;
			icon.spriteName = currentDescr.spriteName;
			doButton.normalSprite = currentDescr.buttonNormal;
			doButton.enabled = true;
			gameObject.SetActive(false);
			SetTextColor (false);
		}
		else if (currentDescr.state == JobState.SHOW)
		{
			coins.spriteName = currentDescr.coinsSpriteName;
			icon.spriteName = currentDescr.spriteName;
			doButton.normalSprite = currentDescr.buttonNormal;
			doButton.enabled = true;
			gameObject.SetActive(true);
			SetTextColor (false);
		}
		else if (currentDescr.state == JobState.GRAY)
		{
			coins.spriteName = currentDescr.grayCoinsSpriteName;
			icon.spriteName = currentDescr.graySpriteName;
			doButton.normalSprite = currentDescr.grayButtonNormal;
			doButton.enabled = false;
			gameObject.SetActive(true);
			SetTextColor (true);
		}
	}

	/// <summary>
	/// Gray mode removes every label effect and tints the title, cost and text gray. Normal mode
	/// gives the title a flat gradient in the descriptor's textColor and puts an Outline8 effect on
	/// each label. The button text stays white in both modes.
	/// </summary>
	private void SetTextColor (bool isGray)
	{
		if (isGray) {
			title.gradientBottom = Color.gray;
			title.gradientTop = Color.gray;
			title.effectStyle = UILabel.Effect.None;

			buttonText.color = Color.white;
			buttonText.effectStyle = UILabel.Effect.None;

			cost.color = Color.gray;
			cost.effectStyle = UILabel.Effect.None;

			text.color = Color.gray;
			text.effectStyle = UILabel.Effect.None;
		} else {
			title.gradientBottom = currentDescr.textColor;
			title.gradientTop = currentDescr.textColor;
			title.effectStyle = UILabel.Effect.Outline8;

			buttonText.color = Color.white;
			buttonText.effectStyle = UILabel.Effect.Outline8;

			cost.color = Color.white;
			cost.effectStyle = UILabel.Effect.Outline8;

			text.color = Color.white;
			text.effectStyle = UILabel.Effect.Outline8;
		}
	}
}

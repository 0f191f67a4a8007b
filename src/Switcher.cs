/*
 * Implements a two-state slide switch. valuef (0 to 1) is the knob's position along the track
 * between button_start_x and button_end_x. A tap flips the state. A drag moves the knob by the
 * finger's x change and is clamped to the track. Releasing or leaving the knob snaps valuef to 0
 * or 1 at the 0.5 mark. UpdateButtons turns valuef into isOn, the knob position and a fill width,
 * so every input path ends in that call.
 */
using UnityEngine;

public class Switcher : MonoBehaviour
{

	[HideInInspector]
	public Vector3	music_button_position;
	public float				button_start_x;
	private float				button_length;
	public float valuef = 1.0f;
	private bool _isOn;

	public GKObject switchButton;
	public GKObject on;
	public GKObject off;
	public GKObject pixel;
	public GKObject left;

	public float button_end_x = 1.0f;

	public Vector3 onPosition;
	public Vector3 offPosition;

    public string digitTapSound = "music/sfx/numbers";

	/// <summary>
	/// The setter also shows or hides the on and off objects, so assign isOn rather than _isOn.
	/// </summary>
	public bool isOn
	{
		get
		{
			return _isOn;
		}
		set
		{
			_isOn = value;
			setSwitchState( _isOn );
		}
	}

	protected void setSwitchState(bool isOn)
	{
		if(on != null)
		{
			on.gameObject.SetActive( !isOn );
		}

		if(off != null)
		{
			off.gameObject.SetActive( isOn );
		}				
	}

	protected void playBtnClickMusic() 
	{
		// No sound plays when the path is empty. Otherwise a new non-looping CoreAudio is loaded
		// and played on each click.
		if( digitTapSound != string.Empty ) 
		{
			CoreAudio audio = new CoreAudio();
			audio.AudioLoop = false;
			audio.Load(digitTapSound, gameObject, false);
			audio.Play();
		}
	}

	void Start () 
	{
		// isDrag and temp_music_btn_x are locals captured by all three handlers, so they act as
		// shared drag state.
		bool	isDrag = false;
		// Seeds valuef from the serialized state. The UpdateButtons call at the end then derives
		// isOn back from it.
		if (isOn) {valuef = 1.0f;}
		else {valuef = 0.0f;}
		
		float	temp_music_btn_x = 0.0f;

		music_button_position = switchButton.transform.localPosition;
		button_length = button_end_x - button_start_x;
		switchButton.onFingerUp += delegate(GKBase a) 
		{
			if (!isDrag) 
			{				
				// A tap with no drag flips the state and sets valuef to match.
				isOn = !isOn;
				valuef = isOn ? 1 : 0;
			} 
			else 
			{
				isDrag = false;
				temp_music_btn_x = 0.0f;
				if (valuef < 0.5) {valuef = 0.0f;}
				else {valuef = 1.0f;}
			}
            playBtnClickMusic(); 
			UpdateButtons();
		};

		switchButton.onFingerOut += delegate(GKBase a) 
		{
			if (isDrag)
			{
				temp_music_btn_x = 0.0f;
				isDrag = false;
				if (valuef < 0.5) {valuef = 0.0f;}
				else {valuef = 1.0f;}
				UpdateButtons();
			}			
		};

		switchButton.onDrag += delegate(int fingerId, GKBase self, Vector2 deltaPosition) 
		{
			// Turns deltaPosition.x into a per-event step. Example: a track from 0 to 1 with
			// readings of 0.3 then 0.5 moves the knob to 0.3 and then to 0.5.
			float	delta = deltaPosition.x - temp_music_btn_x;
			temp_music_btn_x = deltaPosition.x;
			isDrag = true;
			valuef = ((music_button_position.x + delta) - button_start_x) / button_length;
			if (valuef < 0.0f) {valuef = 0.0f;}
			else if (valuef > 1.0f) {valuef = 1.0f;}
			UpdateButtons();
		};

		switchButton.transform.localPosition = music_button_position;

		UpdateButtons();
	}

	public void UpdateButtons()
	{
		// Values below 0.5 count as off, so mid-drag positions already set isOn to the side they
		// would snap to.
		if (valuef < 0.5) {isOn = false;}
		else {isOn = true;}
		music_button_position.x = button_start_x + button_length * valuef;	
		switchButton.transform.localPosition = music_button_position;

		// The fill's x scale grows linearly with valuef and is zero when the switch is fully off.
		pixel.transform.localScale = new Vector3(button_length * valuef * 54.0f,1.0f,1.0f);
	}

	void OnEnable()
	{
		setSwitchState( isOn );
	}
}

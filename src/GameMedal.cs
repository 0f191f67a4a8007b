/*
 * Runs a medal-building mini-game inside a popup. OnShow gives each medal slot a colored stone.
 * StartGame keeps one slot on screen while the intro voice plays, then hides the rest, and
 * ShowPieces offers candidate pieces for each remaining slot in turn, one of which carries that
 * slot's color. The EasyTouch handlers let the player drag a candidate, and On_DragEnd either
 * locks the right one into the slot and advances currentState or sends the piece back. When every
 * slot is filled a particle effect and sound play, and OnClose fades everything out and restores
 * the pieces for the next showing.
 */
using UnityEngine;

public class GameMedal : PopUpBase
{

	#region Members
	
	public GKObject bg;
	public GameObject showParticleEffect;
	public GameObject GOPieces;
	
	public string prefabName;
	
	/// <summary>
	/// One group of draggable candidates per medal slot, indexed the same way as readyPieces and
	/// currentState.
	/// </summary>
	public Pieces[] arrayOfPieces;
	
	/// <summary>
	/// The medal's slots, whose stones show the target colors.
	/// </summary>
	public MedalPiece[] readyPieces;
	
	/// <summary>
	/// Each entry is an RGB color in x, y and z; the color indices stored in piecesColors and
	/// botPiecesColors point into this array.
	/// </summary>
	public Vector3[] colors;
	
	/// <summary>
	/// Where each slot except the kept one moves to during StartGame.
	/// </summary>
	public Vector2[] piecesHidePositions;
	
	/// <summary>
	/// Shapes flashed in random colors after a correct placement.
	/// </summary>
	public GKObject[] symbols;
	
	public GameObject soundGameObject;
	
	public string piecePicked;
	public string medalIsReady;
	public string rightPlace;
	public string wrongPlace;
	
	public string introVoice;
	
	public string[] wrongVoice;
	
	public string[] rightVoice;
	
	GameObject particleObject;
	
	/// <summary>
	/// Round-robin indices into wrongVoice and rightVoice; each wraps to 0 when it reaches its
	/// array's length.
	/// </summary>
	int curWrongVoice = 0, curRightVoice = 0;
	
	/// <summary>
	/// Slot local positions captured in Awake, before any tween moves the slots; used as drop
	/// targets and to restore the slots.
	/// </summary>
	Vector2[] readyPositions;
	
	/// <summary>
	/// Index of the slot being filled; reaching readyPieces.Length means the medal is complete.
	/// </summary>
	int currentState = 0;
	
	Transform cachedTransform;
	
	Vector3 offset;
	
	MedalPiece pickedPiece;
	
	Vector3 initPosition;
	
	/// <summary>
	/// The slot left on screen after the intro; ShowPieces skips it because it needs no piece.
	/// </summary>
	int placedMedalPiece = 0;
	
	/// <summary>
	/// Index of the candidate that carries the current slot's color.
	/// </summary>
	int rightPiece = 0;
	
	/// <summary>
	/// Color index per slot, -1 when unassigned; the array size limits the game to four slots.
	/// </summary>
	int []piecesColors = new int[4];
	
	/// <summary>
	/// Color indices already used by the current candidates, reset to -1 at the end of each
	/// SetMedalColors.
	/// </summary>
	int []botPiecesColors = new int[4];
	
	/// <summary>
	/// Wrapper so the per-slot candidate arrays can be serialized, as Unity does not serialize
	/// arrays of arrays directly.
	/// </summary>
	[System.Serializable]
	public class Pieces
	{
		public MedalPiece[] pieces;
	}

	#endregion
	
	
	#region Unity Callbacks
	
	void OnEnable()
	{
		/// Subscribe to events
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_DragStart += On_DragStart;
		EasyTouch.On_DragEnd += On_DragEnd;
		EasyTouch.On_Drag += On_Drag;
		EasyTouch.On_TouchUp += On_TouchUp;
		
	}
	
	/// <summary>
	/// Destroys the completion particle effect if one was spawned.
	/// </summary>
	void OnDisable ()
	{
		// kill particle Destroy
		if(particleObject != null)
			Destroy(particleObject);
		EasyTouch.On_DragStart-= On_DragStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_DragEnd -= On_DragEnd;
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}
	
	/// <summary>
	/// Removing a handler that is no longer attached has no effect on a C# event, so repeating the
	/// OnDisable removals here does nothing harmful.
	/// </summary>
	void OnDestroy ()
	{
		/// Unsubscribe to events
		EasyTouch.On_DragStart -= On_DragStart;
		EasyTouch.On_DragEnd -= On_DragEnd;
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}
	MedalPiece piece = null;
	bool selected = false;
	void On_TouchUp(Gesture gesture)
	{
		selected = false;
		piece = null;
	}
	
	/// <summary>
	/// Plays the pick-up sound only for the first MedalPiece touched; selected stays true until
	/// On_TouchUp clears it.
	/// </summary>
	void On_TouchDown(Gesture gesture)
	{
		if(gesture.pickObject == null)
			return;
		
		piece = gesture.pickObject.GetComponent<MedalPiece>();
		if(piece == null)
			return;
		
		if(!selected)
		{
			PlaySounds(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + piecePicked);
			selected = true;
		}
		
	}

	/// <summary>
	/// A drag starts only on a MedalPiece; otherwise pickedPiece ends up null and On_Drag and
	/// On_DragEnd do nothing.
	/// </summary>
	void On_DragStart(Gesture gesture)
	{
		if(gesture.pickObject == null)
		{
			pickedPiece = null;
			return;
		}
		pickedPiece = gesture.pickObject.GetComponent<MedalPiece>();
		if(pickedPiece == null)
			return;
		// Stops running tweens, such as a return move, so they do not fight the drag.
		Tween.Stop(pickedPiece);
		// This is the piece's local position from its Awake, not where it is now, so a rejected
		// piece returns to its starting spot.
		initPosition = pickedPiece.position;
		cachedTransform = pickedPiece.gameObject.transform;
		// Zeroing local z and then pulling world z back by 0.7 lifts the dragged piece in front of
		// the others; On_Drag keeps this z.
		cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, 
							cachedTransform.localPosition.y, 0);
		cachedTransform.position -= new Vector3(0, 0, .7f);
		Tween.ScaleTo(pickedPiece, "time", .5f, 
							"x", 1, 
							"y", 1);
		Tween.OpacityTo(pickedPiece.shadow, "time", .5f, "to", 1);
		// Get the offset 
		if( gesture.pickObject != null 
			&& gesture.fingerIndex == 0
			&& gesture.pickObject == pickedPiece.gameObject)
		{
			// Distance between the piece and the touch point, so the piece keeps its grip instead
			// of snapping its center under the finger.
			offset = cachedTransform.position - gesture.GetTouchToWordlPoint(0.0f);
		}
	}
	
	void On_Drag(Gesture gesture)
	{
		if( gesture == null || gesture.pickObject == null || pickedPiece == null ) return;
		Singleton<iOSBinding>.instance.Log(gesture.pickObject.name);
		if( gesture.pickObject != null 
			&& gesture.fingerIndex == 0
			&& gesture.pickObject == pickedPiece.gameObject)
		{
			cachedTransform.position = new Vector3( gesture.GetTouchToWordlPoint(0.0f).x + offset.x, 
													gesture.GetTouchToWordlPoint(0.0f).y + offset.y,
													cachedTransform.position.z);
		}
	}
	/// <summary>
	/// Hiding fades the stone, highlight and body over 0.5 s, then destroys the stone and
	/// deactivates the piece; showing zeroes all four opacities, activates the piece and fades in
	/// all but the shadow.
	/// </summary>
	void HideShowPieces(MedalPiece piece, bool hide = true)
	{
		if(hide)
		{
			Tween.OpacityTo(piece.stone, "time", .5f, "to", 0);
			Tween.OpacityTo(piece.blik, "time", .5f, "to", 0);
			Tween.OpacityTo(piece.GetComponent<GKObject>(), "time", .5f, "to", 0,
							"oncomplete", ()=>{	Destroy(piece.stone.gameObject);
						CustomFunctions.SetActiveRecursively(piece.gameObject, false);});
		}
		else
		{
			piece.GetComponent<GKObject>().opacity = 0f;
			piece.stone.opacity = 0f;
			piece.blik.opacity = 0f;
			piece.shadow.opacity = 0f;
			CustomFunctions.SetActiveRecursively(piece.gameObject, true);
			Tween.OpacityTo(piece.GetComponent<GKObject>(), "time", .5f, "to", 1);
			Tween.OpacityTo(piece.stone, "time", .5f, "to", 1);
			Tween.OpacityTo(piece.blik, "time", .5f, "to", 1);
		}
	}
	
	/// <summary>
	/// Tints a symbol by setting its color and every vertex color, then writing the colors back to
	/// the mesh so they take effect.
	/// </summary>
	void SetColor(Vector3 col,GKObject gk){
		Tween.Stop(gk);
		Color _col = new Color(col.x, col.y, col.z, 1);
		gk.color = _col;
		
		for (int k = 0; k < gk.colors.Length; k++)
					gk.colors[k] = _col;
		gk.mesh.colors = gk.colors;		
	}
	
	/// <summary>
	/// Voice clips play on this object and effect sounds play on soundGameObject; each call makes a
	/// new non-looping CoreAudio.
	/// </summary>
	protected void PlayVoice(string path)
	{		
		CoreAudio speach 	= new CoreAudio();	
		speach.AudioLoop 	= false;
		
		speach.Load(path, gameObject, false);			
		speach.Play();
	}
	
	protected void PlaySounds(string path)
	{		
		CoreAudio speach 	= new CoreAudio();	
		speach.AudioLoop 	= false;
		
		speach.Load(path, soundGameObject, false);			
		speach.Play();
	}
	
	/// <summary>
	/// Returns the clip length so StartGame can delay its next steps until the intro voice ends.
	/// </summary>
	protected float PlayVoiceReturnLength(string path)
	{
		CoreAudio speach 	= new CoreAudio();		
		speach.AudioLoop 	= false;
		
		speach.Load(path, gameObject, false);			
		speach.Play();
		return speach.AudioLength;
	}
	
	/// <summary>
	/// Three outcomes, judged by the piece's local position against the current slot within a 0.5
	/// radius: the right piece near the slot is accepted, a wrong piece near the slot is rejected
	/// with sound and voice, and a piece dropped anywhere else just returns.
	/// </summary>
	void On_DragEnd(Gesture gesture)
	{
		if(pickedPiece == null)
			return;
		if(pickedPiece == arrayOfPieces[currentState].pieces[rightPiece] && (Vector2.Distance(new Vector2(pickedPiece.gameObject.transform.localPosition.x,
					pickedPiece.gameObject.transform.localPosition.y), readyPositions[currentState]) < 0.5f))
		{
			int i,j,k,l;
			
			// Disabling the collider keeps the accepted piece from being picked again.
			pickedPiece.gameObject.collider.enabled = false;
			Tween.MoveTo(pickedPiece, "time", .3f, "x", readyPositions[currentState].x, 
										"y", readyPositions[currentState].y, 
										"z", 0);
			Tween.OpacityTo(pickedPiece.shadow, "time", .3f, "to", 0);
			
			for (i = 0; i < arrayOfPieces[currentState].pieces.Length; i++)
			{
				if( i != rightPiece)
				{
					HideShowPieces(arrayOfPieces[currentState].pieces[i]);
				}
			}
			PlaySounds(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + rightPlace);
			
			PlayVoice(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + rightVoice[curRightVoice]);
			curRightVoice++;
			if(curRightVoice == rightVoice.Length)
				curRightVoice = 0;
			
			// Six flashes, each a random symbol in a random color; the same symbol may be chosen
			// more than once.
			for (l = 0; l < 6; l++)
			{
				j = Random.Range(0, symbols.Length);
				k = Random.Range(0, colors.Length);
				// j is declared once outside the loop, so the lambda needs its own copy; capturing
				// j itself would fade whichever symbol the last pass chose.
				int curj = j;
				SetColor(colors[k], symbols[j]);
				Tween.OpacityTo(symbols[j], "time", .6f, "to", 1, "oncomplete",
					()=>{
					Tween.OpacityTo(symbols[curj], "time", .8f, "to", 0);
						});
			}
			// Advanced before the delayed ShowPieces, which then offers candidates for the next
			// slot.
			currentState++;
			
			Invoke("ShowPieces", .5f);
		}
		else if(Vector2.Distance(new Vector2(pickedPiece.gameObject.transform.localPosition.x,
					pickedPiece.gameObject.transform.localPosition.y), readyPositions[currentState]) < 0.5f)
		{
			PlaySounds(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + wrongPlace);
			
			PlayVoice(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + wrongVoice[curWrongVoice]);
			curWrongVoice++;
			if(curWrongVoice == wrongVoice.Length)
				curWrongVoice = 0;
			Tween.Stop(pickedPiece);
			Tween.MoveTo(pickedPiece, "time", .5f, 
										"x", initPosition.x, 
										"y", initPosition.y, 
										"z", initPosition.z);
			Tween.ScaleTo(pickedPiece, "time", .5f, 
										"x", .7f, 
										"y", .7f);
			Tween.OpacityTo(pickedPiece.shadow, "time", .5f, "to", 0);
		}
		else
		{
			Tween.Stop(pickedPiece);
			Tween.MoveTo(pickedPiece, "time", .5f, 
										"x", initPosition.x, 
										"y", initPosition.y, 
										"z", initPosition.z);
			Tween.ScaleTo(pickedPiece, "time", .5f, 
					"x", .7f, 
					"y", .7f);
			Tween.OpacityTo(pickedPiece.shadow, "time", .5f, "to", 0);
		}
	}
	
	#endregion
	
	#region Public Methods
	
	void Awake()
	{
		readyPositions = new Vector2[readyPieces.Length];
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			readyPositions[i] = readyPieces[i].transform.localPosition;
		}
	}
	
	/// <summary>
	/// Gives each piece a random color index, retrying until the index is unused. With isMedal the
	/// slots fill piecesColors and must all differ; otherwise rightPiece, already colored, is
	/// skipped and the rest must avoid botPiecesColors. Example: rightPiece 2 holding color 4 gives
	/// botPiecesColors [-1,-1,4,-1], so candidates 0, 1 and 3 get three different indices other
	/// than 4. colors must hold at least as many entries as pieces, or the retry loop cannot
	/// finish.
	/// </summary>
	void SetMedalColors(MedalPiece[] readyPieces1, bool isMedal = false)
	{
		int a = -1;
		for (int i = 0; i < readyPieces1.Length; i++) 
		{
			if(i == rightPiece && !isMedal)
				continue;
			
			bool isSame = true;
			while(isSame)
			{
				isSame = false;
				a = Singleton<iOSBinding>.instance.getRandom(0,colors.Length);
				for (int j = 0; j < readyPieces.Length; j++) 
				{
					if(isMedal)
					{
						if(a == piecesColors[j])
						{
							isSame = true;
							break;
						}
					}
					else
					{
						if(a == botPiecesColors[j])
						{
							isSame = true;
							break;
						}
					}
				}
			}
			if(isMedal)
				piecesColors[i] = a;
			else
				botPiecesColors[i] = a;
			
			readyPieces1[i].SetColor(colors[a]);
		}
		// Clears the candidate record so the next state starts fresh; piecesColors is kept.
		for (int i = 0; i < botPiecesColors.Length; i++) 
		{
			botPiecesColors[i] = -1;
		}
	}
	
	/// <summary>
	/// Forces opacities to 0 so the one-second tweens in ShowForm fade the medal in.
	/// </summary>
	void SetOpacityZero()
	{
		bg.opacity = 0f;
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			readyPieces[i].GetComponent<GKObject>().opacity = 0f;
			readyPieces[i].stone.opacity = 0f;
			readyPieces[i].blik.opacity = 0f;
		}
	}
	
	void ShowForm()
	{
		Tween.OpacityTo(bg, "time", 1, "to", 1);
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			Tween.OpacityTo(readyPieces[i].GetComponent<GKObject>(), "time", 1, "to", 1);
			Tween.OpacityTo(readyPieces[i].stone, "time", 1, "to", 1);
			Tween.OpacityTo(readyPieces[i].blik, "time", 1, "to", 1);
		}
	}
	
	/// <summary>
	/// Stones are created here before StartGame runs, because SetMedalColors colors them through
	/// MedalPiece.SetColor.
	/// </summary>
	protected override void OnShow()
	{		
		currentState = 0;
		CustomFunctions.SetActiveRecursively(gameObject, true);
		CustomFunctions.SetActiveRecursively(GOPieces, false);
		
		for (int i = 0; i < symbols.Length; i++) 
		{
			symbols[i].opacity = 0;	
		}
		
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			piecesColors[i] = -1;
			
			readyPieces[i].transform.localPosition = readyPositions[i];

		
			GameObject stn1 = Instantiate(Resources.Load(prefabName), 
				new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
			stn1.transform.parent = readyPieces[i].transform;
			stn1.transform.localScale = new Vector3(1, 1, 1);
			readyPieces[i].stone = stn1.GetComponent<GKObject>();

			// Stone offset by slot index: 0 at (-x,-y), 1 at (-x,+y), 2 at (+x,+y), 3 at (+x,-y);
			// any other index gets no offset.
			switch (i)
			{
			case 0 :
				readyPieces[i].stone.transform.localPosition 
							= new Vector3(-0.325f, -0.335f, -0.01f);
				break;
			case 1 :
				readyPieces[i].stone.transform.localPosition 
							= new Vector3(-0.325f, 0.335f, -0.01f);
				break;
			case 2 :
				readyPieces[i].stone.transform.localPosition 
							= new Vector3(0.325f, 0.335f, -0.01f);
				break;
			case 3 :
				readyPieces[i].stone.transform.localPosition 
							= new Vector3(0.325f, -0.335f, -0.01f);
				break;
			}
			
			// Puts this slot's first four candidates back at their Awake positions.
			for (int j = 0; j < 4; j++) 
			{
				arrayOfPieces[i].pieces[j].transform.localPosition = arrayOfPieces[i].pieces[j].position;
			}
		}
		
		// StartGame sets slot opacity to 1, then SetOpacityZero and ShowForm hide the slots again
		// and fade them in over one second.
		StartGame();
		SetOpacityZero();
		ShowForm();
	}
	
	/// <summary>
	/// Moves every descendant, but not trans itself, to the GUI layer and sets each particle
	/// system's render queue one lower per level: with val 5000, the root's children get 5000 and
	/// its grandchildren get 4999.
	/// </summary>
	public void SetRecursive(Transform trans, int val)
	{
		int no = trans.childCount;
		ParticleSystem part = null;
		if(no > 0)
		{
			for (int i = 0; i < no; i++)
			{
				Transform child = trans.GetChild(i);
				child.gameObject.layer = LayerMask.NameToLayer("GUI");
				SetRecursive(child, val - 1);
				part = child.GetComponent<ParticleSystem>();
				if(part != null)
					part.renderer.material.renderQueue = val;
			}
		}
	}
	
	/// <summary>
	/// Runs by Invoke after the intro and after each correct drop. One skip is enough because
	/// placedMedalPiece is a single index: with placedMedalPiece 3, the call after slot 2 moves
	/// currentState from 3 to 4, which ends the game.
	/// </summary>
	void ShowPieces()
	{
		if(currentState == placedMedalPiece)
			currentState++;
		
		if(currentState == readyPieces.Length)
		{
			// On completion a particle effect is parented to the popup, raised, scaled and drawn
			// on the GUI layer; OnDisable destroys it.
			particleObject = (GameObject)Instantiate(showParticleEffect, 
				Vector3.zero,
				gameObject.transform.rotation);
			particleObject.transform.parent = gameObject.transform;
			particleObject.transform.localPosition = new Vector3(0,1.5f,0);
			particleObject.transform.localScale = new Vector3(15, 15, 1);
			SetRecursive(particleObject.transform, 5000);
			PlaySounds(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + medalIsReady);
			Invoke("Played", 4.0f);
		}
		else
		{
			for (int i = 0; i < arrayOfPieces[currentState].pieces.Length; i++) 
			{
				
				// Each candidate gets a fresh stone, using the same offset table as OnShow keyed
				// by currentState, so it matches the slot being filled.
				GameObject stn = Instantiate(Resources.Load(prefabName), 
					new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
				stn.transform.parent = arrayOfPieces[currentState].pieces[i].transform;
				stn.transform.localScale = new Vector3(1, 1, 1);
				arrayOfPieces[currentState].pieces[i].stone = stn.GetComponent<GKObject>();
				
				switch (currentState)
				{
				case 0 :
					arrayOfPieces[currentState].pieces[i].stone.transform.localPosition 
								= new Vector3(-0.325f, -0.335f, -0.01f);
					break;
				case 1 :
					arrayOfPieces[currentState].pieces[i].stone.transform.localPosition 
								= new Vector3(-0.325f, 0.335f, -0.01f);
					break;
				case 2 :
					arrayOfPieces[currentState].pieces[i].stone.transform.localPosition 
								= new Vector3(0.325f, 0.335f, -0.01f);
					break;
				case 3 :
					arrayOfPieces[currentState].pieces[i].stone.transform.localPosition 
								= new Vector3(0.325f, -0.335f, -0.01f);
					break;
				}
				
			}
			
			// The right candidate takes the slot's color from piecesColors, and the color is
			// recorded so SetMedalColors keeps it off the other candidates.
			rightPiece = Singleton<iOSBinding>.instance.getRandom(0, readyPieces.Length);
			arrayOfPieces[currentState].pieces[rightPiece].SetColor(colors[piecesColors[currentState]]);
			botPiecesColors[rightPiece] = piecesColors[currentState];
			SetMedalColors(arrayOfPieces[currentState].pieces);
		
			// Candidates start invisible and without a shadow, then fade in.
			for (int i = 0; i < arrayOfPieces[currentState].pieces.Length; i++) 
			{
				arrayOfPieces[currentState].pieces[i].GetComponent<GKObject>().opacity = 0f;
				CustomFunctions.SetActiveRecursively(arrayOfPieces[currentState].pieces[i].gameObject, true);
				arrayOfPieces[currentState].pieces[i].shadow.opacity = 0f;
				HideShowPieces(arrayOfPieces[currentState].pieces[i], false);
				
				arrayOfPieces[currentState].pieces[i].stone.GetComponent<GKObject>().opacity = 0f;
				Tween.OpacityTo(arrayOfPieces[currentState].pieces[i].GetComponent<GKObject>(), "time", .5f, "to", 1);
				Tween.OpacityTo(arrayOfPieces[currentState].pieces[i].stone.GetComponent<GKObject>(), "time", .5f, "to", 1);
			}
		}
		
	}
	
	/// <summary>
	/// Gives the slots distinct colors and picks placedMedalPiece. After the intro voice ends,
	/// every other slot fades out, moves to piecesHidePositions and rotates over one second, and
	/// ShowPieces runs once those tweens finish.
	/// </summary>
	void StartGame()
	{
			for (int i = 0; i < readyPieces.Length; i++) 
			{
				piecesColors[i] = -1;
				readyPieces[i].GetComponent<GKObject>().opacity = 1f;
			}
		
			for (int i = 0; i < readyPieces.Length; i++) 
			{
				botPiecesColors[i] = -1;
			}
		
		SetMedalColors(readyPieces, true);
		
		placedMedalPiece = Singleton<iOSBinding>.instance.getRandom(0, readyPieces.Length);
		
		float totalTime = PlayVoiceReturnLength(LanguagesManager.sharedObject().currentLanguage + "/" +
						Singleton<BooksManager>.instance.currentBook + "_sounds/" + introVoice);
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			if(i == placedMedalPiece)
				continue;
			Tween.OpacityTo(readyPieces[i].GetComponent<GKObject>(), "time", 1, "delay", totalTime, "to", 0);
			Tween.OpacityTo(readyPieces[i].stone.GetComponent<GKObject>(), "time", 1, "delay", totalTime, "to", 0);
			Tween.MoveTo(readyPieces[i], "time", 1, "delay", totalTime, 
										"x", piecesHidePositions[i].x, "y", piecesHidePositions[i].y);
			Tween.RotateTo(readyPieces[i], "time", 1, "delay", totalTime, 
						"z", 180);
		}
		Invoke("ShowPieces", totalTime + 1);
	}

	#endregion
	
	
	#region Private Methods
	
	/// <summary>
	/// Fades out all slots and any active candidates. Once bg has faded, every candidate goes back
	/// to its Awake position with scale 0.7 and its collider on, all stones are destroyed, slot
	/// positions and rotations are reset, and the popup is deactivated.
	/// </summary>
	void HideForm()
	{
		for (int i = 0; i < readyPieces.Length; i++) 
		{
			Tween.OpacityTo(readyPieces[i].GetComponent<GKObject>(), "time", 1, "to", 0);
			Tween.OpacityTo(readyPieces[i].stone, "time", 1, "to", 0);
			Tween.OpacityTo(readyPieces[i].blik, "time", 1, "to", 0);
			
			for (int j = 0; j < 4; j++) 
			{
				if(arrayOfPieces[i].pieces[j].gameObject.activeInHierarchy)
				{
					int lol = j;
					Tween.OpacityTo(arrayOfPieces[i].pieces[lol].GetComponent<GKObject>(), "time", 1, "to", 0);
					Tween.OpacityTo(arrayOfPieces[i].pieces[lol].stone, "time", 1, "to", 0);
					Tween.OpacityTo(arrayOfPieces[i].pieces[lol].blik, "time", 1, "to", 0);
				}
			}
		}
		Tween.OpacityTo(bg, "time", 1, "to", 0,
					"oncomplete",
					()=>
					{
						for (int i = 0; i < arrayOfPieces.Length; i++) 
						{
							for (int j = 0; j < arrayOfPieces[i].pieces.Length; j++) 
							{
								arrayOfPieces[i].pieces[j].transform.localPosition = arrayOfPieces[i].pieces[j].position;
								arrayOfPieces[i].pieces[j].transform.localScale = new Vector3(.7f, .7f, 1);
								arrayOfPieces[i].pieces[j].gameObject.collider.enabled = true;
								if(arrayOfPieces[i].pieces[j].stone != null)
									Destroy (arrayOfPieces[i].pieces[j].stone.gameObject);
							}
							// arrayOfPieces may be longer than readyPieces; only indices that have
							// a slot get one reset.
							if(i >= readyPieces.Length)
								continue;
							readyPieces[i].transform.localPosition = readyPositions[i];
							readyPieces[i].transform.localEulerAngles = Vector3.zero;
							
							Destroy(readyPieces[i].stone.gameObject);
						}
						
						CustomFunctions.SetActiveRecursively(gameObject, false);
					});
	}
	
	protected override void OnClose()
	{
		if(base.audio != null)
			base.audio.Stop();
		// Drops pending ShowPieces or Played calls so a closed popup does not advance, and undoes
		// the rotations from StartGame before fading out.
		CancelInvoke();	
		
		for (int i = 0; i < readyPieces.Length; i++) {
			Tween.Stop(readyPieces[i]);
			readyPieces[i].transform.localEulerAngles = Vector3.zero;
		}
		
		HideForm();
		isClosed = true;
	}
	
	#endregion
}

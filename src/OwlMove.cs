/*
 * Runs an owl that the player pulls down from its perch and releases to send it upward; it then
 * flies back, lands with the branches swinging and settles. Update works as a state machine over
 * the flags drag, shoot, owlFly, owlBack, sitDown and reset, handled in that order each frame,
 * with t holding either a step gate or a deadline. Sounds share the MainMenu.mainMenu.owlMusic
 * player. The Sit, Flying and Sitdown clips on animationGO are restarted at launch and at landing.
 */
using UnityEngine;

public class OwlMove : EnvironmentBase
{
    public bool drag;
    public bool shoot;
    public bool owlFly;
    public bool owlBack;    
    public bool sitDown;
    public bool reset;

    /// <summary>
    /// Zeroed on a press. In owlFly and owlBack it holds the time of the next allowed step; in
    /// sitDown it holds the end of the swing.
    /// </summary>
    private float t = 0;

    public GameObject branch1;
    public GameObject branch2;
    public GameObject branch3;
    public GameObject owl_pos;

    public GameObject feathers;
    public GameObject feathers_tale;

	public GameObject animationGO;

	protected ParticleSystem feathersParticle;
	protected ParticleSystem feathers_taleParticle;

	protected AnimationFrames[] animationGOFrames;

	public string branchMusic;
	public string shootMusic;
	public string owlTapMusic;
	public string owlBackMusic;

	/// <summary>
	/// Set once the landing swing first moves the branches, and cleared in reset.
	/// </summary>
	protected bool isSittingStart = false;
	
    /// <summary>
    /// Screen point of the press. mouseOffset is the drag from it divided by 3, with y growing as
    /// the pointer moves down.
    /// </summary>
    private Vector3 mouseStart = new Vector3(0, 0);
    private Vector3 mouseOffset = new Vector3(0, 0);

    void Start() {
		isSittingStart = false;
		feathersParticle = (ParticleSystem)feathers.GetComponent<ParticleSystem>();
        feathers_taleParticle = (ParticleSystem)feathers_tale.GetComponent<ParticleSystem>();
		animationGOFrames = animationGO.GetComponents<AnimationFrames>();
    }

    public bool chekTap()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            GameObject tappedObject = hit.collider.gameObject;
            if (tappedObject == this.gameObject)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Called each frame while shoot is set, reloading and playing the shoot sound on every call.
    /// Each branch whose z angle is above its limit (340, 353, 357) or below 90 is turned back by
    /// its step (10, 6, 12 degrees). A branch counts as done once its angle is strictly between 90
    /// and its limit. Until all three are done, the owl is set upright and raised 0.1 local units
    /// per call.
    /// </summary>
    bool shootOwl()
    {
        if (MainMenu.mainMenu.owlMusic == null) {
			MainMenu.mainMenu.owlMusic = new CoreAudio();
		}
		
		MainMenu.mainMenu.owlMusic.Load(shootMusic, this.gameObject, false);
		MainMenu.mainMenu.owlMusic.AudioLoop = false;
		MainMenu.mainMenu.owlMusic.Play();

        bool b1 = false;
        bool b2 = false;
        bool b3 = false;        

        float angle = branch1.transform.localEulerAngles.z;        
        if (angle > 340 || angle < 90)
        {
            branch1.transform.localEulerAngles -= new Vector3(0, 0, 10);
        }
        if (angle < 340 && angle > 90)
        {
            b1 = true;
        }

        angle = branch2.transform.localEulerAngles.z;
        if (angle > 353 || angle < 90)
        {
            branch2.transform.localEulerAngles -= new Vector3(0, 0, 6);
        }
        if (angle < 353 && angle > 90)
        {
            b2 = true;
        }

        angle = branch3.transform.localEulerAngles.z;
        if (angle > 357 || angle < 90)
        {
            branch3.transform.localEulerAngles -= new Vector3(0, 0, 12);
        }
        if (angle < 357 && angle > 90)
        {
            b3 = true;
        }

        if (b1 && b2 && b3)
        {
            return true;
        }
        else
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
            transform.localPosition += new Vector3(0, 0.1f, 0);
            return false;
        }
    }

    void resetBranches()
    {
        branch1.transform.localEulerAngles = new Vector3(0, 0, 0.0f);
        branch2.transform.localEulerAngles = new Vector3(0, 0, 0.0f);
        branch3.transform.localEulerAngles = new Vector3(0, 0, 0.0f);
    }

	void playOwlBackSound (){
		if (MainMenu.mainMenu.owlMusic == null) {
			MainMenu.mainMenu.owlMusic = new CoreAudio();
		}
		
		MainMenu.mainMenu.owlMusic.Load(owlBackMusic, this.gameObject, false);
		MainMenu.mainMenu.owlMusic.AudioLoop = false;
		MainMenu.mainMenu.owlMusic.Play();
	}

    void returnBranches()
    {
        if (branch1.transform.localEulerAngles.z > 0)
        {
            // Each call closes a tenth of the gap between a branch's z angle and 360, so 300
            // becomes 306. After shootOwl leaves the angles between 90 and the limits, this eases
            // the branches back toward rest.
            branch1.transform.localEulerAngles += (new Vector3(0, 0, 360) - branch1.transform.localEulerAngles) / 10.0f;
        }
        if (branch2.transform.localEulerAngles.z > 0)
        {
            branch2.transform.localEulerAngles += (new Vector3(0, 0, 360) - branch2.transform.localEulerAngles) / 10.0f;
        }
        if (branch3.transform.localEulerAngles.z > 0)
        {
            branch3.transform.localEulerAngles += (new Vector3(0, 0, 360) - branch3.transform.localEulerAngles) / 10.0f;
        }
    }

    void Update()
    {
		if (isBlocked)
			return;

        // Presses do nothing during launch, flight, return and reset. A press on the owl itself
        // starts a drag and cuts short any landing swing.
        if (Input.GetMouseButtonDown(0))
        {
            if (shoot || owlFly || owlBack || reset)
            {
                return;
            }

            if (!chekTap())
            {
                return;
            }

            drag = true;
            sitDown = false;
            t = 0;

            resetBranches();

            this.mouseStart = Input.mousePosition;
        }

        if (drag)
        {
			if (MainMenu.mainMenu.owlMusic == null) {
				MainMenu.mainMenu.owlMusic = new CoreAudio();
			}
			
			MainMenu.mainMenu.owlMusic.Load (branchMusic, this.gameObject, false);
			MainMenu.mainMenu.owlMusic.AudioLoop = false;
			MainMenu.mainMenu.owlMusic.Play();

            mouseOffset = (mouseStart - Input.mousePosition) / 3.0f;
                        
            transform.position = owl_pos.transform.position;
            transform.eulerAngles = owl_pos.transform.eulerAngles;

            // Branches bend in proportion to the pull up to an offset of 50: at 30, branch1 gets
            // 10 + 3 + 1.125 = 14.125 degrees and branch3 about 16.07. Past 50 they keep the last
            // angle set.
            if (mouseOffset.y <= 50)
            {
                branch1.transform.localEulerAngles = new Vector3(0, 0, 5 * mouseOffset.y / 15.0f + 2 * mouseOffset.y / 20.0f + 1.5f * mouseOffset.y / 40.0f);
                branch2.transform.localEulerAngles = new Vector3(0, 0, 5 * mouseOffset.y / 20.0f + 2 * mouseOffset.y / 28.0f);
                branch3.transform.localEulerAngles = new Vector3(0, 0, 15 * mouseOffset.y / 28.0f);
            }

            // An offset below -30, meaning a pull upward past the start point, abandons the drag
            // into reset.
            if (mouseOffset.y < -30)
            {
                reset = true;
                drag = false;
            }

            // A pull past 70 launches without waiting for release, but shoot is set only when
            // animationGO is assigned. The offset is not capped on this path.
            if (mouseOffset.y > 70)
            {
                drag = false;
				
                feathersParticle.Play();
                feathers_taleParticle.Play();

				if (animationGO != null){
					foreach (AnimationFrames item in animationGOFrames) {
						if (item.AnimationName == "Sit"){
							item.resetAnimation();
						}
						if (item.AnimationName == "Flying"){
							item.resetAnimation();
							item.playStop = true;
						}
					}

					shoot = true;
				}
            }
        }		

        // On release, a pull over 15 launches with the offset capped at 50. A shorter pull counts
        // as a tap: it plays the tap sound and goes straight to reset with a zero offset.
        if (drag && Input.GetMouseButtonUp(0))
        {
			
            drag = false;

			if (MainMenu.mainMenu.owlMusic != null) {
				MainMenu.mainMenu.owlMusic.Stop();
			}

			if (mouseOffset.y > 15){
				if (mouseOffset.y > 50){
					mouseOffset = new Vector3(0, 50f, 0);
				}

				shoot = true;
				
				feathersParticle.Play();
				feathers_taleParticle.Play();

				if (animationGO != null){
					foreach (AnimationFrames item in animationGOFrames) {
						if (item.AnimationName == "Sit"){
							item.resetAnimation();
						}
						if (item.AnimationName == "Flying"){
							item.resetAnimation();
							item.playStop = true;
						}
					}
				}
			}
            else
            {
				if (MainMenu.mainMenu.owlMusic == null) {
					MainMenu.mainMenu.owlMusic = new CoreAudio();
				}
				
				MainMenu.mainMenu.owlMusic.Load (owlTapMusic, this.gameObject, false);
				MainMenu.mainMenu.owlMusic.AudioLoop = false;
				MainMenu.mainMenu.owlMusic.Play();

                mouseOffset = new Vector3(0, 0, 0);
                reset = true;
            }
        }
		
        if (shoot)
        {
            if (shootOwl()){
                owlFly = true;
                shoot = false;
				t = Time.time + 0.01f;
			}
        }
		
        if (owlFly)
        {
			// While waiting for t, all of Update returns, so later states are skipped this frame
			// too.
			if (Time.time < t){
				return;
			}
			t = Time.time + 0.01f;
			
            returnBranches();

            // The owl rises 0.1 local units per 0.01 s step until its local y passes mouseOffset.y
            // / 20, which is 2.5 for the capped offset of 50.
            transform.eulerAngles = new Vector3(0, 0, 0);
            transform.localPosition += new Vector3(0, 0.1f, 0);
            
            if (transform.localPosition.y > 0 + mouseOffset.y/20.0f)
            {						      
                owlFly = false;
                owlBack = true;
				
				Invoke ("playOwlBackSound", 1.3f);				
				t = Time.time + 0.005f;
            }
        }
		
        if (owlBack)
        {
			if (Time.time < t){
				return;
			}
			t = Time.time + 0.005f;
			
            returnBranches();


            // Each step covers a fixed fraction of the remaining distance, 1/155 for an offset of
            // 50. The owl therefore slows near the perch and is snapped onto it once within 0.03
            // units.
            Vector3 vO = (owl_pos.transform.position - transform.position) / (150 + mouseOffset.y / 10.0f);
            transform.localPosition += vO;
            transform.localEulerAngles = new Vector3(0, 0, 0);

            float d = Vector3.Distance(transform.position, owl_pos.transform.position);            
            if (d <= 0.03)
            {
                owlBack = false;

                resetBranches();

                transform.position = owl_pos.transform.position;
                transform.eulerAngles = owl_pos.transform.eulerAngles;
                sitDown = true;
				
				// The landing swing lasts 2.2 s.
				t = Time.time + 2.2f;
				
				if (animationGO != null){
					foreach (AnimationFrames item in animationGOFrames) {
						if (item.AnimationName == "Sitdown"){
							item.resetAnimation();
							item.playStop = true;
						}
						if (item.AnimationName == "Flying"){
							item.resetAnimation();
						}
					}
				}
            }
        }

        if (sitDown)
        {
			if (Time.time > t){
				sitDown = false;
				t = 0;
				reset = true;
			} else {							
                transform.position = owl_pos.transform.position;
                transform.eulerAngles = owl_pos.transform.eulerAngles;

				// The swing is a sine scaled by the time left, so it fades out at the deadline.
				// With 2.2 s left the angle is at most 2.2, and branch1 turns by up to 3.3
				// degrees.
				float angle = (t - Time.time) * Mathf.Sin(6 * (t - Time.time) - 0.05f);
				float a1 = 0;
				if (!isSittingStart){
					// The branches stay at 0 until the angle first goes negative, so the swing
					// starts from rest rather than mid-stroke.
					if (angle < 0 || (angle > 270 && angle < 360 && angle < (t - Time.time + Time.deltaTime) * Mathf.Sin(6 * (t - Time.time + Time.deltaTime) - 0.05f))){
						a1 = angle;
						isSittingStart = true;
					} else {
						a1 = 0;
					} 
				} else {
					a1 = angle;
				}

				branch1.transform.localEulerAngles = new Vector3(0, 0, -1.5f * a1);
				branch2.transform.localEulerAngles = new Vector3(0, 0, -1.5f * a1);
				branch3.transform.localEulerAngles = new Vector3(0, 0, -1.0f * a1);
            }
        }
		
        // Each frame moves every branch half a degree toward 0: angles below 270 are reduced, and
        // angles from 270 up are raised toward 360. An angle of 0 or above 359 counts as settled
        // and is left alone.
        if (reset)
        {
			isSittingStart = false;
			transform.position = owl_pos.transform.position;
            transform.eulerAngles = owl_pos.transform.eulerAngles;

            float a1 = branch1.transform.localEulerAngles.z;            
            if (a1 > 0 && a1 <= 359) {
                if (a1 > 0 && a1 < 270){
                    a1 = -0.5f;
                }
                else
                {
                    a1 = 0.5f;
                }
                branch1.transform.localEulerAngles += new Vector3(0, 0, a1);                
            }
            else
            {
                a1 = 0;
            }

			float a2 = branch2.transform.localEulerAngles.z;            
            if (a2 > 0 && a2 <= 359) {                
                if (a2 > 0 && a2 < 270){
                    a2 = -0.5f;
                }
                else
                {
                    a2 = 0.5f;
                }
                branch2.transform.localEulerAngles += new Vector3(0, 0, a2);    
            }
            else
            {
                a2 = 0;
            }

			float a3 = branch3.transform.localEulerAngles.z;            
            if (a3 > 0 && a3 <= 359) {
                if (a3 > 0 && a3 < 270){
                    a3 = -0.5f;
                }
                else
                {
                    a3 = 0.5f;
                }
                branch3.transform.localEulerAngles += new Vector3(0, 0, a3);                
            }
            else
            {
                a3 = 0;
            }
			
            // Only when all three branches are settled on the same frame are the feathers stopped,
            // the branches zeroed and reset cleared, which allows presses again.
            if (a1 == 0 && a2 == 0 && a3 == 0)
            {

                feathersParticle.Stop();
                feathers_taleParticle.Stop();

                resetBranches();

                reset = false;
            }
        }
    }
}

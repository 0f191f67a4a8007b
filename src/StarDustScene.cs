/*
 * Loads star points for the current book and level from two text files in the StarDust folder
 * under streaming assets, then builds a constellation under the scene object named "Box".
 * GetPointsForLevel must run first. It parses contour points and big points through addStars,
 * tracks their bounding box, recentres them, picks scaleCoef and scatters 20 random background
 * points. DrawStars then instantiates a prefab for each point, and ConnectStarsOnTheScene joins
 * consecutive contour points with cylinders, breaking where a point is flagged as a contour end.
 * GenerateRotation orients Box from Rotate's drag values or at random.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarDustScene: MonoBehaviour
{
	private const float xOffSet = 30f;
	private const float yOffSet = 50f;
	/// <summary>
	/// These shared lists are refilled on each OnEnable; levels is indexed by the stored tale_id
	/// when building file names.
	/// </summary>
	public  static  List<BookDescr> bookDescr = new List<BookDescr> ();
	public static   List<string> shortNames = new List<string>(); 
	public	static List<string> levels = new List<string> ();
	public string[] TextureNames;
	public Material[] Materials;
	
	/// <summary>
	/// One row per kept contour point; z is a random depth set during parsing.
	/// </summary>
	private float[,] pointsCoordinates; // 0 = x, 1 = y, 2 = z 
	private float[,] randomPointsCoordinates; // 0 = x, 1 = y, 2 = z 
	private float[,] bigPointCoordinates; // 0 = x, 1 = y, 2 = z 
	
	private float xMin, xMax, yMin, yMax, diffX, diffY;
	/// <summary>
	/// Parallel to pointsCoordinates; true where the token had a third slash-separated field, which
	/// ConnectStarsOnTheScene treats as the end of a contour.
	/// </summary>
	private bool[] contourFinishedAtThisPoint;
	private int numberOfStars;
	private int numberOfBigStars;
	
	GameObject Box;
	GameObject Star;
	GameObject Line;
	
	/// <summary>
	/// Divisor in coordCalculating; with near = 1 a point's x and y are multiplied by its own z.
	/// </summary>
	public float near = 1.0f;
	
	private float scaleCoef;
	
	public Camera mainCamera;
	
	public static float strFOV;
	
	public Material matForLines;
	public GKObject tutPoint;
	
	void Awake()
	{
	}
	
	void OnEnable()
	{
		// Only books not marked coming soon are added, so level index i maps to the i-th such
		// book, not the i-th enabled book.
		bookDescr = BooksManager.instance.GetEnabledBooks(false);
		levels.Clear();
		shortNames.Clear();
		foreach(BookDescr b in bookDescr){
			if(!b.isComingSoon){
				levels.Add(b.sceneName); shortNames.Add(b.sceneName);
			}
		}
	}
	
	/// <summary>
	/// Spreads x and y by z/near so deeper points sit farther out. Example: with near 1, (0.5,
	/// -0.2, 15) becomes (7.5, -3, 15).
	/// </summary>
	private Vector3 coordCalculating(Vector3 pos)
	{
		float coef;
		coef = pos.z / near;
		
		pos.x = pos.x * coef;
		pos.y = pos.y * coef;
		
		
		return pos;
	}
	
	/// <summary>
	/// Parses either the contour text "x/y,x/y/e,...:fov" or the big-point text "x/y,...". The
	/// contour pass sets the bounds and the big-point pass only widens them, so the contour text
	/// must be parsed first.
	/// </summary>
	protected void addStars(string text, bool isBigPoints)
	{

		string[] pointsAndFov;
		string[] points;
		if (!isBigPoints)
		{
			// The part after the first colon is the field of view, which ConnectStarsOnTheScene
			// later gives to the CameraDust camera.
			pointsAndFov = text.Split(':');
			strFOV = float.Parse(pointsAndFov[1]);
			points = pointsAndFov[0].Split(',');
		}
		else
		{
			points = text.Split(',');
		}	
		if(!isBigPoints)
		{
			// Rows are allocated for every token, including skipped ones, so trailing rows stay
			// zero and only the first numberOfStars rows are used.
			pointsCoordinates = new float [points.Length, 3];
			contourFinishedAtThisPoint = new bool[points.Length];
		}
		else
		{
			bigPointCoordinates = new float [points.Length, 3];
		}
		
		if(!isBigPoints)
			numberOfStars = points.Length;
		else
			numberOfBigStars = points.Length;
		
		int j = 0;
		string[] testString;
		foreach (string str  in points)
		{
			testString =  str.Split('/');
			// A one-character token is skipped. The star count drops and j does not advance, which
			// keeps the kept points packed at the front of the array.
			if(str.Length == 1)
			{
				if(!isBigPoints)
					numberOfStars--;
				else
					numberOfBigStars--;
			}
			else
			{
				// The first kept contour point seeds both bounds; after it, each point can only
				// widen them.
				if ((j == 0)&&(!isBigPoints))
				{
					xMin = float.Parse(testString[0]);
					xMax = xMin;
					
					yMin = float.Parse(testString[1]);
					yMax = yMin;
				}
				else
				{
					if (float.Parse(testString[0]) > xMax)
					{
						xMax = float.Parse(testString[0]);
					}
					
					if (float.Parse(testString[0]) < xMin)
					{
						xMin = float.Parse(testString[0]);
					}
					
					
					if (float.Parse(testString[1]) > yMax)
					{
						yMax = float.Parse(testString[1]);
					}
					
					if (float.Parse(testString[1]) < yMin)
					{
						yMin = float.Parse(testString[1]);
					}
					
				}
				
				if(!isBigPoints)
				{
					// Random.Range(int, int) excludes its maximum, so depth is in [-150, 149]/50 +
					// 15, which is about 12 to 17.98.
					pointsCoordinates[j, 2] = ((float)(Random.Range(-150, 150)) / yOffSet) 
						+ (yOffSet * 3) / 10;
					pointsCoordinates[j, 0] = float.Parse(testString[0]);
					pointsCoordinates[j, 1] = float.Parse(testString[1]);
					if(testString.Length == 3)
					{
						contourFinishedAtThisPoint[j] = true;
					}
					else
					{
						contourFinishedAtThisPoint[j] = false;
					}
				}
				else
				{
					// Big points all use a fixed depth of 14.
					bigPointCoordinates[j, 2] = 14f;
					bigPointCoordinates[j, 0] = float.Parse(testString[0]);
					bigPointCoordinates[j, 1] = float.Parse(testString[1]);
				}
				j++;
				
			}
		}
	}
	
	
	
	/// <summary>
	/// File names are levels[tale_id] + "_" + (level_id + 1). For tale 0 and level_id 0, this reads
	/// "&lt;name&gt;_1.txt" and then "&lt;name&gt;_1_2.txt". Each download is waited on with a busy
	/// loop, so the frame stalls until it finishes.
	/// </summary>
	public void GetPointsForLevel(int currentLevel ) 
	{
		try {
			
			string textPath = Application.streamingAssetsPath 
				+ "/StarDust/" + levels[BookStorePrefs.instance.GetInt ("tale_id")] +"_"+ (BookStorePrefs.instance.GetInt ("level_id") + 1) + ".txt";
			WWWwrapper wwwFile = WWWwrapper.getWrapper();
			wwwFile.Download(textPath);
			while(!wwwFile.isDone){}
			if(string.IsNullOrEmpty(wwwFile.error))
			{
				string dataAsString = wwwFile.text;
				addStars(dataAsString, false);
			}
			else
			{
				iOSBinding.instance.Log("Error: " + wwwFile.error);
			}
			
			WWWwrapper.destroyWrapper(wwwFile);
			
			textPath = Application.streamingAssetsPath 
				+ "/StarDust/" + levels[BookStorePrefs.instance.GetInt ("tale_id")] +"_"+ (BookStorePrefs.instance.GetInt ("level_id") + 1)  + "_2.txt";
			wwwFile = WWWwrapper.getWrapper();
			wwwFile.Download(textPath);
			while(!wwwFile.isDone){}
			if(string.IsNullOrEmpty(wwwFile.error))
			{
				string dataAsString = wwwFile.text;
				addStars(dataAsString, true);
			}
			else
			{
				iOSBinding.instance.Log("Error: " + wwwFile.error);
			}
			WWWwrapper.destroyWrapper(wwwFile);
			
			
		} catch (System.Exception e) {
			// After an exception is logged, the centring below still runs with whatever bounds and
			// arrays were set.
			iOSBinding.instance.Log( e.Message );
		}
		
				// diffX is the centre of the bounds in x; diffY is the y centre minus 50. Example:
				// x in [100, 300] and y in [0, 200] give diffX 200 and diffY 50.
				diffX = (xMax + xMin) / 2;
				diffY = ((yMax + yMin) / 2) - yOffSet;
		// The larger span divided by 1.2 makes that span 1.2 units after DrawStarOnScene divides
		// by it. Example: spans 200 and 150 give scaleCoef ≈ 166.7.
		if (yMax - yMin > xMax - xMin)
		{
			scaleCoef = (yMax - yMin)/ 1.2f;
		}
		else
		{
			scaleCoef = (xMax - xMin)/ 1.2f;
		}
		
		for(int i = 0; i < numberOfStars; i++)
		{
			pointsCoordinates[i, 0] = pointsCoordinates[i, 0] - diffX;
			pointsCoordinates[i, 1] = pointsCoordinates[i, 1] - diffY;
		}
		
		for(int i = 0; i < numberOfBigStars; i++)
		{
			bigPointCoordinates[i, 0] = bigPointCoordinates[i, 0] - diffX;
			bigPointCoordinates[i, 1] = bigPointCoordinates[i, 1] - diffY;
		}
		
		// Background points use float ranges: x is widened by 50 on each side, and y runs from
		// yMin to yMax + 50. Depth uses the integer range [-200, 199]/50 + 15, about 11 to 18.98.
		randomPointsCoordinates = new float[20,3];
		for (int i = 0; i < 20; i++)
		{
			randomPointsCoordinates[i,0] = Random.Range(xMin - yOffSet, xMax + yOffSet) - diffX;
			
			
			randomPointsCoordinates[i,1] = Random.Range(yMin, yMax + yOffSet) - diffY; 
			randomPointsCoordinates[i,2] = ((float)(Random.Range(-200, 200)) / yOffSet) + (yOffSet * 3) / 10;
		}
	} 
	
	public void DrawStars()
	{
		for(int i = 0; i < numberOfStars; i++)
		{
			DrawStarOnScene(pointsCoordinates[i, 0], pointsCoordinates[i, 1], pointsCoordinates[i, 2], i, "Sphere");
		}
		for(int i = 0; i < numberOfBigStars; i++)
		{
			DrawStarOnScene(bigPointCoordinates[i, 0], bigPointCoordinates[i, 1], bigPointCoordinates[i, 2], i, "Sphere2");
		}		
		for (int i = 0; i < 20; i++)
		{
			DrawStarOnScene(randomPointsCoordinates[i, 0], randomPointsCoordinates[i, 1], randomPointsCoordinates[i, 2], -1, "Sphere");
		}
	}
	
	/// <summary>
	/// Scales x and y by scaleCoef, applies coordCalculating and overwrites the spawn position. Box
	/// is looked up by name on every call and must exist.
	/// </summary>
	private void DrawStarOnScene(float posX, float posY, float posZ, int posInArray, string prefabName)
	{
		float x, y, z;
		x = posX/scaleCoef;
		y = posY/scaleCoef;
		z = posZ;
		
		
		GameObject star = GameObject.Instantiate ( Resources.Load (prefabName), new Vector3(x, y, z), Quaternion.identity) as GameObject;
		Box  = GameObject.Find ("Box");
		star.transform.position = coordCalculating(new Vector3(x,  y, z));
		
		star.transform.parent = Box.transform;
		star.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		star.layer = 17;
	}
	
	
	void setParent()
	{
		
	}
	
	public void ConnectStarsOnTheScene()
	{
		GameObject cam=GameObject.Find("CameraDust");
		// The field of view comes from the last contour file parsed.
		cam.GetComponent<Camera> ().fieldOfView = strFOV;
		
		// Each pass joins point i-1 to i. When point i ends a contour, i is bumped, which skips
		// the gap to the next contour. Example: with index 2 flagged, the lines are 0-1, 1-2, 3-4
		// and so on, and 2-3 is never drawn.
		for(int i = 1; i < numberOfStars; i++)
		{
			CreateLine(i - 1, i);
			if(contourFinishedAtThisPoint[i])
			{
				i++;
			}
		}
	}
	
	/// <summary>
	/// Both ends get the same scaling and spread as the stars, so lines meet the drawn spheres. The
	/// cylinder sits at the midpoint with its up axis along the segment, and its y scale equals the
	/// segment length.
	/// </summary>
	private void CreateLine(int posPointA, int posPointB)
	{
		Vector3 posA = new Vector3(pointsCoordinates[posPointA, 0]/scaleCoef, pointsCoordinates[posPointA, 1]/scaleCoef, pointsCoordinates[posPointA, 2]);
		Vector3 posB = new Vector3(pointsCoordinates[posPointB, 0]/scaleCoef, pointsCoordinates[posPointB, 1]/scaleCoef, pointsCoordinates[posPointB, 2]);
		
		posA = coordCalculating(posA);
		posB = coordCalculating(posB);

		Vector3 difference = posB - posA;		

		Vector3 size = new Vector3(0.03f, 
            difference.magnitude / 1f, 0.03f);
            var position = posA + difference / 2.0f;
		
		
		GameObject cylinder = GameObject.Instantiate ( Resources.Load ("Cylindr")
		                                              , position, Quaternion.identity) as GameObject;
		Box = GameObject.Find ("Box");
		cylinder.transform.parent = Box.transform;

        cylinder.transform.up = difference;
        cylinder.transform.localScale = size;
		
		// matForLines is changed in place. Difficulty 1 sets alpha 0.5 for every line that uses
		// it, and other difficulties leave the alpha as it already is.
		Color c=matForLines.color;
		if(BookStorePrefs.instance.GetInt ("difficulty") == 1)
		{
			c.a=0.5f;
		}
		
		matForLines.color=c;
		cylinder.renderer.material = matForLines;
		
		cylinder.layer = 17;
	}
	
	
	public static float rotX;
	public static float rotY;
	
	public static void GenerateRotation()
	{
		// For tale 0, levels 0 and 1, Box is reset and turned by the drag between Rotate.t1 and
		// Rotate.t2, scaled by speed * 1.4 * 0.03. The pitch is applied in local space and the yaw
		// in world space.
		if(BookStorePrefs.instance.GetInt("tale_id") == 0 
		   && (BookStorePrefs.instance.GetInt("level_id")==0 
		    || BookStorePrefs.instance.GetInt("level_id")==1))
		{
			float rot1= (Rotate.t2.x-Rotate.t1.x)*Rotate.speed*1.4f;
			float rot2=(Rotate.t2.y-Rotate.t1.y)*Rotate.speed*1.4f;
			
			GameObject.Find("Box").transform.eulerAngles = Vector3.zero;
			
			
			GameObject.Find("Box").transform.Rotate(new Vector3(-rot2 , 0, 0) * 0.03f, Space.Self);
			GameObject.Find("Box").transform.Rotate(new Vector3(0, rot1 , 0) * 0.03f, Space.World);
		}
		else
		{
			
			float randRot1, randRot2; 
			
			// Each axis gets 55 to 88 degrees with a random sign. The loop retries until both
			// signs are nonzero, and the signed pitch is stored in Rotate.rotation.
			randRot1=UnityEngine.Random.Range(55f, 88f);
			randRot2= UnityEngine.Random.Range(55f, 88f);
			
			int sing1=0, sing2=0 ;
			do{ sing1=System.Math.Sign(UnityEngine.Random.Range(-10f, 10f)); 
				sing2=System.Math.Sign(UnityEngine.Random.Range(-10f, 10f));}
			while(sing1==0 || sing2==0);
			
			GameObject.Find("Box").transform.localRotation =  
				Quaternion.Euler(randRot2*sing2, 0, 0) * Quaternion.Euler(0, 
				            randRot1*sing1, 0);
			
			Rotate.rotation=randRot2*sing2;
		}
	}
}

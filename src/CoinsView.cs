/*
 * Shows a coin count as up to five digit sprites placed under the coin object, with an optional
 * count-up animation. Setting currentCoins rebuilds the digits whenever the coin is visible or
 * active. setCoins adds a delta clamped to 0..MAX_COINS_COUNT and runs a coroutine that steps
 * currentCoins toward the target every 0.01 s, rebuilding on each step. setCoinsView loads one
 * texture per digit from coinsPath, then sizes and spaces the digits by their count. The optional
 * hover view mirrors the count when shown.
 */
using UnityEngine;
using System.Collections;

public class CoinsView : MonoBehaviour
{
	public ScreenAdaptor adaptor;
	
	public GKObject coin;
	public CoinsView hover;
	public string coinsPath;
	public float yStartPosition;
	/// <summary>
	/// X position of each newly created digit, indexed by digit count minus 1.
	/// </summary>
	public float[] coinDelimiter;
	/// <summary>
	/// Spacing per digit count, indexed by digit count minus 1; 0.4 is used when the array is too
	/// short.
	/// </summary>
	public float[] positionAdditor;
	/// <summary>
	/// Digit scale per digit count; 1.5 is used when the array is too short.
	/// </summary>
	public float[] scaleCoef;
	public bool coinPositionFixed;
	public bool showWithOpacity;
	public bool isThin;
	public bool isMenu;
	/// <summary>
	/// Must hold an entry for every digit count that can be shown.
	/// </summary>
	public float[] menuCoinPosition;
	protected int _currentCoins;
	
	public bool fixedScale;
	
	[HideInInspector]
	public int currentCoins
	{
		get
		{
			return _currentCoins;
		}
		set
		{
			if (_currentCoins == value)
			{
				return;
			}
			Singleton<iOSBinding>.instance.Log("Prev coins: "+_currentCoins);
			Singleton<iOSBinding>.instance.Log("New coins: "+value);
			_currentCoins = value;
			// When the coin is hidden and inactive, the digits are left alone and OnEnable
			// rebuilds them later.
			if (coin.opacity > 0.1f || coin.gameObject.activeInHierarchy)
			{
				setCoinsView(_currentCoins);
			}
		}
	}
	
	protected GKObject[] numbers;
	
	protected Vector3 coinInitPosition;

	protected IEnumerator setCoinsRoutine;
	/// <summary>
	/// Target of the running count, so a second setCoins adds to the target and not to the shown
	/// value. Example: shown 100, setCoins(50) targets 150; at 120, setCoins(10) targets 160 and
	/// the count resumes from 120.
	/// </summary>
	protected int setCoinsEnd;

	void Awake()
	{
		coinInitPosition = coin.transform.localPosition;
	}
	
	void OnEnable()
	{
		setCoinsView(currentCoins);
	}
	
	void OnDisable()
	{
		coin.transform.localPosition = coinInitPosition;
		// Deactivation stops the count coroutine, so the next setCoins starts from the shown value.
		setCoinsRoutine = null;
		clearCoinsView();
	}
	
	public void setHover(bool active)
	{
		if (hover != null)
		{
            CustomFunctions.SetActiveRecursively(hover.gameObject, active);
			if (active)
			{
				hover.setCoinsView(currentCoins);
			}
		}
	}
	
	public void setOpacityTo(float opacity, float time, float delay, System.Action onComplete = null)
	{
		Tween.Stop(coin);
		foreach(GKObject num in numbers)
		{
			Tween.Stop(num);
		}
		
		if (time > 0)
		{
			// onComplete is attached to every tween, so with time > 0 it runs once for the coin
			// and once for each digit.
			Tween.OpacityTo(new object[]{coin, "to", opacity, "time", time, "delay", delay, "oncomplete", new TweenCallback(()=>{if (onComplete != null) onComplete();})});	
			
			foreach(GKObject num in numbers)
			{
				if (num != null)
				{
					Tween.OpacityTo(new object[]{num, "to", opacity, "time", time, "delay", delay, "oncomplete", new TweenCallback(()=>{if (onComplete != null) onComplete();})});	
				}
			}
		}
		else
		{
			coin.opacity = opacity;
			foreach(GKObject num in numbers)
			{
				if (num != null)
				{
					num.opacity = opacity;
				}
			}
			if (onComplete != null) onComplete();
		}
	}
	
	public void stopAnimations()
	{
		Tween.Stop(coin);
		foreach(GKObject num in numbers)
		{
            if (num != null)
            {
                Tween.Stop(num);
            }
		}
	}

	public void setCoins(int count)
	{
		if (gameObject.activeInHierarchy)
		{
			int from = currentCoins;
			if (setCoinsRoutine != null)
			{
				StopCoroutine(setCoinsRoutine);
				from = setCoinsEnd;
			}
			setCoinsEnd = Mathf.Clamp(from+count, 0, UserData.MAX_COINS_COUNT);
			setCoinsRoutine = runSetCoins(currentCoins, setCoinsEnd);
			StartCoroutine(setCoinsRoutine);
		}
	}

	public void setCoinsView(float coinsCount)
	{	
		if (coinDelimiter == null || coinDelimiter.Length == 0)
		{
			// isThin overrides the spacing on every call, including any value set in the
			// Inspector.
			coinDelimiter = new float[]{0.3f, 0.3f, 0.3f, 0.3f, 0.3f};
		}
		
		if (isThin)
		{
			coinDelimiter = new float[]{0.1f, 0.1f, 0.1f, 0.1f, 0.1f};
		}
		
		clearCoinsView();
		
		if (coinsCount > UserData.MAX_COINS_COUNT)
		{
			coinsCount = UserData.MAX_COINS_COUNT;
		}
		else if (coinsCount < 0)
		{
			coinsCount = 0;	
		}
		
		coin.transform.localPosition = coinInitPosition;
		numbers = new GKObject[5];
		// coinsCount % 10 picks the lowest remaining digit, and coinsCount is divided by 10 after
		// each digit.
		int currentNum = 10;
		bool zeroValue = false;
		int rank = ranksCount(coinsCount);
		
		if (coinsCount == 0)
		{
			// Without this flag, a count of 0 would hit the coinsCount < 1 branch for every slot
			// and show no digits; with it, one "0" digit is drawn and the loop breaks.
			zeroValue = true;
		}
		
		// Slots fill from index 4 down. For 305 the digits are 5, 0 and 3, then 0.305 < 1 leaves
		// slots 1 and 0 null.
		for (int i = numbers.Length-1; i >= 0; i--)
		{
			int num = (int)(coinsCount%currentNum);
			
			if (coinsCount<1 && !zeroValue)
			{
				numbers[i] = null;
				coinsCount /= 10;
			}
			else
			{
				float deltaInterval = getRankInerval(rank);
				// Shifts the coin left by half the number's width to centre it: 3 digits at
				// spacing 0.4 move it 0.6 left.
				float coinX = coinInitPosition.x - rank*deltaInterval/2;
				if (!coinPositionFixed)
				{
					coin.transform.localPosition =  new Vector3(coinX, coin.transform.localPosition.y, coin.transform.localPosition.z);
				}
				Texture2D texture = Resources.Load(coinsPath+"/"+num) as Texture2D;
				
				if (texture != null)
				{
					numbers[i] = GameKitChild.CreateMobileDicedObject(coin.transform, num.ToString(), texture, GameKit.Anchor.CenterCenter, 1, 1, new float[]{1.0f}, new float[]{1.0f});
					numbers[i].opacity = coin.opacity;
					// Every new digit starts at the same x, then newPositions shifts all existing
					// digits right by one spacing. For 305 the ones digit moves three times, the
					// tens twice and the hundreds once, so the ones end up rightmost.
					numbers[i].transform.localPosition = new Vector3(coinDelimiter[rank-1], yStartPosition, 0);
					float itemScale = getRankScale(rank);
					if (fixedScale)
					{
						itemScale = 1.0f;
					}
					numbers[i].transform.localScale = new Vector3(itemScale,itemScale,1.0f);
					numbers[i].gameObject.layer = LayerMask.NameToLayer("GUI");
					if (showWithOpacity)
					{
						// Digits start at opacity 0 when showWithOpacity is set.
						numbers[i].opacity = 0.0f;	
					}
					numbers[i].gameObject.SetActive(coin.gameObject.activeInHierarchy);
				}
				
				coinsCount /= 10;
				newPositions(rank);
				
				if (zeroValue)
				{
					break;	
				}
			}
		}
		
		if (isMenu)
		{
			if (adaptor != null)
			{
				adaptor.ResetPosition(false);
			}
			// In menu mode the coin's x comes from menuCoinPosition after the adaptor resets its
			// position.
			coin.transform.localPosition =  new Vector3(menuCoinPosition[rank-1], coin.transform.localPosition.y, coin.transform.localPosition.z);
		}
	}
	
	protected IEnumerator runSetCoins(int start, int count)
	{
		int end = count;
		if (end < 0)
		{
			end = 0;
		}
		
		if (end > UserData.MAX_COINS_COUNT)
		{
			end = UserData.MAX_COINS_COUNT;
		}
		
		// Each step is one tenth of the distance, at least ±1: 100 to 150 takes 10 steps of 5, and
		// 100 to 103 takes 3 steps of 1.
		int step = (end-start)/10;
		
		if (step == 0)
		{
			if (start > end)
			{
				step = -1;
			}
			else
			{
				step = 1;
			}
		}
		
		currentCoins = start;	
		Singleton<iOSBinding>.instance.Log("start: "+currentCoins);
		Singleton<iOSBinding>.instance.Log("end: "+end);
		while(currentCoins != end)
		{		
			// The last step snaps to end so the count never overshoots.
			if (Mathf.Abs(end-currentCoins) > Mathf.Abs(step))
			{
				currentCoins += step;
			}
			else
			{
				currentCoins = end;
			}
			
			yield return new WaitForSeconds(0.01f);
		}
		setCoinsRoutine = null;
	}
	
	protected void clearCoinsView()
	{
		if (numbers == null)
		{
			return;
		}
		
		for (int i = 0; i < numbers.Length; i++)
		{
			if (numbers[i] != null)
			{
				
				// Deactivated first because Destroy only takes effect at the end of the frame;
				// without this the old digits would still show until then.
				CustomFunctions.SetActiveRecursively(numbers[i].gameObject, false);
				Destroy(numbers[i].gameObject);
			}
		}
	}
	
	protected int ranksCount(float coinsCount)
	{
		int ranks = 5;
		// Returns the number of digits in the integer part, with values from 0 to 9 giving 1.
		if (coinsCount > 9999)
		{
			ranks = 5;	
		}
		else if (coinsCount > 999)
		{
			ranks = 4;	
		}
		else if (coinsCount > 99)
		{
			ranks = 3;	
		}
		else if (coinsCount > 9)
		{
			ranks = 2;
		}
		else
		{
			ranks = 1;	
		}
		
		return ranks;
	}
	
	protected float getRankScale(int rank)
	{
		float scale = 1.5f;
		if (rank <= scaleCoef.Length)
		{
			scale = scaleCoef[rank-1];
		}
		
		return scale;
	}
	
	protected float getRankInerval(int rank)
	{
		float additor = 0.4f;
		if (rank <= positionAdditor.Length)
		{
			additor = positionAdditor[rank-1];
		}
		
		return additor;
	}
	
	protected void newPositions(int rank)
	{
		float additor = getRankInerval(rank);
		foreach(GKObject num in numbers)
		{
			if (num != null)
			{
				num.transform.localPosition = new Vector3(num.transform.localPosition.x + additor, yStartPosition, 0);		
			}
		}
	}
}

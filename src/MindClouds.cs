/*
 * Runs a thought-cloud effect. Show reveals the tail pieces one at a time and then fades all
 * clouds in together. DisapCloud fades one cloud out over 0.3 seconds and hides it. For the
 * rightAnswer cloud, it also fades the tail away piece by piece from last to first. Start makes
 * every tail piece fully transparent and calls SetRQ(3040) on it.
 */
using UnityEngine;

/// <summary>
/// Mind clouds.
/// </summary>
public class MindClouds : MonoBehaviour 
{
	public BookObject[] clouds;
	public GKObject[] tail;
	
	public int rightAnswer;

	public EventBase[] stopEvents;
	
	// Use this for initialization
	public void Start () 
    {
        foreach (GKObject obj in tail) 
        {
            obj.opacity = 0;
            obj.SetRQ(3040);
        }     
	}
	
	public void Show(float _delay = 0)
    {
        ShowTail();
	}

	public void DisapCloud(int _index, float _delay = 0)
	{
		if(clouds[_index] != null)
		{
			if(_index == rightAnswer)
			{
				Tween.OpacityTo(clouds[_index].gk, "to", 0, "time", 0.3f, "delay", _delay, "oncomplete", new TweenCallback(delegate() {
					DisapTail();
					clouds[_index].Hide(_delay);
				}));
			}else
			{
				Tween.OpacityTo(clouds[_index].gk, "to", 0, "time", 0.3f, "delay", _delay, "oncomplete", new TweenCallback(delegate() {
					clouds[_index].Hide(_delay);
				}));
			}
		}
	}

    public void DisapAllClouds()
    {
        int cloudsCount = clouds.Length;
        for (int i = 0; i < cloudsCount; i++)
        {
            DisapCloud(i, 0);
        }
    }

    protected void DisapTail(int _index = -1, float _delay = 0)
    {
        int tailLen = tail.Length;
        if (_index < 0)
            _index = tailLen - 1;
        // Recursion runs from the given index down to 0, and each fade's callback starts the next
        // lower piece and deactivates its own. Example: three pieces fade as 2, 1 and then 0, 0.1
        // seconds each.
        if (_index - 1 >= 0)
        {
            Tween.OpacityTo(tail[_index], "to", 0, "time", 0.1f, "delay", _delay, "oncomplete", new TweenCallback(delegate() {
                DisapTail(_index - 1);
                tail[_index].gameObject.SetActive(false);
            }));
        }
        else if (_index == 0)
        {
            Tween.OpacityTo(tail[_index], "to", 0, "time", 0.1f, "delay", _delay, "oncomplete", new TweenCallback(delegate() {
                tail[_index].gameObject.SetActive(false);
            }));
        }
    }

    protected void ShowTail(int _index = 0)
    {
        Singleton<iOSBinding>.instance.Log("Show Tails");
        int tailLen = tail.Length;
        // Requires a non-empty tail. Each piece is activated at scale one and faded in over 0.1
        // seconds, and the last one's callback shows the clouds.
        tail[_index].gameObject.SetActive(true);
        tail[_index].gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        if (_index == tailLen - 1)
        {
            Tween.OpacityTo(tail[_index], "to", 1, "time", 0.1f, "oncomplete", new TweenCallback(delegate()
            {
                ShowClouds(0f);
            }));
        }else
        {
            Tween.OpacityTo(tail[_index], "to", 1, "time", 0.1f, "oncomplete", new TweenCallback(delegate()
            {
                ShowTail(_index+1);
            }));
        }
    }
	
	protected void ShowClouds(float _delay)
	{
        foreach (BookObject cloud in clouds)
            cloud.Show(_delay, BookObject.AppearType.opacity, 0.3f);
            
	}
}

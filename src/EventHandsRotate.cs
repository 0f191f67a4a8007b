/*
 * While playing, a coroutine adds the sine of five times the elapsed seconds, in degrees, to bo's
 * z angle about every 8 ms, which rocks it. Stop resets bo's rotation to zero and ends the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class EventHandsRotate : EventBase
{
    float startTime;
    public GameObject bo;

    protected override void OnPlay()
    {
        base.OnPlay();
        startTime = Time.time;
        time = -1;
        StartCoroutine("Run");
    }
    private IEnumerator Run()
    {
        while (true)
        {
            bo.transform.localEulerAngles = new Vector3(bo.transform.localEulerAngles.x, bo.transform.localEulerAngles.y, bo.transform.localEulerAngles.z + Mathf.Sin(5 * (Time.time - startTime)));
            yield return new WaitForSeconds(0.008f);
        }
    }
    public override void Stop(bool pageClosing = false)
    {
        base.Stop(pageClosing:false);
        bo.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        StopCoroutine("Run");
    }
}

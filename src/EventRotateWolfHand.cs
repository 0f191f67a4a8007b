/*
 * Play records the start time, then a coroutine swings bo's z angle every 10 ms by eight times a
 * sine of elapsed time plus index times 60. Stopping restores (-90, 0, 0).
 */
using UnityEngine;
using System.Collections;

public class EventRotateWolfHand : EventBase {
	public BookObject bo;
	float startTime;
    public int index = 1;
    float inTime;

	public override void Play() {
		startTime = Time.time;
		base.Play ();
		StartCoroutine("Run");
	}
	protected override void OnStop() {
		StopCoroutine("Run");
		bo.transform.eulerAngles = new Vector3(-90, 0, 0);
	}
	private IEnumerator Run() {
		while (true) {
			bo.transform.eulerAngles = new Vector3(bo.transform.rotation.x - 90, bo.transform.rotation.y, Mathf.Sin (5 * (Time.time - startTime)) * 8 + transform.rotation.z + (index * 60));
			yield return new WaitForSeconds (0.01f);
		}
	}
}

/*
 * Runs an action on a new thread at construction; WaitForComplete yields each frame until it
 * finishes.
 */
using System;
using System.Collections;
using System.Threading;

public class ThreadedAction
{
	private bool _isDone;

	public ThreadedAction(Action action)
	{
		Thread t = new Thread(()=>{
			if(action != null) action();
			_isDone = true;
		});
		t.Start();
	}

	public IEnumerator WaitForComplete()
	{
		while (!_isDone){
			yield return null;
		}
	}
}

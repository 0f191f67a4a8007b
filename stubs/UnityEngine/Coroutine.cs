// Stand-in for Unity's coroutine machinery (UnityEngine): YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, AsyncOperation; resumed by Player's frame loop on simulated time.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float progressValue;
		bool allow = true;

		public bool isDone { get { return done; } }
		public float progress { get { return progressValue; } }

		public bool allowSceneActivation
		{
			get { return allow; }
			set { allow = value; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		object waitingFor;
		double resumeTime;
		int resumeFrame;
		int endOfFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		// Called by the frame loop: resumes the routine when what it waits for is over.
		internal void Poll(bool atEndOfFrame)
		{
			if (done || waitingFor is Coroutine)
				return;
			if (atEndOfFrame)
			{
				if (endOfFrame >= 0 && endOfFrame <= Time.frameCount)
					Advance();
				return;
			}
			if (endOfFrame >= 0)
				return;
			if (waitingFor is WWW)
			{
				if (((WWW)waitingFor).isDone)
					Advance();
				return;
			}
			if (waitingFor is AsyncOperation)
			{
				if (((AsyncOperation)waitingFor).isDone)
					Advance();
				return;
			}
			if (Time.frameCount >= resumeFrame && Player.timeNow >= resumeTime - 1e-5)
				Advance();
		}

		internal void Advance()
		{
			waitingFor = null;
			endOfFrame = -1;
			resumeTime = 0;
			if (done)
				return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (done)
				return;
			if (!more)
			{
				done = true;
				Player.CoroutineFinished(this);
				return;
			}
			object y = routine.Current;
			resumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds)
				resumeTime = Player.timeNow + ((WaitForSeconds)y).seconds;
			else if (y is WaitForEndOfFrame)
				endOfFrame = Player.inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			else if (y is Coroutine)
			{
				if (!((Coroutine)y).done)
					waitingFor = y;
			}
			else if (y is IEnumerator)
			{
				Coroutine inner = Player.StartCoroutine(owner, (IEnumerator)y, null);
				if (inner != null && !inner.done)
					waitingFor = inner;
			}
			else if (y is WWW || y is AsyncOperation)
				waitingFor = y;
		}

		internal bool IsWaitingFor(Coroutine other)
		{
			return waitingFor == other;
		}
	}
}

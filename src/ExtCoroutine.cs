using System.Collections;
using Dravetor.Patterns;
using UnityEngine;

/// <summary>
/// A coroutine that runs on the CoroutineManager, apart from the object that starts it, and can be
/// stopped from outside with Abort.
/// </summary>
public class ExtCoroutine
{
	private readonly IEnumerator routine;
	private Coroutine running;

	public ExtCoroutine(IEnumerator routine)
	{
		this.routine = routine;
	}

	public void Start()
	{
		running = CoroutineManager.Instance.BeginCoroutine(routine);
	}

	public void Abort()
	{
		if (running != null)
		{
			CoroutineManager.Instance.StopCorountine(running);
			running = null;
		}
	}
}

using System;
using System.Collections;

/// <summary>
/// One step of a loading sequence, run by yielding Execute inside a coroutine. The step reports
/// how it ended through Fatal or Retry; Execute clears that report first, so a step can run again.
/// </summary>
public class LoadingStep
{
	private readonly Action<LoadingStep> syncStep;
	private readonly Func<LoadingStep, IEnumerator> asyncStep;

	public bool wasFatalError { get; private set; }
	public bool wasRetryError { get; private set; }
	public object ErrorDetails { get; private set; }

	/// <summary>
	/// Set by a retrying step whose wait should not count against the caller's time budget.
	/// </summary>
	public bool ResetTimer { get; set; }

	private LoadingStep(Action<LoadingStep> syncStep, Func<LoadingStep, IEnumerator> asyncStep)
	{
		this.syncStep = syncStep;
		this.asyncStep = asyncStep;
	}

	public static LoadingStep Sync(Action<LoadingStep> step)
	{
		return new LoadingStep(step, null);
	}

	public static LoadingStep Async(Func<LoadingStep, IEnumerator> step)
	{
		return new LoadingStep(null, step);
	}

	public IEnumerator Execute()
	{
		wasFatalError = false;
		wasRetryError = false;
		ErrorDetails = null;
		ResetTimer = false;
		if (syncStep != null)
		{
			syncStep(this);
		}
		else
		{
			yield return asyncStep(this);
		}
	}

	public void Fatal(string details)
	{
		wasFatalError = true;
		ErrorDetails = details;
	}

	public void Retry(string details)
	{
		wasRetryError = true;
		ErrorDetails = details;
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Zeus.UI
{
	[LocalizationRequired]
	public abstract class ScreenBase : MonoBehaviour
	{
		public UIState state;
		protected bool otherObjections;
		protected bool animatingOut;

		private bool exitAnimationFinished;

		/// <summary>
		/// Starts true so screens without an exit animation can leave at once.
		/// </summary>
		private bool readyToExit = true;
		public bool ReadyToExit 
		{ 
			get { return readyToExit; }
			protected set { readyToExit = value; }
		}

		/// <summary>
		///		Initializes the screen and uses the provided state manager as its
		/// shared state.  Sets down anything that independent of player state.
		/// </summary>
		/// <param name="uiState"> UIState object that contains all shared state.</param>
		public virtual void SetupScreen(UIState uiState)
		{
			this.state = uiState;
		}

		/// <summary>
		///		Receives the update events triggered by all changes to the UIState.
		///	Queries the UIState to determine if the change, or more importantly the
		/// game state, is relevant to the screen.
		/// </summary>
		protected virtual void StateChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		public virtual void RequestProfileUpdate(Profile p)
		{
		}

		/// <summary>
		///		Initializes the screen for the current user state and function
		/// and will make it visible.  Adds itself as a listener for the UI State and
		/// will start getting stateChanged events.
		/// </summary>
		public virtual void StartScreen()
		{
			this.state.PropertyChanged += this.StateChanged;
			this.gameObject.SetActive(true);
		}

		/// <summary>
		///		Removes itself as a listener to the UI State and will stop getting
		/// stateChanged events.
		/// </summary>
		public virtual void StopScreen()
		{
			var animator = this.GetComponent<Animator>();

			// Only screens whose Animator declares an "Exit" parameter wait for an exit animation;
			// others stay ready to exit immediately.
			if (animator != null && animator.parameters.Any(p => p.name == "Exit"))
			{
				ReadyToExit = false;
				animatingOut = true;
				exitAnimationFinished = false;
				animator.SetTrigger("Exit");
				StartCoroutine(WaitForExitAnimation());
			}

			// Unsubscribes even while the exit animation is still running, so the closing screen
			// no longer sees state changes.
			this.state.PropertyChanged -= this.StateChanged;
		}

		public void ExitAnimationFinished()
		{
			exitAnimationFinished = true;
		}

		private IEnumerator WaitForExitAnimation()
		{
			var animator = GetComponent<Animator>();
			var state = animator.GetCurrentAnimatorClipInfo(0);
			var exitedTimeSet = false;
			var exitedTime = DateTime.MinValue;
			while (!exitAnimationFinished)
			{
				// The timer starts once, on the first frame where the clip is unchanged or the
				// loop fraction is below 0.99; the branches are exclusive, so the timeout is only
				// checked on later frames.
				if (!exitedTimeSet && (state.GetHashCode() == animator.GetCurrentAnimatorClipInfo(0).GetHashCode()
					|| animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f < .99f))
				{
					exitedTime = DateTime.Now;
					exitedTimeSet = true;
				}
				else if (exitedTimeSet)
				{
					var timeLapsed = DateTime.Now - exitedTime;
					// Fallback: after 2000 ms the exit counts as finished even if
					// ExitAnimationFinished is never called.
					if (timeLapsed.TotalMilliseconds > 2000)
					{
						ExitAnimationFinished();
					}
				}

				yield return new WaitForEndOfFrame();
			}

			animatingOut = false;
			// A subclass can keep the screen from exiting after the animation by setting
			// otherObjections.
			if (!otherObjections)
			{
				ReadyToExit = true;
			}
		}
	}
}

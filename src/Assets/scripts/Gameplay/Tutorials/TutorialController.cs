/*
 * RequestTutorial either drops a request, queues it, or starts it. StartTutorial makes the view
 * and wires its dismiss button to OnStepDismissed, which moves one step per press until
 * CompleteTutorial. The current tutorial, request, params, step range and repeat flag are set
 * together in StartTutorial and cleared together in EndCurrentTutorial, so a non-null
 * _currentTutorial means one is on screen. Initialise must run before any request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tutorials
{
	// Shows the requested tutorials one at a time, step by step, in a TutorialView made on the tutorial canvas.
	// A tutorial requested while another is shown waits its turn. A tutorial seen once is remembered
	// (PersistanceKey.TUTORIALS_SEEN) and not shown again unless it is repeatable or forced.
	public class TutorialController : MonoBehaviour
	{
		[SerializeField] private TutorialView _tutorialViewPrefab;

		private TutorialCollection _tutorials;
		private Canvas _tutorialCanvas;
		private Action<Tutorial> _onTutorialStarted;
		private Action<Tutorial> _onTutorialProgressed;

		private List<string> _completedTutorials = new List<string>();
		private readonly List<TutorialRequest> _pendingRequests = new List<TutorialRequest>();

		private TutorialView _tutorialView;
		private Tutorial _currentTutorial;
		private TutorialRequest _currentRequest;
		private object[] _currentParams;
		private int _currentStepIndex;
		private int _lastStepIndex;
		private bool _currentIsRepeat;

		private IEnumerator _repeatRoutine;

		public static bool HasCompletedTutorial(string tutorialName)
		{
			// Reads the persisted comma-separated list, not the in-memory one, so it needs no
			// instance; empty entries are dropped.
			string[] seenTutorials = PersistanceSystem.GetValueFor(PersistanceKey.TUTORIALS_SEEN).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			return Array.IndexOf(seenTutorials, tutorialName) >= 0;
		}

		public void Initialise(TutorialCollection tutorials, Canvas tutorialCanvas, Action<Tutorial> onTutorialStarted, Action<Tutorial> onTutorialProgressed)
		{
			_tutorials = tutorials;
			_tutorialCanvas = tutorialCanvas;
			_onTutorialStarted = onTutorialStarted;
			_onTutorialProgressed = onTutorialProgressed;
		}

		public void SetCompletedTutorials(List<string> completedTutorials)
		{
			// Replaces the in-memory list without persisting it, dropping empty names and
			// duplicates.
			_completedTutorials = new List<string>();
			for (int i = 0; i < completedTutorials.Count; i++)
			{
				if (!string.IsNullOrEmpty(completedTutorials[i]) && !_completedTutorials.Contains(completedTutorials[i]))
				{
					_completedTutorials.Add(completedTutorials[i]);
				}
			}
		}

		public void RequestTutorial(TutorialRequest request, bool isRepeat, bool forceShow)
		{
			Tutorial tutorial = _tutorials.GetTutorial(request.TutorialID);
			// An unknown name still calls the requester back, so code waiting on it carries on.
			if (tutorial == null)
			{
				Debug.LogWarning("[TutorialController] No tutorial named " + request.TutorialID + ", skipped");
				request.Complete();
				return;
			}

			// Queued requests come back through here with forceShow true, so they show even if
			// seen while they waited.
			if (!isRepeat && !forceShow && !tutorial.IsRepeatable && _completedTutorials.Contains(tutorial.Name))
			{
				Debug.Log("[TutorialController] " + tutorial.Name + " already seen");
				request.Complete();
				return;
			}

			// Only one request per tutorial ID waits. A second non-repeat request for the shown or
			// a queued tutorial is completed at once, and a repeat arriving now is neither queued
			// nor called back.
			if (_currentTutorial != null)
			{
				// A repeat waits for its next turn; a new request waits for the shown tutorial to end
				if (!isRepeat && _currentRequest.TutorialID != request.TutorialID && !IsPending(request.TutorialID))
				{
					_pendingRequests.Add(request);
				}
				else if (!isRepeat)
				{
					request.Complete();
				}
				return;
			}

			StartTutorial(tutorial, request, isRepeat);
		}

		// Drops the tutorials waiting their turn and the one shown
		public void ClearActiveTutorials()
		{
			// Queued requesters are never called back, the shown tutorial still counts as seen,
			// and a repeat coroutine keeps running.
			_pendingRequests.Clear();
			if (_currentTutorial != null)
			{
				EndCurrentTutorial();
			}
		}

		// Ends the tutorial shown at once, without calling its requester back, and lets the next one waiting show
		public void ForceEndTutorial()
		{
			if (_currentTutorial != null)
			{
				EndCurrentTutorial();
				ShowNextPendingTutorial();
			}
		}

		// The tutorial that repeats on player wait repeats no more; a repeat on screen ends
		public void StopTutorialRepeating()
		{
			if (_repeatRoutine != null)
			{
				StopCoroutine(_repeatRoutine);
				_repeatRoutine = null;
			}

			// Only a repeat on screen ends here; a first showing plays on, but StopRepeating keeps
			// CompleteTutorial from scheduling it again.
			if (_currentRequest != null && _currentRequest.RepeatOnPlayerWait)
			{
				_currentRequest.StopRepeating();
				if (_currentIsRepeat)
				{
					EndCurrentTutorial();
					ShowNextPendingTutorial();
				}
			}
		}

		private bool IsPending(string tutorialID)
		{
			for (int i = 0; i < _pendingRequests.Count; i++)
			{
				if (_pendingRequests[i].TutorialID == tutorialID)
				{
					return true;
				}
			}
			return false;
		}

		private void StartTutorial(Tutorial tutorial, TutorialRequest request, bool isRepeat)
		{
			_currentTutorial = tutorial;
			_currentRequest = request;
			_currentIsRepeat = isRepeat;
			_currentParams = request.GetParams();

			_lastStepIndex = tutorial.StepCount - 1;
			_currentStepIndex = 0;
			// Steps [required, required, optional] give index 1 as both first and last step, so
			// only that step shows.
			if (isRepeat && request.RepeatLastStepOnly)
			{
				_currentStepIndex = tutorial.GetLastRequiredStepIndex();
				_lastStepIndex = _currentStepIndex;
			}

			Debug.Log("[TutorialController] Start " + tutorial.Name + (isRepeat ? " (repeat)" : ""));

			_tutorialView = Instantiate(_tutorialViewPrefab, _tutorialCanvas.transform, false);
			_tutorialView.OnDismissPressed = OnStepDismissed;

			// The started callback fires on first showings only, not on repeats.
			if (!isRepeat && _onTutorialStarted != null)
			{
				_onTutorialStarted(tutorial);
			}

			ShowCurrentStep(true);
		}

		private void ShowCurrentStep(bool fadeIn)
		{
			_tutorialView.ShowTutorialStep(_currentTutorial.GetStep(_currentStepIndex), fadeIn, _currentParams, _currentIsRepeat, _currentRequest.RepeatLastStepOnly);
		}

		private void OnStepDismissed()
		{
			if (_currentTutorial == null)
			{
				return;
			}

			// Progress is reported on every press, the last one included, before the step moves
			// on.
			if (_onTutorialProgressed != null)
			{
				_onTutorialProgressed(_currentTutorial);
			}

			// With three steps, presses at indices 0 and 1 advance and the press at 2 completes.
			if (_currentStepIndex < _lastStepIndex)
			{
				_currentStepIndex++;
				ShowCurrentStep(false);
			}
			else
			{
				CompleteTutorial();
			}
		}

		private void CompleteTutorial()
		{
			// Kept because EndCurrentTutorial clears _currentRequest.
			TutorialRequest request = _currentRequest;
			Debug.Log("[TutorialController] Completed " + _currentTutorial.Name);

			EndCurrentTutorial();

			if (request.RepeatOnPlayerWait)
			{
				// One tutorial repeats at a time: the last one completed. It keeps repeating over other screens and
				// tutorials (waiting while another is shown) until EndCurrentRepeatingTutorialEvent
				if (_repeatRoutine != null)
				{
					StopCoroutine(_repeatRoutine);
				}
				_repeatRoutine = RepeatAfterPlayerWait(request);
				StartCoroutine(_repeatRoutine);
			}

			// The requester is called back before the queue drains, so a tutorial it requests now
			// starts ahead of those waiting.
			request.Complete();
			ShowNextPendingTutorial();
		}

		private void EndCurrentTutorial()
		{
			// A tutorial cut short by ForceEndTutorial or ClearActiveTutorials still counts as
			// seen.
			MarkTutorialSeen(_currentTutorial.Name);

			if (_tutorialView != null)
			{
				// Unhooked first so a late press can't reach OnStepDismissed.
				_tutorialView.OnDismissPressed = null;
				_tutorialView.Hide();
			}
			_tutorialView = null;

			_currentTutorial = null;
			_currentRequest = null;
			_currentParams = null;
			_currentIsRepeat = false;
		}

		private void MarkTutorialSeen(string tutorialName)
		{
			if (!_completedTutorials.Contains(tutorialName))
			{
				_completedTutorials.Add(tutorialName);
				PersistanceSystem.PersistData(PersistanceKey.TUTORIALS_SEEN, _completedTutorials.ToArray(), ",");
			}
		}

		private void ShowNextPendingTutorial()
		{
			// Each queued request either starts, ending the loop, or names an unknown tutorial and
			// is completed and dropped.
			while (_currentTutorial == null && _pendingRequests.Count > 0)
			{
				TutorialRequest request = _pendingRequests[0];
				_pendingRequests.RemoveAt(0);
				RequestTutorial(request, false, true);
			}
		}

		private IEnumerator RepeatAfterPlayerWait(TutorialRequest request)
		{
			while (request.RepeatOnPlayerWait)
			{
				yield return new WaitForSeconds(request.RepeatWaitDelay);

				// While another tutorial is shown, the routine waits a further RepeatWaitDelay
				// instead of queueing.
				if (_currentTutorial == null && request.RepeatOnPlayerWait)
				{
					// Cleared because this routine ends here; when the repeat completes,
					// CompleteTutorial starts a new one, so the cycle goes on until StopRepeating.
					_repeatRoutine = null;
					RequestTutorial(request, true, true);
					yield break;
				}
			}
			_repeatRoutine = null;
		}
	}
}

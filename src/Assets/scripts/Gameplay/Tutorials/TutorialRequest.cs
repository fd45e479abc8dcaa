/*
 * One ask to show a tutorial: its ID, how its formatting params are made, the requester's callback
 * and whether and how it repeats once completed. The controller keeps it while it is queued or
 * shown and reads its repeat settings.
 */
using System;

namespace Tutorials
{
	public class TutorialRequest
	{
		private readonly TutorialParamsGenerator _tutorialParams;
		private Action _onTutorialCompleted;

		public string TutorialID { get; private set; }
		public bool RepeatOnPlayerWait { get; private set; }
		public float RepeatWaitDelay { get; private set; }
		public bool RepeatLastStepOnly { get; private set; }

		public TutorialRequest(string tutorialID, TutorialParamsGenerator tutorialParams, Action onTutorialCompleted, bool repeatOnPlayerWait, float repeatWaitDelay, bool repeatLastStepOnly)
		{
			TutorialID = tutorialID;
			_tutorialParams = tutorialParams;
			_onTutorialCompleted = onTutorialCompleted;
			RepeatOnPlayerWait = repeatOnPlayerWait;
			RepeatWaitDelay = repeatWaitDelay;
			RepeatLastStepOnly = repeatLastStepOnly;
		}

		// The values the step texts, sounds and target names are formatted with, asked for each time the tutorial is shown
		public object[] GetParams()
		{
			if (_tutorialParams != null)
			{
				object[] tutorialParams = _tutorialParams();
				if (tutorialParams != null)
				{
					return tutorialParams;
				}
			}
			// An empty array rather than null, so the step formatting never gets null.
			return new object[0];
		}

		public void StopRepeating()
		{
			RepeatOnPlayerWait = false;
		}

		// Calls the requester back, once
		public void Complete()
		{
			if (_onTutorialCompleted != null)
			{
				// Cleared before the call, so a Complete reached again from inside the callback
				// does nothing.
				Action onTutorialCompleted = _onTutorialCompleted;
				_onTutorialCompleted = null;
				onTutorialCompleted();
			}
		}
	}
}

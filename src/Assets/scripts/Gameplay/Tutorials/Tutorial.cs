using System.Collections.Generic;

namespace Tutorials
{
	public class Tutorial
	{
		private readonly List<TutorialStep> _steps;

		public string Name { get; private set; }
		// A repeatable tutorial is shown each time it is requested, not only until it has been seen
		public bool IsRepeatable { get; private set; }
		public int StepCount { get { return _steps.Count; } }

		public Tutorial(string name, bool isRepeatable, List<TutorialStep> steps)
		{
			Name = name;
			IsRepeatable = isRepeatable;
			_steps = steps;
		}

		public TutorialStep GetStep(int index)
		{
			return _steps[index];
		}

		public int GetLastRequiredStepIndex()
		{
			for (int i = _steps.Count - 1; i >= 0; i--)
			{
				if (!_steps[i].IsOptional)
				{
					return i;
				}
			}
			return _steps.Count - 1;
		}
	}
}

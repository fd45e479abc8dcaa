/*
 * Tutorials keyed by name for the controller to look up; a null or unknown name gives null.
 */
using System.Collections.Generic;

namespace Tutorials
{
	public class TutorialCollection
	{
		private readonly Dictionary<string, Tutorial> _tutorials = new Dictionary<string, Tutorial>();

		public int Count { get { return _tutorials.Count; } }

		public void AddTutorial(Tutorial tutorial)
		{
			// A second tutorial with the same name replaces the first.
			_tutorials[tutorial.Name] = tutorial;
		}

		public Tutorial GetTutorial(string tutorialName)
		{
			Tutorial tutorial;
			if (tutorialName != null && _tutorials.TryGetValue(tutorialName, out tutorial))
			{
				return tutorial;
			}
			return null;
		}
	}
}

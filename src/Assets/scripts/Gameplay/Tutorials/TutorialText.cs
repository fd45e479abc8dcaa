using UnityEngine;

namespace Tutorials
{
	// The message of a tutorial step: its localization key and where the message box sits on screen (anchors, in viewport units)
	public class TutorialText
	{
		public string MessageKey { get; private set; }
		public Rect PositionRect { get; private set; }

		public TutorialText(string messageKey, Rect positionRect)
		{
			MessageKey = messageKey;
			PositionRect = positionRect;
		}
	}
}

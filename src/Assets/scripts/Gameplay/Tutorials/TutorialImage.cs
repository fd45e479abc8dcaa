using UnityEngine;

namespace Tutorials
{
	// An image shown by a tutorial step: where it sits on screen (anchors, in viewport units), its rotation,
	// and the direction it slides in from (zero: it scales in instead)
	public class TutorialImage
	{
		public Rect PositionRect { get; private set; }
		public float Rotation { get; private set; }
		public Vector2 TransitionVector { get; private set; }

		public TutorialImage(Rect positionRect, float rotation, Vector2 transitionVector)
		{
			PositionRect = positionRect;
			Rotation = rotation;
			TransitionVector = transitionVector;
		}
	}
}

/*
 * The read-only content of one tutorial step, built by TutorialParser and read through its
 * getters. Each Has property is derived from whether the matching field was given.
 */
namespace Tutorials
{
	public class TutorialStep
	{
		private readonly string _highlightTarget;
		private readonly TutorialImage _image;
		private readonly TutorialImage _customImage;
		private readonly TutorialText _text;
		private readonly string _sound;
		private readonly string _animatedTargetName;
		private readonly float _autoProgressTime;

		public bool HasGAFAnimation { get; private set; }
		public bool IsInterruptable { get; private set; }
		public bool ForceSubtitlesShow { get; private set; }
		// An optional step is left out when the tutorial repeats its last step only
		public bool IsOptional { get; private set; }

		/// <summary>
		/// Only a step that names a highlight target dims the screen; an empty name counts as none.
		/// </summary>
		public bool IsScreenDimmed { get { return !string.IsNullOrEmpty(_highlightTarget); } }
		public bool HasAnImage { get { return _image != null; } }
		public bool HasCustomImage { get { return _customImage != null; } }
		public bool HasText { get { return _text != null; } }
		/// <summary>
		/// An empty sound string counts as no sound, though GetSound still returns it.
		/// </summary>
		public bool HasSound { get { return !string.IsNullOrEmpty(_sound); } }
		public bool HasAnimatedTarget { get { return !string.IsNullOrEmpty(_animatedTargetName); } }
		/// <summary>
		/// A duration of 4.0 gives timed progression; 0, which a missing duration parses to, or a
		/// negative value gives none.
		/// </summary>
		public bool HasTimedProgression { get { return _autoProgressTime > 0.0f; } }

		public TutorialStep(string highlightTarget, TutorialImage image, TutorialImage customImage, TutorialText text, string sound,
			bool hasGAFAnimation, string animatedTargetName, float autoProgressTime, bool isInterruptable, bool forceSubtitlesShow, bool isOptional)
		{
			_highlightTarget = highlightTarget;
			_image = image;
			_customImage = customImage;
			_text = text;
			_sound = sound;
			HasGAFAnimation = hasGAFAnimation;
			_animatedTargetName = animatedTargetName;
			_autoProgressTime = autoProgressTime;
			IsInterruptable = isInterruptable;
			ForceSubtitlesShow = forceSubtitlesShow;
			// Read by Tutorial.GetLastRequiredStepIndex, which picks the last step without this
			// flag.
			IsOptional = isOptional;
		}

		public string GetHighlightTarget()
		{
			return _highlightTarget;
		}

		public TutorialImage GetImage()
		{
			return _image;
		}

		public TutorialImage GetCustomImage()
		{
			return _customImage;
		}

		public TutorialText GetText()
		{
			return _text;
		}

		// "bundle#clip", formatted with the tutorial's params
		public string GetSound()
		{
			return _sound;
		}

		public string GetAnimatedTargetName()
		{
			return _animatedTargetName;
		}

		public float GetAutoProgressTime()
		{
			return _autoProgressTime;
		}
	}
}

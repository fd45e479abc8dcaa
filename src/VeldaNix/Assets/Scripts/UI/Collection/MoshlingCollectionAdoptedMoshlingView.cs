/*
 * Collection cell for an adopted moshling. Setup always shows and enlarges the thumbnail, and
 * turns it into a half-transparent black silhouette unless the moshling is shown as obtained, in
 * which case it may mark the favourite. The unlock animation hides the code location image,
 * restores full colour when the animator reports completion, then runs the caller's callback. The
 * more-info button raises its requests through the shared EventManager.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class MoshlingCollectionAdoptedMoshlingView : MoshlingCollectionAbstractView
{
    [SerializeField]
    protected Image _codeLocationImage;

    public const float MOSHLING_SCALE = 1.2f;

	public override void Setup(MoshlingModel model, bool showObtained, MoshlingCollectionSetView setView, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlyViews, MonstarModel monstarModel)
    {
        // The moshling with ID 10000 is always drawn as obtained, whatever the caller passed.
        if (model.moshlingInfo.moshlingID == 10000)
        {
            showObtained = true;
        }

        base.Setup(model, showObtained, setView, moshlingsThumbnails, moshlingLibrary, isFriendlyViews, monstarModel);

        _moshlingTarget.gameObject.SetActive(true);
        // Every adopted moshling gets this scale, with z kept at 1.
        _moshlingTarget.transform.localScale = new Vector3(MOSHLING_SCALE, MOSHLING_SCALE, 1f);

        if (!showObtained)
		{
            _moshlingTarget.color = new Color(0f, 0f, 0f, 0.5f);
        }
		else
		{
			if (_moshlingModel.moshlingInfo.moshlingID == moshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID)
			{
				_favouriteImage.gameObject.SetActive(true);
			}
		}
	}

    public override void PlayUnlockAnimation(AnimationEventReciever.AnimationEventHandler onComplete)
    {
        _codeLocationImage.gameObject.SetActive(false);

        // The caller's onComplete is wrapped so the colour is reset before the callback runs.
        base.PlayUnlockAnimation(new AnimationEventReciever.AnimationEventHandler(AdoptedMoshlingHatched));

        void AdoptedMoshlingHatched()
        {
            // Handles only the immediate colour change once the moshling is obtained
            _moshlingTarget.color = Color.white;
            onComplete();
        }
    }

    protected override void SetupListeners()
	{
		_moreInfoButton.onClick.AddListener(ShowMoreInfo);
	}

	private void ShowMoreInfo()
	{
		Color setColour = _setView.GetSetColour();

		// Looping sound effects are stopped before the info panel is requested. The true argument
		// is the only difference from the regular view's request.
		Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ShowMoshlingInfoEvent(_moshlingModel, _hatched, setColour, true, _isFriendlyViews, _monstarModel));
	}
}

/*
 * Collection cell for a regular moshling. Setup draws an unobtained moshling as a shadowless
 * half-transparent black silhouette and marks the favourite when shown as obtained. It also
 * enlarges custom moshlings and shows a count badge for duplicates. The unlock animation hides the
 * code location image and, once the animator reports completion, restores colour and shadow before
 * calling the caller's callback.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class MoshlingCollectionMoshlingView : MoshlingCollectionAbstractView
{
	[SerializeField]
	private Image _shadow;
	[SerializeField]
	protected Image _codeLocationImage;
	[SerializeField]
	protected Image _counter;
	[SerializeField]
	protected Text _counterLabel;
	public const float CUSTOM_MOSHLING_SCALE = 1.2f;

	public override void Setup(MoshlingModel model, bool showObtained, MoshlingCollectionSetView setView, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlyViews, MonstarModel monstarModel)
    {
        base.Setup(model, showObtained, setView, moshlingsThumbnails, moshlingLibrary, isFriendlyViews, monstarModel);

        // An unobtained moshling loses its shadow and becomes a black silhouette at half alpha;
        // MoshlingHatched restores both.
        if (!showObtained)
		{
            _shadow.enabled = false;
            _moshlingTarget.color = new Color(0f, 0f, 0f, 0.5f);
        }
		else
		{
			if (_moshlingModel.moshlingInfo.moshlingID == moshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID)
			{
				_favouriteImage.gameObject.SetActive(true);
			}
		}

		// Only filenames starting with "custom" are scaled up; others keep their existing scale.
		if (model.moshlingInfo.filename.StartsWith("custom"))
		{
			_moshlingTarget.transform.localScale = new Vector3(CUSTOM_MOSHLING_SCALE, CUSTOM_MOSHLING_SCALE, 1f);
		}

		int moshlingCount = moshlingLibrary.GetMoshlingCount(model.moshlingInfo.moshlingID);
		// The counter appears only for duplicates: a count of 3 shows "3", while 0 or 1 hides it.
		if (moshlingCount > 1)
		{
			_counter.gameObject.SetActive(true);
            _counterLabel.text = moshlingCount.ToString();
		}
		else
		{
			_counter.gameObject.SetActive(false);
		}
	}

    public override void PlayUnlockAnimation(AnimationEventReciever.AnimationEventHandler onComplete)
    {
        _codeLocationImage.gameObject.SetActive(false);

        base.PlayUnlockAnimation(new AnimationEventReciever.AnimationEventHandler(MoshlingHatched));

        // Runs when the animator raises "complete"; turning the shadow back on undoes what Setup
        // did for an unobtained moshling.
        void MoshlingHatched()
        {
            // Handles only the immediate colour change once the moshling is obtained
            _moshlingTarget.color = Color.white;
            _shadow.enabled = true;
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

		Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        // Passes false where the adopted view passes true; _hatched comes from the model, not from
        // showObtained.
        Singleton<EventManager>.Instance.TriggerEvent(new ShowMoshlingInfoEvent(_moshlingModel, _hatched, setColour, false, _isFriendlyViews, _monstarModel));
	}
}

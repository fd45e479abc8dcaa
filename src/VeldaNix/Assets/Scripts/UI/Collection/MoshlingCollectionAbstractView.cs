/*
 * Base for a collection cell that shows one moshling. Setup stores the model, library, set view
 * and friend flag, picks the thumbnail sprite, then calls the subclass's SetupListeners, so an
 * override of Setup should call the base first. RefreshIcons and PlayUnlockAnimation use the
 * fields that Setup fills, so they must run after it.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public abstract class MoshlingCollectionAbstractView : MonoBehaviour
{
	[SerializeField]
	protected Image _moshlingTarget;
	[SerializeField]
	protected Image _favouriteImage;
	[SerializeField]
	protected Button _moreInfoButton;
	[SerializeField]
	protected Animator _animator;

	protected MoshlingModel _moshlingModel;
    protected MonstarModel _monstarModel;
    protected MoshlingCollectionSetView _setView;
	protected bool _hatched;
    protected bool _isFriendlyViews;
	protected MoshlingLibrary _moshlingLibrary;

	protected abstract void SetupListeners();
    public virtual void Setup(MoshlingModel model, bool showObtained, MoshlingCollectionSetView setView, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlyViews, MonstarModel monstarModel)
	{
		_moshlingModel = model;
		_moshlingLibrary = moshlingLibrary;
        _monstarModel = monstarModel;

		// _hatched follows the model's own Obtained flag, not the showObtained argument.
		_hatched = model.Obtained;

		_setView = setView;
        _isFriendlyViews = isFriendlyViews;

        // For example, a filename of "abc" looks up "abc_thumbnail"; if that key is absent, the
        // sprite already on the image stays.
        string thumbnailId = model.moshlingInfo.filename + "_thumbnail";
        if (moshlingsThumbnails.ContainsKey(thumbnailId))
        {
            _moshlingTarget.sprite = moshlingsThumbnails[thumbnailId];
        }

        SetupListeners();
    }

    public void RefreshIcons()
    {
        // The subclasses' Setup only ever switches the favourite icon on, while this also switches
        // it off when the favourite has changed.
        _favouriteImage.gameObject.SetActive(_moshlingModel.moshlingInfo.moshlingID == _moshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID);
    }

    public virtual void PlayUnlockAnimation(AnimationEventReciever.AnimationEventHandler animationEventReciever)
    {
        // The listener is registered before the animator is enabled, so it is in place when the
        // animation starts.
        _animator.GetComponent<AnimationEventReciever>().AddEventListener("complete", animationEventReciever);
        _animator.enabled = true;
    }
}

/*
 * Drives one moshling's GAF baked movie clip: its pivot, sorting layer, material tint and flash,
 * animation sequence, and a one-shot tap animation with sound. Initialise prepares the clip and
 * pivot. SetLayer and ChangeAnimation also store their values, so Start can reapply them after
 * reloading the clip. ChangeAnimation selects a sequence by the lowercased enum name.
 * PlayTapAnimation switches the clip to play once and listens for it to stop; OnTapAnimComplete
 * then restores looping idle and calls the caller's callback. An optional EmoshiView child can be
 * added and asked to show a mood.
 */
using System;
using GAF.Core;
using GAFInternal.Data;
using UnityEngine;
using GAFInternal.Core;

public class MoshlingView : MonoBehaviour
{
    private GAFBakedMovieClip _movieClip;
    private Action _onTapAnimationCompleted;
    private MoshlingAnimation _currentAnimation;
    private Material _mainMaterial = null;
    /// <summary>
    /// The _onStart* fields carry the layer and animation chosen before Start, so Start can reapply
    /// them after the clip reloads.
    /// </summary>
    private string _onStartLayerName = "Default";
    private bool _playingTapAnimation;
    private MoshlingAnimation _onStartMoshlingAnimation;
    private int _onStartLayerID;
    private EmoshiView _emoshiInstance = null;

    private AudioClip _tapSound = null;

    /// <summary>
    /// True only while the current animation is TAP.
    /// </summary>
    public bool isBusy { get { return _currentAnimation == MoshlingAnimation.TAP; } }

    public void Initialise(AssetBundle assetBundle) {
        _emoshiInstance = null;

        _movieClip = GetComponent<GAFBakedMovieClip>();
        gameObject.layer = LayerMask.NameToLayer("Moshlings");
        if (assetBundle != null) {
            // The loader key is the object name up to the first '_' or '/', so a name of
            // "abc_idle" gives "abc".
            gameObject.AddComponent<GAFAssetBundleLoader>().Setup(assetBundle, name.Split('_','/')[0]);
        }
        // Derives the initial pivot from the renderer's bounds; see UpdatePivot.
        UpdatePivot(_movieClip.cachedRenderer.bounds.size);
    }

    private void Start() {
        Debug.Log("[MoshlingView] Start");    
        // The layer value is stored negated; SetLayer uses the same convention.
        _movieClip.settings.spriteLayerValue = -_onStartLayerID;
		_movieClip.settings.spriteLayerName = _onStartLayerName;
        _movieClip.reload();
        _movieClip.setColorAndOffset(Color.white, Vector4.zero);
        ChangeAnimation(_onStartMoshlingAnimation);
        GetMainMaterial();
    }

    public void SetFlashColor(Color color) {
        GetMainMaterial();
        _mainMaterial.SetColor("_FlashColor", color);
        // Sets the flash to full strength. AdjustFlashColor can later change the amount, but only
        // after the material has been cached.
        _mainMaterial.SetFloat("_FlashAmount", 1.0f);
    }

    public void SetTintColor(Color color)
    {
        GetMainMaterial();
        _mainMaterial.SetColor("_CustomColorMultiplier", color);
    }

    public void AdjustFlashColor(float amount)
    {
        if (_mainMaterial != null)
        {
            _mainMaterial.SetFloat("_FlashAmount", amount);
        }
    }

    public void SetPivotToCentre() {
        // Halves only the Y offset, so a pivot of (-1, 4) becomes (-1, 2); each further call
        // halves Y again.
        _movieClip.settings.pivotOffset = new Vector2(_movieClip.settings.pivotOffset.x, _movieClip.settings.pivotOffset.y / 2f);
    }

    public void SetLayer(int layerID, string layerName)
    {
        _movieClip.settings.spriteLayerValue = -layerID;
        _movieClip.settings.spriteLayerName = layerName;
        // Remembered so that Start, which reloads the clip, applies the same layer again.
        _onStartLayerID = layerID;
        _onStartLayerName = layerName;
        _movieClip.reload();
    }

    private void GetMainMaterial() {
        if (_mainMaterial == null) {
            // Walks all shared materials and keeps the last one enumerated; after the first
            // success the cached material is reused.
            foreach (Material material in GetComponent<GAFBakedMovieClip>().getSharedMaterials().Values) {
                _mainMaterial = material;
            }
        }
    }

    private void UpdatePivot(Vector2 size)
    {
        // X is minus half the width and Y is the full height, so a size of (2, 3) gives an offset
        // of (-1, 3).
        _movieClip.settings.pivotOffset = new Vector2(-size.x / 2f, size.y);
    }

    private void OnDestroy()
    {
    }

    public void PlayTapAnimation(Action onComplete, float volume = 0.7f) {
        // A second tap during a running tap is ignored, including its callback.
        if (_playingTapAnimation) {
            return;
        }
        _playingTapAnimation = true;
        _onTapAnimationCompleted = onComplete;
        ChangeAnimation(MoshlingAnimation.TAP);
        _movieClip.on_stop_play += OnTapAnimComplete;
        // Playing once makes the clip stop at its end, which raises on_stop_play and reaches
        // OnTapAnimComplete.
        _movieClip.settings.wrapMode = GAFWrapMode.Once;

        // play sound
        if(_tapSound == null) {
            // The sound is loaded once and cached. For an object named "abc_x" it is
            // "abc_tap_sound" from the "abc" bundle.
            string moshlingName = name.Split('_')[0];
            string bundleKey = string.Format("{0}_tap_sound",moshlingName);
            _tapSound = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.MOSHLING, moshlingName, bundleKey);
        }
        if(_tapSound != null) {
            // The sound is sent as a PlayAudioEvent for an audio listener to play, not played by
            // this component.
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX,_tapSound,volume));
        }
    }

    public MoshlingAnimation GetCurrentAnimation() {
        return _currentAnimation;
    }

    public void ChangeAnimation(MoshlingAnimation animation) {
        // Also stored as the start animation, so Start replays the most recent choice.
        _onStartMoshlingAnimation = animation;
        _currentAnimation = animation;
        // The GAF sequence name is the lowercased enum name, so TAP selects "tap".
        _movieClip.setSequence(_currentAnimation.ToString().ToLower(), true);
    }    

    private void OnTapAnimComplete(IGAFMovieClip mc) {
        GAFSequenceData sequenceData = _movieClip.currentSequence;
        // Acts only when the clip stopped on the current sequence's end frame. It unsubscribes and
        // restores looping before invoking the callback last.
        if (mc.getCurrentFrameNumber() == sequenceData.endFrame) {
            ChangeAnimation(MoshlingAnimation.IDLE);
            _movieClip.on_stop_play -= OnTapAnimComplete;
            _movieClip.settings.wrapMode = GAFWrapMode.Loop;
            _playingTapAnimation = false;
            _onTapAnimationCompleted();
        }
    }

    public float GetPivotOffsetX() {
        return _movieClip.settings.pivotOffset.x;
    }

    public float GetPivotOffsetY() {
        return _movieClip.settings.pivotOffset.y;
    }

    public int GetLayerID() {
        // Returns the stored negated value, so after SetLayer(5, ...) this returns -5.
        return _movieClip.settings.spriteLayerValue;
    }

    public string GetLayerName() {
        return _movieClip.settings.spriteLayerName;
    }

    public void AddEmoshiView() {
        // Loads the prefab from the SCENES bundle "shared_miscellaneous" and instantiates it as a
        // child of this object.
        EmoshiView emoshiPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_miscellaneous", "emoshiview").GetComponent<EmoshiView>();
        _emoshiInstance = Instantiate(emoshiPrefab, gameObject.transform);
        _emoshiInstance.Setup(this);
    }

    public void ShowEmoshiViewMood(float delay = 0.5f) {
        // Does nothing unless AddEmoshiView has run first.
        if (_emoshiInstance != null) {
            _emoshiInstance.ShowMood(delay);
        }
    }
}

/*
 * Plays the reveal of a new moshling in stages. StartRevealAnimation stores the view, name and
 * code, and loads two name clips from the species. It then hands two callbacks to the alphabet
 * animation: one moves the moshling in and grows the background; the other shows the moshling,
 * speaks the clips and, after the tap animation, starts a coroutine that shows the code screen.
 * Pressing the confirm button stops that coroutine, fades the background and starts the sanctuary
 * celebration, which ends by flying the moshling to the treehouse button and requesting the
 * "Sanctuary" play area. StartRevealAnimation must run first, because every later step reads the
 * state it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IntroRevealAnimation : MonoBehaviour
{
    [SerializeField] private Transform _moshlingTarget;
    [SerializeField] private GameObject _moshlingParticles;
    [SerializeField] private Transform _blueBackground;
    [SerializeField] private Transform _moshlingNameHolder;
    [SerializeField] private Transform _letterHolder;
    [SerializeField] private Text _moshlingSpeciesLabel;
    [SerializeField] private GameObject _blimp;
    [SerializeField] private Text _blimpNameLabel;
    [SerializeField] private GameObject _colouringView;
    [SerializeField] private GameObject _sanctuaryBackground;
    [SerializeField] private Animator _animator;
    [SerializeField] private List<GameObject> _fireworks;
    [SerializeField] private GameObject _confetti;
    [SerializeField] private GameObject _treehouseButton;
    [SerializeField] private Image _treehouseMoshlingImage;
    [SerializeField] private Canvas _canvas;
    [SerializeField] private GameObject _moshlingCode;
    [SerializeField] private Text _codeText;
    [SerializeField] private CodeView _codeView;
    [SerializeField] private Button _codeConfirmButton;

    [Header("Audio")]
    [SerializeField] private AudioClip _fireworksClip;
    [SerializeField] private AudioClip _celebrationMusicClip;
    [SerializeField] private AudioClip _drumRollClip;
    [SerializeField] private AudioClip _tadaaClip;
    [SerializeField] private AudioClip _horrayClip;

    [SerializeField] private IntroRevealAlphabet _alphabetAnimation;
    private MoshlingView _moshlingView;
    private string _name;
    private string _code;

    private AudioClip _firstNameClip;
    private AudioClip _secondNameClip;

    [SerializeField] protected AudioClip _moshlingFlyToZooSfx;
    
    /// <summary>
    /// Looping throb on the confirm button, kept so ConfirmCodeButtonPressed can kill it; null
    /// means no throb is running.
    /// </summary>
    private Sequence _throbSequence;

    public void StartRevealAnimation(MoshlingView moshlingView, CustomMoshlingInfo moshlingInfo, float moshlingScale, AssetBundleManager assetBundleManager)
    {
        EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(_drumRollClip, 0.4f));
        _moshlingView = moshlingView;
        _name = moshlingInfo.moshlingName;
        _code = moshlingInfo.code;
        MoshlingLoader.LoadThumbnail(moshlingInfo, _treehouseMoshlingImage);
        // A species that already starts with "The" is only uppercased, so "Big Cat" shows as "THE
        // BIG CAT" and "The Big Cat" as "THE BIG CAT".
        _moshlingSpeciesLabel.text = moshlingInfo.species.StartsWith("The") ? moshlingInfo.species.ToUpper() : $"The {moshlingInfo.species.ToUpper()}";
        string speciesStripped = moshlingInfo.species;
        if(speciesStripped.StartsWith("The"))
        {
            // Removes four characters, the word "The" plus the space after it, so "The Big Cat"
            // becomes "Big Cat".
            speciesStripped = speciesStripped.Remove(0, 4);
        }
        // The first two words name the two sound assets, and any further words are ignored. The
        // stripped species needs at least two words, or clips[1] throws IndexOutOfRangeException.
        string[] clips = speciesStripped.Split(' ');
        _firstNameClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_audio_moshlingnames", clips[0]);
        _secondNameClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_audio_moshlingnames", clips[1]);
        _moshlingSpeciesLabel.gameObject.SetActive(false);
        _blimpNameLabel.text = _name.ToUpper();
        _moshlingTarget.gameObject.SetActive(true);
        // BeginAlphabetAnimation and OnAlphabetAnimationComplete are passed as callbacks, so the
        // rest of the reveal is driven by IntroRevealAlphabet calling them.
        _alphabetAnimation.Prepare(_name, assetBundleManager, BeginAlphabetAnimation, OnAlphabetAnimationComplete);
    }

    private void BeginAlphabetAnimation()
    {
        _canvas.sortingLayerName = "Midground";
        // Timeline: at 0.5 s the moshling moves under the target, the background grows from 0.5 to
        // 1.5 s, and the letter holder grows from 0.6 to 1.2 s. At 1.5 s the letters start and the
        // colouring view is swapped for the sanctuary background and treehouse button.
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(0.5f);
        sequence.AppendCallback(() =>
        {
            // Parenting without keeping the world position, then zeroing the local position,
            // centres the moshling on the target.
            _moshlingView.transform.SetParent(_moshlingTarget, false);
            _moshlingView.transform.localPosition = Vector3.zero;
            _moshlingView.SetLayer(1, "Foreground");
        });
        sequence.Append(_blueBackground.DOScale(Vector3.one, 1f));
        sequence.AppendCallback(_alphabetAnimation.StartAnimation);
        sequence.Insert(0.6f, _letterHolder.DOScale(Vector3.one, 0.6f));
        sequence.AppendCallback(() =>
        {
            _colouringView.SetActive(false);
            _sanctuaryBackground.SetActive(true);
            _treehouseButton.gameObject.SetActive(true);
        });
        sequence.Play();
    }

    private void OnAlphabetAnimationComplete()
    {
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _tadaaClip));
        ShowMoshling();
    }

    private void ShowMoshling()
    {
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _tadaaClip));
        _moshlingTarget.gameObject.SetActive(true);
        _moshlingView.SetLayer(-1, "Midground");        
        _animator.SetTrigger("ScaleMoshling");
        // TransitionToShowCode is handed over as the tap animation's callback, so the code screen
        // starts from there and not from the timed sequence below.
        _moshlingView.PlayTapAnimation(TransitionToShowCode, 0.5f);
        // Speaks the species in two parts. For example, with a 0.8 s first clip, the first plays
        // at 1 s and the second at 1.8 s, and the sequence then runs on for the second clip's
        // length plus 1 s.
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(1f);
        sequence.AppendCallback(() => { EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _firstNameClip)); });
        sequence.AppendInterval(_firstNameClip.length);
        sequence.AppendCallback(() => { EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _secondNameClip)); });
        sequence.AppendInterval(_secondNameClip.length + 1f);        
        sequence.Play();
    }

    void TransitionToShowCode()
    {
        Debug.Log("[IntroRevealAnimation] TransitionToShowCode");
        StartCoroutine(ShowCodeScreen());
    }
    /// <summary>
    /// The confirm listener is added at once, so the button works before the code appears.
    /// Timeline: letters hide and "ShowCode" fires at 2 s, the code view shows at 2.25 s, and the
    /// throb starts at 5.25 s.
    /// </summary>
    IEnumerator ShowCodeScreen()
    {
        string name = _name.ToUpper();
        _codeView.SetCodeDetails(_code);

        _codeText.text = name + LocalizationManager.GetText("ftu_secret_code");

        _codeConfirmButton.onClick.AddListener(ConfirmCodeButtonPressed);

        yield return new WaitForSeconds(2f);
        _alphabetAnimation.HideLetters();
        _animator.SetTrigger("ShowCode");

        yield return new WaitForSeconds(0.25f);

        _moshlingCode.SetActive(true);
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_show_secret_code", () =>
        {
            // Supplies the uppercased name as the tutorial text's argument.
            return new object[] { name };
        }, null, false, false, 5f, true));

        yield return new WaitForSeconds(3f);
        AnimateConfirmButton();
    }

    void ConfirmCodeButtonPressed()
    {
        // Stopping the coroutine means a press before the 5.25 s mark stops AnimateConfirmButton
        // from starting a throb that nothing would later kill. Removing the listener stops further
        // presses from replaying the transition.
        StopAllCoroutines();
        _codeConfirmButton.onClick.RemoveListener(ConfirmCodeButtonPressed);
        EventManager.Instance.TriggerEvent(new EndTutorialEvent());
        EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
        EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        if(_throbSequence != null)
        {
            _throbSequence.Kill();
            _throbSequence = null;
        }
        _moshlingCode.SetActive(false);
        // GetComponentsInChildren also returns an Image on the background object itself, so it
        // fades too.
        Image[] colorsToFade = _blueBackground.gameObject.GetComponentsInChildren<Image>();

        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(() =>
        {
            _moshlingNameHolder.transform.SetParent(_letterHolder.parent, false);
            _blimp.SetActive(true);
            _animator.SetTrigger("ToSanctuary");
            PlaySanctuaryAnimations();
        });


        // Join puts each fade at the same time as the opening callback, so every Image fades to
        // transparent together over 1 s.
        for(int i = 0; i < colorsToFade.Length; ++i)
        {
            sequence.Join(colorsToFade[i].DOFade(0, 1f));
        }

        sequence.Play();
    }

    void AnimateConfirmButton()
    {
        // The null guard stops a second endless sequence from stacking; each cycle scales to 1.3
        // for 0.5 s and back for 0.5 s.
        if(_throbSequence == null)
        {
            _throbSequence = DOTween.Sequence();
            _throbSequence.Append(_codeConfirmButton.transform.DOScale(Vector3.one * 1.3f, 0.5f));
            _throbSequence.Append(_codeConfirmButton.transform.DOScale(Vector3.one, 0.5f));
            _throbSequence.SetLoops(-1);
            _throbSequence.Play();
        }
    }

    void PlaySanctuaryAnimations()
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC_ONCE, _celebrationMusicClip));
        // After 1.8 s of celebration the name is hidden and the treehouse step starts, while the
        // blimp drifts to local x -750 over 20 s on its own tween.
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(1.8f);
        seq.AppendCallback(() =>
        {
            _moshlingNameHolder.gameObject.SetActive(false);
            MoveMoshlingToTreeHouse();
        });
        seq.Play();
        _blimp.transform.DOLocalMoveX(-750, 20f).SetEase(Ease.Linear);

        // Confetti and firework 0 start at 3 s, then fireworks 1 to 4 at 4.5, 5.3, 6.1 and 6.4 s;
        // _fireworks needs at least five entries.
        Sequence fireworkSequence = DOTween.Sequence();
        fireworkSequence.AppendInterval(3f);
        fireworkSequence.AppendCallback(() =>
        {
            _confetti.SetActive(true);
        });
        fireworkSequence.AppendCallback(() =>
        {
            _fireworks[0].SetActive(true);
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _fireworksClip));

        });
        fireworkSequence.AppendInterval(1.5f);
        fireworkSequence.AppendCallback(() => { _fireworks[1].SetActive(true); });
        fireworkSequence.AppendInterval(0.8f);
        fireworkSequence.AppendCallback(() => { _fireworks[2].SetActive(true); });
        fireworkSequence.AppendInterval(0.8f);
        fireworkSequence.AppendCallback(() => { _fireworks[3].SetActive(true); });
        fireworkSequence.AppendInterval(0.3f);
        fireworkSequence.AppendCallback(() => { _fireworks[4].SetActive(true); });
        fireworkSequence.Play();
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _horrayClip, 0.4f));
    }

    void MoveMoshlingToTreeHouse()
    {
        // The fly-to-treehouse work sits in the callback passed to the tutorial event, so it runs
        // only when the tutorial system invokes that callback.
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_new_user_adoption_complete", null, () =>
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _moshlingFlyToZooSfx));
            // The listener is registered before the "IntroFlyToZoo" trigger below, so the
            // animation's "GoToDoor" event is not missed.
            _moshlingTarget.GetComponent<AnimationEventReciever>().AddEventListener("GoToDoor", ()=>
            {
                Sequence sequence = DOTween.Sequence();
                // Timeline: moshling and particles move to the button from 0 to 0.4 s, shrink from
                // 0.6 to 1.35 s, and the treehouse image grows from 0.75 to 1.5 s. The final 0.9 s
                // interval ends at 2.4 s, which is when the Sanctuary load is requested.
                sequence.Insert(0f, _moshlingView.transform.DOMove(_treehouseButton.transform.position, 0.4f));
                sequence.Insert(0, _moshlingParticles.transform.DOMove(_treehouseButton.transform.position, 0.4f));
                sequence.AppendInterval(0.2f);
                sequence.Insert(0.6f, _moshlingView.transform.DOScale(Vector3.zero, 0.75f));
                sequence.Insert(0.6f, _moshlingParticles.transform.DOScale(Vector3.zero, 0.75f));
                sequence.Insert(0.75f, _treehouseMoshlingImage.transform.DOScale(Vector3.one * 0.9f, 0.75f));
                sequence.AppendInterval(0.9f).OnComplete(() =>
                {
                    EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("Sanctuary", null));
                });
            });
            _moshlingTarget.GetComponent<Animator>().SetTrigger("IntroFlyToZoo");
            _animator.SetTrigger("ShowUI");
        }, false, false, 5f, true));
    }
}

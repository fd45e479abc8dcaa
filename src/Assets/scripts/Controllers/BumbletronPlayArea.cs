using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Bumbletron, the machine a cleaned super moshling egg is hatched in. The first tap on the egg starts the
/// hatching, more taps crack it (SuperMoshlingEggHatchController); once it breaks the controller unlocks the super
/// moshling and reveals it. When the machine's hatch animation ends, or the player leaves before hatching, the moshling
/// collection is loaded with the egg's moshling to show it back in its set. The machine's first egg is on the house:
/// a free golden spoon (BumbletronFreeSpoon), which the hatching then spends like any other.
/// </summary>
public class BumbletronPlayArea : MonoBehaviour
{
    [SerializeField] private BumbletronPlayAreaController _bumbletronPlayAreaController;
    [SerializeField] private GameObject _canvasUI;
    [SerializeField] private GameObject _world;
    [SerializeField] private Button _exitButton;

    [Header("Egg")]
    [SerializeField] private SuperMoshlingEggHatchController _hatchController;
    [SerializeField] private int _tapsToCrack = 30;
    [SerializeField] private Animator _bumbletronAnimator;
    [SerializeField] private AnimationEventReciever _bumbletronAnimationEventReciever;

    [Header("Audio")]
    [SerializeField] private AudioClip _music;
    [SerializeField] private AudioClip _eggTappedSound;
    [SerializeField] private AudioClip _eggHatchSound;

    private MoshlingInfo _moshlingInEgg;

    public void ShowCanvasUI(bool visible)
    {
        _canvasUI.SetActive(visible);
    }

    public void ShowWorld(bool visible)
    {
        _world.SetActive(visible);
    }

    public void Setup(MoshlingInfo moshlingInEgg, GameModel gameModel)
    {
        _moshlingInEgg = moshlingInEgg;

        LockedContentManager contentManager = gameModel.LockedContentManager;
        if (!contentManager.IsUnlocked(LockedContentType.BumbletronFreeSpoon))
        {
            gameModel.CurrencyModelSpoons.AddCurrency(1);
            contentManager.UnlockContent(LockedContentType.BumbletronFreeSpoon);
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_bumbletron_intro"));
        }

        _exitButton.gameObject.SetActive(true);
        _exitButton.onClick.AddListener(ReturnToCollection);
        _bumbletronAnimationEventReciever.AddEventListener("Complete", ReturnToCollection);

        _hatchController.gameObject.SetActive(true);
        _hatchController.onTap = OnCrackingStart;
        _hatchController.Setup(OnCrackingCompleted, moshlingInEgg, "Default", _tapsToCrack);

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _music, 0.3f));
    }

    private void OnCrackingStart(Vector3 worldMousePos)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggTappedSound, 1f));
        _exitButton.gameObject.SetActive(false);
        _bumbletronAnimator.SetTrigger("Hatching");
        _hatchController.TappingStarted();
        _hatchController.onTap = _hatchController.HandleCracking;
    }

    private void OnCrackingCompleted()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggHatchSound, 1f));
        _hatchController.HideAllCracks();
        _hatchController.gameObject.SetActive(false);
        _bumbletronPlayAreaController.OnEggHatched();
    }

    private void ReturnToCollection()
    {
        _exitButton.onClick.RemoveListener(ReturnToCollection);
        _bumbletronAnimationEventReciever.RemoveAllListeners();
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshlingCollection",
            new object[] { _moshlingInEgg.moshlingID.ToString() }));
    }
}

/*
 * Prepares and runs the super moshling egg play area. SetupArea takes the egg ID from the scene
 * parameters, or else the last ID it used, and selects that egg. It then queues a download of the
 * moshling's asset bundle and hides the UI and world before the base setup tasks run. StartArea
 * either waits and plays a full-screen video for an uncleaned egg, whose callback runs the finish
 * step, or calls that step at once. The finish step cleans and saves the egg, shows the area and
 * sets up the play area. OnEggHatched unlocks the moshling, hatches and saves the egg, spends one
 * currency unit, logs an analytic, starts the reveal and raises happiness.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;

public class BumbletronPlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField]
    private BumbletronPlayArea _playArea;
    [SerializeField]
    private SuperMoshlingHatchAnimation _moshlingHatchAnimation;
    private SuperMoshlingEggModel _eggModel;
    private MoshlingInfo _moshlingInEgg;

    /// <summary>
    /// Static, so the last egg ID outlives this instance and is reused when the scene is entered
    /// again without parameters; it starts at -1.
    /// </summary>
    private static int _previousSuperMoshlingID = -1;

    public override void SetupArea()
    {
        // The first scene parameter must be a string holding an integer, because int.Parse throws
        // on anything else.
        int superMoshlingID = (_sceneParams != null) ? int.Parse(_sceneParams[0] as string) : _previousSuperMoshlingID;
        _previousSuperMoshlingID = superMoshlingID;

        _eggModel = _gameModel.EggInventory.GetSuperMoshlingEgg(superMoshlingID);
        // GetSuperMoshlingInSelectedEgg below relies on the selection made here.
        _gameModel.EggInventory.SelectSuperMoshlingEggByID(superMoshlingID);

        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());

        // Get moshling
        _moshlingInEgg = _gameModel.EggInventory.GetSuperMoshlingInSelectedEgg();

        // Download and sequence moshling asset
        BundleDownloadTask bundleInfo = new BundleDownloadTask(
            _gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _moshlingInEgg.filename)
        );

        // The download runs among the setup tasks that base.SetupArea starts.
        AddSetupTask(bundleInfo);

        // The UI and world stay hidden until FinishSetupAfterCleaning shows them.
        _playArea.ShowCanvasUI(false);
        _playArea.ShowWorld(false);

        // Play setup tasks
        base.SetupArea();
    }

    private IEnumerator PlayIntro()
    {
        yield return new WaitForSeconds(1.5f);

        EventManager.Instance.TriggerEvent(new PlayFullScreenVideoEvent(
            "Bumbletron.mp4", FinishSetupAfterCleaning, true, true, false)
        );
    }

    private void FinishSetupAfterCleaning()
    {
        _playArea.ShowCanvasUI(true);
        _playArea.ShowWorld(true);

        // Handle increasing cleanliness
        _eggModel.CleanEgg();
        SaveSuperMoshlingEggState();

        SetupPlayArea();
    }

    public override void StartArea()
    {
        // An uncleaned egg plays the intro first, and the video's completion callback then runs
        // the same finish step that is called directly below.
        if (!_gameModel.EggInventory.selectedSuperMoshlingEgg.isCleaned)
        {
            StartCoroutine(PlayIntro());
            return;
        }

        FinishSetupAfterCleaning();
    }

    public override void DisposeArea()
    {

    }

    private void SetupPlayArea()
    {
        _playArea.Setup(_moshlingInEgg, _gameModel);
    }

    public void OnEggHatched()
    {
        // Unlock new moshling
        _gameModel.MoshlingLibrary.UnlockNewMoshling(_moshlingInEgg.moshlingID, _gameModel, true);

        // Hatch egg
        _eggModel.HatchEgg();

        // Save changes
        SaveSuperMoshlingEggState();

        // Deduct this just like a regular egg for good measure
        _gameModel.CurrencyModelSpoons.SpendCurrency(1);

        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.HATCH_SUPER_MOSHLING, new Dictionary<string, object>() {
            { "moshling", _moshlingInEgg.moshlingID }
        }, null));

        // Reveal
        MoshlingModel hatchedMoshling = _gameModel.MoshlingLibrary.GetMoshlingModel(_moshlingInEgg.moshlingID);
        _moshlingHatchAnimation.Setup(hatchedMoshling, 0.012f);
        _moshlingHatchAnimation.StartReveal();

        // Give happiness
        _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.HATCH_SM, 1);
    }

    private void SaveSuperMoshlingEggState()
    {
        _gameModel.EggInventory.SaveSuperMoshlingEggs();
    }
}

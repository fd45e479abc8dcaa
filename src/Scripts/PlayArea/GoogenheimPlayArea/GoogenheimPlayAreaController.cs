/*
 * Drives the Googenheim art area through its lifecycle. SetupArea picks two moshlings and queues
 * their bundle downloads and a cloud gallery update as setup tasks. HandleLoadComplete initialises
 * the subviews, shows the competition icon only while a competition is active, and wires the two
 * menu buttons. The button handlers and gallery callbacks switch between the main menu, the
 * drawing area and the gallery, and drawing is refused once the saved-creation icon directory
 * holds the maximum number of files. StartArea records a start time that DisposeArea turns into
 * the reported time spent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GoogenheimPlayAreaController : AbstractPlayAreaInterface
{
    /// <summary>
    /// Cap on saved creations, counted as files in myCreationIconDirPath. With 49 files the drawing
    /// tool opens; with 50 or more the limit popup is shown instead.
    /// </summary>
    const int MAX_ART_CREATION = 50;

    [SerializeField]
    private GameObject _mainMenu;
    [SerializeField]
    private Button _drawingButton;
    [SerializeField]
    private Button _galleryButton;
    [SerializeField]
    private CompetitionIcon _competitionIcon;
    [SerializeField]
    private CompetitionPopUpView _competitionPopUpView;
    [SerializeField]
    private GameObject _drawingArea;
    [SerializeField]
    private GoogenheimDrawingController _googenheimDrawingController;
    [SerializeField]
    private GoogenheimGalleryController _googenheimGalleryController;
    [SerializeField]
    private SaveArtController _saveArtController;
    [SerializeField]
    private CloudGalleryController _cloudGalleryController;
    [SerializeField]
    private FullScreenArtViewer _fullScreenArtViewer;
    [SerializeField]
    private GoogenheimInfoPopUp _googenheimInfoPopUp;
    [SerializeField]
    private MainHallView _mainHallView;

    [Header("Audio")]
    [SerializeField]
    private AudioClip _googenheimMusic;

    public GoogenheimModel googenheimModel { get; private set; }

    /// <summary>
    /// Kept from SetupArea so the main hall gets the same moshlings whose bundles were queued for
    /// download.
    /// </summary>
    private List<int> _moshlingsToShow;
    /// <summary>
    /// Seconds from AppUtils.GetTimeInSeconds, taken in StartArea and subtracted in DisposeArea.
    /// </summary>
    private double _startTime;

    public override void SetupStandaloneParams() { }

    public override void SetupArea()
    {
        Debug.Log("[GoogenheimPlayAreaController] SetupArea");
        // Set before the tasks are built, because UpdateGalleryTask and the later Init calls take
        // this model.
        this.googenheimModel = _gameModel.GoogenheimModel;

        _moshlingsToShow = _gameModel.MoshlingLibrary.PickMoshlingsToShow(2, true);
        for (int i = 0; i < _moshlingsToShow.Count; i++)
        {
            // One download task per picked moshling, keyed by that moshling's filename in the
            // library.
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.GetMoshlingInfo(_moshlingsToShow[i]).filename)));
        }

        AddSetupTask(new UpdateGalleryTask(_cloudGalleryController, googenheimModel));

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        Debug.Log("[GoogenheimPlayAreaController] HandleLoadComplete");
        _saveArtController.Init(googenheimModel);
        _fullScreenArtViewer.Init();
        // The gallery gets ReturnToMainMenu and EditExitingImage as callbacks, so leaving or
        // editing from the gallery comes back through this controller.
        _googenheimGalleryController.Init(_gameModel, googenheimModel, this.ReturnToMainMenu, this.EditExitingImage);

        _googenheimDrawingController.Setup(googenheimModel);

        _mainHallView.Init(_gameModel.MoshlingLibrary, _moshlingsToShow, this.googenheimModel);

        if (googenheimModel.competitionModel.isActive)
        {
            _competitionIcon.Init(googenheimModel.competitionModel.daysLeft);
            // The competition popup receives OnShowDrawingToolButton, so drawing started from
            // there goes through the same creation-limit check.
            _competitionPopUpView.Init(_gameModel, this.OnShowDrawingToolButton, this);
            _competitionIcon.gameObject.SetActive(true);
        }
        else
        {
            _competitionIcon.gameObject.SetActive(false);
        }

        // Each call adds one more listener. DisposeArea clears them with RemoveAllListeners.
        _drawingButton.onClick.AddListener(this.OnShowDrawingToolButton);
        _galleryButton.onClick.AddListener(this.OnShowGalleryButton);
    }

    public override void StartArea()
    {
        Debug.Log("[GoogenheimPlayAreaController] StartArea");

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, this._googenheimMusic, 1f));
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimEntered, new Dictionary<string, object>()));

        this._startTime = AppUtils.GetTimeInSeconds();

        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_googenheim_entered"));
    }

    private void OnShowGalleryButton()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.ClickOnMoshisland, new Dictionary<string, object>() { { "area", "main_gallery_entered" } }));

        _googenheimGalleryController.ShowMuseum(false);
        _mainMenu.SetActive(false);

        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_googenheim_gallery_entered"));
    }

    private void OnShowDrawingToolButton()
    {
        // Counts files on disk at each click, so newly saved art is included without extra
        // bookkeeping.
        if (this.GetTotalArtCreations() < MAX_ART_CREATION)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.ClickOnMoshisland, new Dictionary<string, object>() { { "area", "drawing_tool_entered" } }));
            // false with an empty name starts a blank drawing. EditExitingImage passes true and a
            // file name instead.
            _googenheimDrawingController.Init(false, "");
            _drawingArea.SetActive(true);
            _mainMenu.SetActive(false);
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimArtLimitReached, new Dictionary<string, object>()));
            // On OK the museum opens with true and the main menu is hidden, in place of the
            // drawing tool.
            _googenheimInfoPopUp.Show(
                    LocalizationManager.GetText("googenheim_drawing_popup_art_limit_title"),
                    LocalizationManager.GetText("googenheim_drawing_popup_art_limit_body"),
                    () =>
                    {
                        _googenheimGalleryController.ShowMuseum(true);
                        _mainMenu.SetActive(false);
                    }
                );
        }
    }

    /// <summary>
    /// Counts every file in the directory, whatever its type. DirectoryInfo.GetFiles throws
    /// DirectoryNotFoundException if the directory does not exist.
    /// </summary>
    private int GetTotalArtCreations()
    {
        var path = this.googenheimModel.myCreationIconDirPath;
        DirectoryInfo myCreationDirectoryInfo = new DirectoryInfo(path);
        var files = myCreationDirectoryInfo.GetFiles();
        return files.Length;
    }

    public override void DisposeArea()
    {
        Debug.Log("[GoogenheimPlayAreaController] DisposeArea");

        _drawingButton.onClick.RemoveAllListeners();
        _galleryButton.onClick.RemoveAllListeners();

        // Convert.ToInt32 on a double rounds to the nearest integer, with halves going to even:
        // 12.5 seconds becomes 12 and 13.5 becomes 14.
        int timeSpent = Convert.ToInt32(AppUtils.GetTimeInSeconds() - this._startTime);
        Debug.LogWarning("[GoogenheimPlayAreaController] TimeSpent : " + timeSpent);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimTimeSpent, new Dictionary<string, object>(), timeSpent));
    }

    /// <summary>
    /// Hides both the gallery and the drawing area, so this works whichever of them is open. It
    /// also resets the hall's wandering moshlings.
    /// </summary>
    public void ReturnToMainMenu()
    {
        _googenheimGalleryController.gameObject.SetActive(false);
        _drawingArea.SetActive(false);
        _mainMenu.SetActive(true);

        _mainHallView.Reset();
    }

    /// <summary>
    /// Opens the drawing tool in edit mode for the given file. The main menu's state is left
    /// unchanged.
    /// </summary>
    private void EditExitingImage(string fileName)
    {
        _googenheimGalleryController.gameObject.SetActive(false);
        _googenheimDrawingController.Init(true, fileName);
        _drawingArea.SetActive(true);
    }

    public void OnCompetitionInfoButtonClicked()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimCompetitionIconInfoClicked, new Dictionary<string, object>()));
        // The popup is only initialised in HandleLoadComplete while a competition is active.
        _competitionPopUpView.gameObject.SetActive(true);
    }
}

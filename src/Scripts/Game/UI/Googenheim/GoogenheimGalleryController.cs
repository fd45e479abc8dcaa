/*
 * Runs a paged art gallery with two sources: official paintings taken from the model's painting
 * library, and the .jpg files in the user's creation folder. Init builds both lists. ShowMuseum or
 * the two toggle buttons then pick one list, derive the page count, create the page-counter dots
 * and clone one page holder of up to four frames. Paging clones a new holder, tweens it to the
 * centre while the old holder tweens off-screen, and keeps a click blocker up until the old holder
 * is destroyed. In the user's view, frames call back for full-screen viewing, editing, deleting
 * and submitting, each behind a confirmation pop-up. Submitting also needs a stored consent flag,
 * which is obtained through a parental gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoogenheimGalleryController : MonoBehaviour
{

    [SerializeField] private GalleryBackground _galleryBackground;
    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private GameObject _loadingScreen;
    [SerializeField] private FullScreenArtViewer _fullScreenArtViewer;
    [SerializeField] private Image _clickBlocker;
    [SerializeField] private SaveArtController _saveArtController;
    [SerializeField] private GoogenheimConfirmationPopUp _confirmationPopUp;
    [SerializeField] private GoogenheimInfoPopUp _infoPopUp;
    [SerializeField] private GoogenheimConfirmationPopUp _consentPopUp;
    [SerializeField] private SubmitArtChoicePopUpView _submitArtChoicePopUpView;

    [Header("Gallery")]
    [SerializeField] private RectTransform _galleryArtHolder;
    [SerializeField] private GalleryFrame _galleryFramePrefab;
    [SerializeField] private SpriteSeedModel _spriteSeedModel;            // Sprite

    [SerializeField] private GameObject _pageCounterHolder;
    [SerializeField] private GalleryPageCounter _galleryPageCounterPrefab;

    [Header("NavigationButtons")]
    [SerializeField] private Button _backButton;
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _rightButton;
    [SerializeField] private GalleryButtonView _galleryButtonView;
    [SerializeField] private MyArtButtonView _myArtButtonView;
    /// <summary>
    /// One counter instance per page, but only when there is more than one page; both counter
    /// methods skip the list otherwise.
    /// </summary>
    private List<GalleryPageCounter> _galleryPageCounter = new List<GalleryPageCounter>();

    /// <summary>
    /// Page count is the ceiling of files divided by this value: 9 files give ceil(9/4) = 3 pages,
    /// and the last page holds 1 frame.
    /// </summary>
    private const int ART_PER_PAGE = 4;
    /// <summary>
    /// Local X targets for the page holders: off-screen left, off-screen right, and the centred
    /// position a new page tweens to.
    /// </summary>
    private const float LEFT_X_SCREEN_END = -1235f;
    private const float RIGHT_X_SCREEN_END = 700f;
    private const float MIDDLE_X_SCREEN = -276.5f;
    /// <summary>
    /// Used as the tween duration in seconds, so a larger value means slower scrolling.
    /// </summary>
    private const float SCROLL_SPEED = 0.4f;

    private GoogenheimModel _googenheimModel;
    private Action _onExitGalleries;
    private Action<string> _onEditExitingImage;
    /// <summary>
    /// Points at one of the two source lists rather than a copy; GetGalleryContent sets it and
    /// InitVariables nulls it.
    /// </summary>
    private List<ArtInfoData> _galleryContentFiles;
    private int _currentPageIndex;
    private int _totalPage = 0;
    private RectTransform _currentPageHolder;
    /// <summary>
    /// Holds the outgoing page only during a page change, until DestroyOldPage removes it at the
    /// end of its tween.
    /// </summary>
    private RectTransform _oldPageHolder;
    private bool _isMyArt;

    private List<ArtInfoData> _galleryOtherContentFiles;
    private List<ArtInfoData> _galleryMyArtContentFiles;

    /// <summary>
    /// Snapshot of OffLineController.isOnline, refreshed at Init, on retry and in ShowMyArt, and
    /// passed to each user-art frame.
    /// </summary>
    private bool _isOnline;

    /// <summary>
    /// FROM_* values place a new page off-screen before it scrolls in, TO_* values choose the exit
    /// side of the old page, and STATIC leaves the clone where the template sits.
    /// </summary>
    private enum Direction
    {
        STATIC, FROM_RIGHT, FROM_LEFT, TO_RIGHT, TO_LEFT
    }

    /// <summary>
    /// Must run before ShowMuseum, because the views read the two lists built here and rely on the
    /// button listeners added here.
    /// </summary>
    public void Init(GameModel gameModel, GoogenheimModel googenheimModel, Action onExitGalleries, Action<string> onEditExitingImage)
    {
        Debug.Log("[GoogenheimGalleryController] Init");
        _googenheimModel = googenheimModel;
        _onExitGalleries = onExitGalleries;
        _onEditExitingImage = onEditExitingImage;

        _isOnline = OffLineController.isOnline;
        InitOtherGalleryContent();

        _backButton.onClick.AddListener(OnBackButtonClicked);
        _leftButton.onClick.AddListener(OnLeftButtonClicked);
        _rightButton.onClick.AddListener(OnRightButtonClicked);
        _myArtButtonView.button.onClick.AddListener(OnArtButtonClicked);
        _galleryButtonView.button.onClick.AddListener(OnGalleryButtonClicked);

        InitVariables();
        _myArtButtonView.Init(googenheimModel);
    }

    /// <summary>
    /// Given to user-art frames as their retry action; it rereads the online state and rebuilds the
    /// user's view from page 0.
    /// </summary>
    private void OnReturnOnlineRetry()
    {
        Debug.LogWarning("[GoogenheimGalleryController] OnReturnOnlineRetry");
        _isOnline = OffLineController.isOnline;
        OnArtButtonClicked();
    }

    // Get all official gallery content from model and save it to a list
    private void InitOtherGalleryContent()
    {
        Debug.Log("[GoogenheimGalleryController] InitOtherGalleryContent");
        _galleryOtherContentFiles = new List<ArtInfoData>();
        foreach (KeyValuePair<int, PaintingData> pair in _googenheimModel.paintingLibrary)
        {
            _galleryOtherContentFiles.Add(new ArtInfoData(pair.Value));
        }

        // Descending order by fileName using string CompareTo, so "b" comes before "a".
        _galleryOtherContentFiles.Sort((a, b) => b.fileName.CompareTo(a.fileName));
        _galleryMyArtContentFiles = InitGalleryContent(_googenheimModel.myCreationImgDirPath);
    }

    /// <summary>
    /// Clears the old list object in place, so anything still holding it sees it empty until
    /// GetGalleryContent reassigns it. The delete handler calls OnArtButtonClicked right
    /// afterwards, which does that.
    /// </summary>
    public void RefreshMyArtGalleryContent()
    {
        _galleryMyArtContentFiles.Clear();
        _galleryMyArtContentFiles = InitGalleryContent(_googenheimModel.myCreationImgDirPath);
    }

    // Get all gallery content in a folder and save it to a list
    // Sort the file name in reverse alphabetical order, useful for "My creation" folder
    private List<ArtInfoData> InitGalleryContent(string path, bool sortReverseAlpha = true)
    {
        Debug.Log("[GoogenheimGalleryController] InitGalleryContent");
        List<ArtInfoData> galleryContentFiles = new List<ArtInfoData>();

        DirectoryInfo dir = new DirectoryInfo(path);
        // GetFiles throws if the folder does not exist, and the loops below only walk its returned
        // order forward or backward. For example, a returned order of a.jpg, b.png, c.jpg gives
        // c.jpg, a.jpg.
        FileInfo[] info = dir.GetFiles();
        int count = info.Length;

        int i;
        if (sortReverseAlpha)
        {
            for (i = count - 1; i >= 0; i--)
            {
                // Exact, case-sensitive match, so files ending in ".JPG" or ".jpeg" are left out.
                if (info[i].Extension == ".jpg")
                {
                    galleryContentFiles.Add(new ArtInfoData(info[i].Name));
                }
            }
        }
        else
        {
            for (i = 0; i < count; i++)
            {
                if (info[i].Extension == ".jpg")
                {
                    galleryContentFiles.Add(new ArtInfoData(info[i].Name));
                }
            }
        }

        return galleryContentFiles;
    }

    /// <summary>
    /// Also used after a delete, a successful submission or a retry to rebuild the user's view from
    /// scratch.
    /// </summary>
    private void OnArtButtonClicked()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
            new Dictionary<string, object>() { { "area", "show_my_art_button"}}));
        // The loading screen is hidden again at the end of ShowMyArt, within the same call.
        _loadingScreen.gameObject.SetActive(true);
        CleanUpGallery();
        ShowMyArt();
    }

    private void OnGalleryButtonClicked()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
            new Dictionary<string, object>() { { "area", "show_gallery_button"}}));
        _loadingScreen.gameObject.SetActive(true);
        CleanUpGallery();
        ShowGallery();
    }

    // Destroy all instantiated gameObjects and reset all the variables
    private void CleanUpGallery()
    {
        // Pages are destroyed before InitVariables nulls the holder references that
        // DestroyAllPages needs.
        DestroyAllPages();
        DestroyAllPageCounter();
        InitVariables();
    }

    private void InitVariables()
    {
        _currentPageHolder = null;
        _oldPageHolder = null;
        _galleryContentFiles = null;
        _currentPageIndex = 0;
        _totalPage = 0;
    }

    private void DestroyAllPageCounter()
    {
        for (int i = 0; i < _galleryPageCounter.Count; i++)
        {
            Destroy(_galleryPageCounter[i].gameObject);
        }
        _galleryPageCounter.Clear();
    }

    private void DestroyAllPages()
    {
        if (_currentPageHolder != null)
        {
            Destroy(_currentPageHolder.gameObject);
        }
        if (_oldPageHolder != null)
        {
            Destroy(_oldPageHolder.gameObject);
        }
        // Lets textures loaded by the destroyed frames be released once nothing references them.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Public entry point; forceMyCreation opens the user's own art instead of the official
    /// gallery.
    /// </summary>
    public void ShowMuseum(bool forceMyCreation = false)
    {
        gameObject.SetActive(true);
        _loadingScreen.gameObject.SetActive(true);

        if (forceMyCreation)
        {
            ShowMyArt();
        }
        else
        {
            ShowGallery();
        }
    }

    private void ShowGallery() 
    {
        Debug.Log("[GoogenheimGalleryController]  ShowGallery ");
        _isMyArt = false;
        // Hides every navigation button and then shows only the toggle to the other view;
        // UpdateLeftRightButton restores the arrows when they apply.
        HideAllButtons();
        _titleText.text = LocalizationManager.GetText("googenheim_gallery_gallery_button");
        _galleryBackground.SetGalleryBackground();
        _myArtButtonView.gameObject.SetActive(true);
        
        // Must come first, because the counters, the page load and the arrow update all read the
        // list and _totalPage that it sets.
        GetGalleryContent();
        InitPageCounters();
        LoadGalleryPage(Direction.STATIC);
        UpdateLeftRightButton();

        _loadingScreen.gameObject.SetActive(false);
    }

    private void ShowMyArt()
    {
        _isMyArt = true;
        _isOnline = OffLineController.isOnline;
        HideAllButtons();
        _titleText.text = LocalizationManager.GetText("googenheim_gallery_art_button");
        _galleryBackground.SetMyArtBackground();
        _galleryButtonView.gameObject.SetActive(true);

        GetGalleryContent();
        InitPageCounters();
        LoadGalleryPage(Direction.STATIC);
        UpdateLeftRightButton();

        _loadingScreen.gameObject.SetActive(false);
    }

    private void HideAllButtons()
    {
        _leftButton.gameObject.SetActive(false);
        _rightButton.gameObject.SetActive(false);
        _myArtButtonView.gameObject.SetActive(false);
        _galleryButtonView.gameObject.SetActive(false);
    }

    private void GetGalleryContent()
    {
        if (_isMyArt)
        {
            _galleryContentFiles = _galleryMyArtContentFiles;
        }
        else
        {
             _galleryContentFiles = _galleryOtherContentFiles;
        }

        // Get paging information
        _totalPage = Mathf.CeilToInt(_galleryContentFiles.Count / (float)ART_PER_PAGE);
    }

    private void InitPageCounters()
    {
        // Only drops the references; the counter objects are destroyed earlier by CleanUpGallery.
        _galleryPageCounter.Clear();
        if (_totalPage > 1)
        {
            for (int i = 0; i < _totalPage; i++)
            {
                _galleryPageCounter.Add(Instantiate(_galleryPageCounterPrefab, _pageCounterHolder.transform));
            }
            _galleryPageCounter[0].SetActive();
        }
    }

    private void UpdatePageCounters()
    {
        if (_totalPage > 1)
        {
            for (int i = 0; i < _totalPage; i++)
            {
                _galleryPageCounter[i].SetInactive();
            }
            // Relies on _currentPageIndex staying within 0.._totalPage-1, which the arrow
            // visibility rules keep.
            _galleryPageCounter[_currentPageIndex].SetActive();
        }
    }

    // Load all the art frames on the page based on the current index and the number of frame per page
    private void LoadGalleryPage(Direction direction)
    {
        // Example: page index 2 with 9 files gives start 8 and end 12, clamped to 9, so one frame
        // is loaded.
        var start = _currentPageIndex * ART_PER_PAGE;
        var end = start + ART_PER_PAGE;
        if (end > _galleryContentFiles.Count)
        {
            end = _galleryContentFiles.Count;
        }

        _currentPageHolder = Instantiate(_galleryArtHolder, _galleryArtHolder.transform.parent);
        // First sibling so the new page draws behind later siblings under the same parent.
        _currentPageHolder.SetAsFirstSibling();
        _currentPageHolder.gameObject.SetActive(false);

        if (direction == Direction.FROM_LEFT)
        {
            // The near-zero tween moves the holder off-screen almost at once, and the holder
            // becomes visible only after that move completes, so it does not appear in the centre
            // first.
            _currentPageHolder.DOLocalMoveX(LEFT_X_SCREEN_END, 0.001f).OnComplete(() => 
            {
                _currentPageHolder.gameObject.SetActive(true);
            }); 
        }
        else if (direction == Direction.FROM_RIGHT)
        {
            _currentPageHolder.DOLocalMoveX(RIGHT_X_SCREEN_END, 0.001f).OnComplete(() => 
            {
                _currentPageHolder.gameObject.SetActive(true);
            }); 
        }
        else 
        {
            _currentPageHolder.gameObject.SetActive(true);
        }


        for (int i = start; i < end; i++)
        {
            var quotePanelView = Instantiate(_galleryFramePrefab, _currentPageHolder.transform);

            if (_isMyArt)
            {
                // User-art frames get callbacks for full-screen viewing, edit, delete and submit,
                // plus the online flag and retry action.
                quotePanelView.LoadMyArt(_galleryContentFiles[i], _googenheimModel, ShowFullScreenImage, OnEditMyArt, OnDeleteMyArt, OnSubmitMyArt, _isOnline, OnReturnOnlineRetry);
            }
            else
            {
                quotePanelView.LoadOtherArt(_galleryContentFiles[i], _googenheimModel, ShowFullScreenImage, _spriteSeedModel);
            }
        }
    }

    // Update the left and right button visibility
    private void UpdateLeftRightButton()
    {
        Debug.Log("[GoogenheimGalleryController] totalPage : " + _totalPage);
        // With 3 pages, index 0 hides left and shows right, while index 2 shows left and hides
        // right; 0 or 1 page hides both.
        if (_currentPageIndex == 0 || _totalPage <= 1)
        {
            _leftButton.gameObject.SetActive(false);
        }
        else
        {
            _leftButton.gameObject.SetActive(true);
        }

        if (_currentPageIndex == _totalPage - 1 || _totalPage <= 1)
        {
            _rightButton.gameObject.SetActive(false);
        }
        else
        {
            _rightButton.gameObject.SetActive(true);
        }
    }

    private void OnLeftButtonClicked()
    {
        // The index changes before ChangePage reads it; the arrows being hidden at the ends keeps
        // it in range.
        _currentPageIndex--;
        ChangePage(Direction.FROM_LEFT, Direction.TO_RIGHT);
    }

    private void OnRightButtonClicked()
    {
        _currentPageIndex++;
        ChangePage(Direction.FROM_RIGHT, Direction.TO_LEFT);
    }

    // Update UI components when changing page
    private void ChangePage(Direction entry, Direction destination)
    {
        // The counters and arrows are updated first so they reflect the new index straight away.
        UpdatePageCounters();
        UpdateLeftRightButton();

        // The current holder must be saved as the old one before LoadGalleryPage replaces
        // _currentPageHolder.
        _oldPageHolder = _currentPageHolder;
        LoadGalleryPage(entry);
        ScrollInNewGalleryPage();
        ScrollOutOldGalleryPage(destination);
    }

    private void ScrollOutOldGalleryPage(Direction direction)
    {
        float xOldHolderPosition;
        if (direction == Direction.TO_RIGHT)
        {
            xOldHolderPosition = RIGHT_X_SCREEN_END;
        }
        else
        {
            xOldHolderPosition = LEFT_X_SCREEN_END;
        }

        // Blocks clicks while the old page scrolls out, so another page change cannot replace
        // _oldPageHolder before DestroyOldPage runs.
        _clickBlocker.gameObject.SetActive(true);
        _oldPageHolder.DOLocalMoveX(xOldHolderPosition, SCROLL_SPEED).SetEase(Ease.Linear).OnComplete(DestroyOldPage);
    }

    private void ScrollInNewGalleryPage()
    {
        // Has no completion callback; the new page simply stays centred.
        _currentPageHolder.DOLocalMoveX(MIDDLE_X_SCREEN, SCROLL_SPEED).SetEase(Ease.Linear);
    }

    private void DestroyOldPage()
    {
        Debug.Log("[GoogenheimGalleryController] DestroyOldPage ");
        // Called from the old page's tween completion, then releases unused assets and lifts the
        // click blocker.
        Destroy(_oldPageHolder.gameObject);
        Resources.UnloadUnusedAssets();
        _clickBlocker.gameObject.SetActive(false);
    }

    private void OnBackButtonClicked()
    {
        // Clears pages and counters before handing control back through the exit callback.
        CleanUpGallery();
        _onExitGalleries.Invoke();
    }

    private void ShowFullScreenImage(int frameNumber, Texture2D texture)
    {
        _fullScreenArtViewer.OpenViewer(frameNumber, texture);
    }

    private void OnEditMyArt(string fileName)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
            new Dictionary<string, object>() { { "area", "edit_art"}}));

        _confirmationPopUp.Show(
        LocalizationManager.GetText("googenheim_drawing_popup_edit_title"),
        LocalizationManager.GetText("googenheim_drawing_popup_edit_body"),
        () => 
        {
            // Overwrites the autosave image and icon with copies of the chosen creation before the
            // editor is opened with its file name. The paths are joined by plain string
            // concatenation, so the folder paths must already end with a separator.
            File.Copy(_googenheimModel.myCreationImgDirPath + fileName, _googenheimModel.autoSaveImgFullPath, true);
            File.Copy(_googenheimModel.myCreationIconDirPath + fileName, _googenheimModel.autoSaveIconFullPath, true);
            _confirmationPopUp.Hide();
            CleanUpGallery();
            _onEditExitingImage.Invoke(fileName);
        },
        () => 
        {
            _confirmationPopUp.Hide();
        });
    }

    private void OnDeleteMyArt(string fileName)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
            new Dictionary<string, object>() { { "area", "delete_art"}}));

        _confirmationPopUp.Show(
        LocalizationManager.GetText("googenheim_drawing_popup_delete_title"),
        LocalizationManager.GetText("googenheim_drawing_popup_delete_body"),
        () => 
        {
            // Deletes both the image and its icon, reloads the folder listing, and then rebuilds
            // the user's view from page 0.
            File.Delete(_googenheimModel.myCreationImgDirPath + fileName);
            File.Delete(_googenheimModel.myCreationIconDirPath + fileName);
            RefreshMyArtGalleryContent(); 
            _confirmationPopUp.Hide();
            OnArtButtonClicked();
        },
        () => 
        {
            _confirmationPopUp.Hide();
        });
    }

    private void OnSubmitMyArt(string fileName)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
            new Dictionary<string, object>() { { "area", "submit_art"}}));

        // bool.Parse accepts only "true" or "false" (ignoring case and surrounding whitespace) and
        // throws on anything else, including null, so the stored value must be one of these.
        if (!bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_CONSENT)))
        {
            // The first callback runs the consent flow, and the second callback given is empty, so
            // cancelling the gate does nothing.
            Singleton<EventManager>.Instance.TriggerEvent(
                new ParentalGateEvent(() =>
                {
                    Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
                        new Dictionary<string, object>() { { "area", "submit_art_parental_gate"}}));

                    _consentPopUp.Show(
                    LocalizationManager.GetText("googenheim_drawing_popup_consent_title"),
                    LocalizationManager.GetText("googenheim_drawing_popup_consent_body"),
                    () =>
                    {
                        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GOOGENHEIM_MENU_INTERACTION, 
                            new Dictionary<string, object>() { { "area", "submit_art_parental_gate_accepted"}}));
                            
                        _consentPopUp.Hide();
                        // Consent is stored before moving on, so later submissions skip the gate
                        // and the consent pop-up.
                        PersistanceSystem.PersistData(PersistanceKey.GOOGENHEIM_CONSENT, "true");
                        SubmitArtworkSubMenu(fileName);
                    },
                    () =>
                    {
                        _consentPopUp.Hide();
                    });
                },
                () => {}
                ));
        }
        else
        {
            SubmitArtworkSubMenu(fileName);
        }
    }

    // If a competition is active, show a sub menu
    private void SubmitArtworkSubMenu(string fileName)
    {
        Debug.LogWarning("[GoogenheimGalleryController] SubmitArtworkSubMenu");
        // During an active competition, the choice pop-up reports whether this submission is for
        // the competition; otherwise it is submitted as a regular entry.
        if (_googenheimModel.competitionModel.isActive)
        {
            _submitArtChoicePopUpView.Show(
                _googenheimModel.competitionModel.topic,
                (bool isForCompetition) =>
                {
                    ShowSubmitConfirmationPopUp(fileName, isForCompetition);
                }
            );
        }
        else
        {
            ShowSubmitConfirmationPopUp(fileName, false);
        }
    }

    private void ShowSubmitConfirmationPopUp(string fileName, bool isForCompetition)
    {
        _confirmationPopUp.Show(
        LocalizationManager.GetText("googenheim_drawing_popup_submit_title"),
        LocalizationManager.GetText("googenheim_drawing_popup_submit_body"),
        () => 
        {
            _confirmationPopUp.Hide();
            SubmitArtwork(fileName, isForCompetition);
        },
        () => 
        {
            _confirmationPopUp.Hide();
        });
    }

    private void SubmitArtwork(string fileName, bool isForCompetition)
    {
        Debug.LogWarning("[GoogenheimGalleryController] SubmitArtwork " + fileName);
        _loadingScreen.gameObject.SetActive(true);
        // On failure only the loading screen is hidden; the user stays on the current page.
        _saveArtController.SubmitDrawingToCloud(fileName, isForCompetition, OnSubmissionSuccess,
            () => _loadingScreen.gameObject.SetActive(false));
    }

    // Upon success, show an info popup to the user
    private void OnSubmissionSuccess(String fileName) 
    {
        Debug.Log("[GoogenheimGalleryController]  OnSubmissionSuccess");
        // The art is recorded as submitted before the user's view is rebuilt from page 0, and the
        // success pop-up is then shown over it with no callback.
        _googenheimModel.AddArtAsSubmitted(fileName);
        _loadingScreen.gameObject.SetActive(false);
        OnArtButtonClicked();
        _infoPopUp.Show(
        LocalizationManager.GetText("googenheim_drawing_popup_art_submit_success_title"),
        LocalizationManager.GetText("googenheim_drawing_popup_art_submit_success_body"),
        null);
    }
}

/*
 * Builds the Googenheim main hall. Init sets the localized labels and shows the
 * picture-of-the-week view and its label only when the gallery image directory holds at least one
 * file. It loads that picture with a callback that opens the full-screen viewer, and it sets up
 * the wandering moshlings. Reset resets only the moshlings.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainHallView : MonoBehaviour {

    [SerializeField]
    private MallWanderingMoshlingsView _wanderingMoshlingsView;
    [SerializeField]
    private PicOfWeekView _picOfWeekView;
    [SerializeField]
    private SpriteSeedModel _spriteSeedModel;
    [SerializeField]
    private FullScreenArtViewer _fullScreenArtViewer;

    [Header("Text")]
    [SerializeField]
    private TextMeshProUGUI _createLabel;
    [SerializeField]
    private TextMeshProUGUI _galleryLabel;
    [SerializeField]
    private TextMeshProUGUI _picWeekLabel;

    public void Init(MoshlingLibrary moshlingLibrary, List<int> moshlingsToShow, GoogenheimModel googenheimModel){
        Debug.Log("[MainHallView] Init");

        this.InitTextLabels();
        this.DisplayPicOfTheWeek(googenheimModel);
        _wanderingMoshlingsView.Setup(moshlingLibrary, moshlingsToShow);
    }

    private void DisplayPicOfTheWeek(GoogenheimModel googenheimModel)
    {
        Debug.Log("[MainHallView] DisplayPicOfTheWeek ");
        var show = this.IsPicOfWeekAvailable(googenheimModel);
        this.ShowPicOfWeek(show);
        // Loading runs even when the view was just hidden, so the view is filled either way.
        _picOfWeekView.LoadPicOfWeekArt(googenheimModel, this.ShowFullScreenImage, _spriteSeedModel);
    }

    private void ShowPicOfWeek(bool show)
    {
        _picOfWeekView.gameObject.SetActive(show);
        _picWeekLabel.gameObject.SetActive(show);
    }

    /// <summary>
    /// Any file counts. An empty directory gives false, which hides both the view and its label. A
    /// missing directory makes GetFiles throw.
    /// </summary>
    private bool IsPicOfWeekAvailable(GoogenheimModel googenheimModel)
    {
        var path = googenheimModel.galleryImgDirPath;
        DirectoryInfo galleryImageAssetsInfo= new DirectoryInfo(path);
        var files = galleryImageAssetsInfo.GetFiles();
        return files.Length > 0;
    }

    void InitTextLabels()
    {
        this._createLabel.text = LocalizationManager.GetText("googenheim_hall_create");
        this._galleryLabel.text = LocalizationManager.GetText("googenheim_hall_gallery");
        this._picWeekLabel.text = LocalizationManager.GetText("googenheim_hall_pic_week");
    }

    public void Reset()
    {
        _wanderingMoshlingsView.Reset();
    }

    /// <summary>
    /// Passed to PicOfWeekView as its full-screen callback. It logs the click and then opens the
    /// viewer with the frame number and texture that view supplies.
    /// </summary>
    private void ShowFullScreenImage(int frameNumber, Texture2D texture)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.ClickOnArt, new Dictionary<string, object>() {
            { "area", "fullscreen_pic_of_week" }
        }));
        _fullScreenArtViewer.OpenViewer(frameNumber, texture);
    }
}

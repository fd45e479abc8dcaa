/*
 * Holds the state behind the Googenheim screens and keeps it on the device: the gallery paintings,
 * the competition data, which of the player's own images were submitted, and which paintings the
 * player has rated. The constructor sets up the on-device folders and picks up the adopted
 * moshling's code and name. It then reloads the submitted list from a binary file and the rating
 * history from a persisted comma-separated string. Gallery and competition JSON is fetched
 * remotely only when the last successful fetch is more than an hour old by server time. A
 * successful fetch is persisted and parsed; a failed one falls back to the last persisted JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class GoogenheimModel {
    /// <summary>
    /// Shared by both fetch methods: a fetch goes out only when the last successful fetch time plus
    /// this many minutes is earlier than the server time.
    /// </summary>
    private const int MINUTES_TO_CACHE = 60;
    /// <summary>
    /// Starts at the default DateTime, so the first gallery fetch and the first competition fetch
    /// both go out.
    /// </summary>
    private DateTime _previousGalleryCacheTime;
    private DateTime _previousCompetitionCacheTime;

    public string autoSaveImgFullPath { get; private set; }
    public string autoSaveIconFullPath { get; private set; }
    public string myCreationImgDirPath { get; private set; }
    public string myCreationIconDirPath { get; private set; }
    public string galleryImgDirPath { get; private set; }
    public string galleryIconDirPath { get; private set; }
    /// <summary>
    /// Empty until SetCustomMoshlingModel finds an adopted moshling; it is handed to the
    /// competition model on every competition parse.
    /// </summary>
    public string adoptedMoshlingCode { get; private set; }
    public string adoptedMoshlingName { get; private set; }
    public MoshlingInfo adoptedMoshlingInfo { get; private set; }
    /// <summary>
    /// Taken from the gallery JSON's "winner" field, so GetPicOfWeek works only after a gallery
    /// parse that included that id in paintingLibrary.
    /// </summary>
    public int picOfWeekID { get; private set; }
    /// <summary>
    /// File names of the player's own images that were already submitted; the whole list is
    /// rewritten to sub.bin on each add.
    /// </summary>
    public List<string> _alreadySubmitted { get; private set; }
    public CompetitionModel competitionModel { get; private set; }

    public readonly string galleryImgBaseUrl = "https://gallery-assets.example/googenheim2/gallery/img/";
    public readonly string galleryIconBaseUrl = "https://gallery-assets.example/googenheim2/gallery/icons/";
    public readonly string submissionUrlSubFolder = "googenheim2/new/";


    /// <summary>
    /// Keyed by painting id; cleared and rebuilt on every gallery parse, and read by the rating
    /// banners.
    /// </summary>
    public Dictionary<int, PaintingData> paintingLibrary = new Dictionary<int, PaintingData>();
    private string _myCreationSubmittedPath;
    /// <summary>
    /// Ids of the paintings this player has rated, persisted as one comma-joined string.
    /// </summary>
    private List<int> _ratingHistory = new List<int>();

    public PaintingData GetPicOfWeek() {
        return paintingLibrary[picOfWeekID];
    }

    public GoogenheimModel(GameModel gameModel) {
        Debug.Log("[GoogenheimModel]");
        competitionModel = new CompetitionModel();
        // Must run before ReadAlreadySubmittedData, which opens the sub.bin path set here.
        InitAllPaths();

        // Non-null defaults for when no adopted moshling is found below.
        adoptedMoshlingCode = "";
        adoptedMoshlingName = ""; 

        SetCustomMoshlingModel(gameModel);

        ReadAlreadySubmittedData();
        LoadRatingHistory();
    }

    /// <summary>
    /// If the game model or its adopted moshling is null, the previous code, name and info are kept
    /// unchanged.
    /// </summary>
    public void SetCustomMoshlingModel(GameModel gameModel) {
        if (gameModel != null) {
            MoshlingModel moshlingModel = gameModel.MoshlingLibrary.GetAdoptedMoshling();
            if (moshlingModel != null) {
                Debug.LogWarning("[GoogenheimModel] SetCustomMoshlingModel");
                adoptedMoshlingInfo = moshlingModel.moshlingInfo;
                adoptedMoshlingCode = adoptedMoshlingInfo.code;
                adoptedMoshlingName = adoptedMoshlingInfo.moshlingName;
            }
        }
    }

    /// <summary>
    /// The autosave entries are file paths, and their folders are not created here; only the four
    /// my-creation and gallery folders are. CreateDirectory also creates any missing parent
    /// folders.
    /// </summary>
    private void InitAllPaths() {
        autoSaveImgFullPath = Path.Combine(Application.persistentDataPath, "Googenheim/Autosave/img/autosave.jpg");
        autoSaveIconFullPath = Path.Combine(Application.persistentDataPath, "Googenheim/Autosave/icons/autosave.jpg");

        myCreationImgDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/img/");
        myCreationIconDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/icons/");
        _myCreationSubmittedPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/sub.bin");

        galleryImgDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/Gallery/img/");
        galleryIconDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/Gallery/icons/");

        if (!Directory.Exists(myCreationImgDirPath))
            Directory.CreateDirectory(myCreationImgDirPath);
        if (!Directory.Exists(myCreationIconDirPath))
            Directory.CreateDirectory(myCreationIconDirPath);
        if (!Directory.Exists(galleryImgDirPath))
            Directory.CreateDirectory(galleryImgDirPath);
        if (!Directory.Exists(galleryIconDirPath))
            Directory.CreateDirectory(galleryIconDirPath);
    }

    private void ReadAlreadySubmittedData() {
        // With no sub.bin, the list starts empty, so the submit checks and adds still work on a
        // fresh install.
        if (File.Exists(_myCreationSubmittedPath)) {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(_myCreationSubmittedPath, FileMode.Open);
            _alreadySubmitted = (List<string>)bf.Deserialize(file);
            file.Close();
        } else {
            _alreadySubmitted = new List<string>();
        }
    }

    private void LoadRatingHistory() {
        Debug.Log("[GoogenheimModel] LoadRatingHistory ");
        // RemoveEmptyEntries turns an empty stored string into no ratings; "12,7" gives [12, 7].
        // int.Parse throws on any entry that is not a whole number.
        string[] allRates = PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_RATING_HISTORY).Split(new[] {','},System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < allRates.Length; i++) {
            _ratingHistory.Add(int.Parse(allRates[i]));
        }
    }

    /// <summary>
    /// onDone is called on a cache hit, on success and on failure alike. A failure leaves the cache
    /// time as it was, so the next call tries the fetch again.
    /// </summary>
    public void FetchCompetitionContent(Action onDone) {
        // Example: the last fetch was at 10:00, so the threshold is 11:00. A call at 10:59 is
        // served from cache, and a call at 11:01 fetches again.
        if (_previousCompetitionCacheTime.AddMinutes(MINUTES_TO_CACHE) < DateTimeController.ServerTime) {
            Debug.LogWarning("[GoogenheimModel] FetchCompetitionContent");

            FirebaseUtil.FirebaseGoogenheimController.GetGoogenheimCompetitionData(
                delegate (string rawJsonValue) {
                    PersistanceSystem.PersistData(PersistanceKey.GOOGENHEIM_COMPETITION_OFF_LINE_DATA, rawJsonValue);
                    ParseCompetition(rawJsonValue);
                    // The cache time is stamped only after the persist and the parse have both
                    // completed.
                    _previousCompetitionCacheTime = DateTimeController.ServerTime;
                    onDone();
                },
                delegate (string error) {
                    Debug.LogWarning("[GoogenheimModel] Failed to retrieve FetchCompetitionContent");
                    // Falls back to the JSON saved by the last successful fetch; if none is
                    // stored, the competition model keeps whatever it already holds.
                    string rawJsonValue = PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_COMPETITION_OFF_LINE_DATA);
                    if (!string.IsNullOrEmpty(rawJsonValue))
                        ParseCompetition(rawJsonValue);
                    onDone();
                }
            );
        } else {
            onDone();
        }
    }

    private void ParseCompetition(string rawJsonValue) {
        Debug.Log("[GoogenheimModel] ParseCompetition");
        JSONNode currentJsonNode = SimpleJSON.JSON.Parse(rawJsonValue);
        // The adopted moshling's code is passed along with the "info" and "winner" nodes.
        competitionModel.SetData(adoptedMoshlingCode, currentJsonNode["info"], currentJsonNode["winner"]);
    }

    /// <summary>
    /// Same cache, persist and fallback pattern as FetchCompetitionContent, but for the gallery key
    /// and paintingLibrary.
    /// </summary>
    public void FetchGalleryContent(Action onDone) {
        if (_previousGalleryCacheTime.AddMinutes(MINUTES_TO_CACHE) < DateTimeController.ServerTime) {
            Debug.LogWarning("[GoogenheimModel] InitGalleryContent");

            FirebaseUtil.FirebaseGoogenheimController.GetGoogenheimGalleryData(
                delegate (string rawJsonValue) {
                    PersistanceSystem.PersistData(PersistanceKey.GOOGENHEIM_OFF_LINE_DATA, rawJsonValue);
                    ParsePaintingLibrary(rawJsonValue);
                    _previousGalleryCacheTime = DateTimeController.ServerTime;
                    onDone();
                },
                delegate (string error) {
                        Debug.LogWarning("[GoogenheimModel] Failed to retrieve GalleryContent");
                        string rawJsonValue = PersistanceSystem.GetValueFor(PersistanceKey.GOOGENHEIM_OFF_LINE_DATA);
                        if (!string.IsNullOrEmpty(rawJsonValue))
                            ParsePaintingLibrary(rawJsonValue);
                        onDone();
                }
            );
        } else {
            onDone();
        }
    }

    private void ParsePaintingLibrary(string rawJsonValue) {
        Debug.Log("[GoogenheimModel] ParsePaintingLibrary");
        JSONNode currentJsonNode = SimpleJSON.JSON.Parse(rawJsonValue);
        // The winner node's string value is parsed as the painting id.
        picOfWeekID = int.Parse(currentJsonNode["winner"]);
        JSONNode gallery = currentJsonNode["gallery"];
        // Cleared first, so paintings missing from the new JSON disappear from the library.
        paintingLibrary.Clear();

        foreach (string key in gallery.Keys) {
            // Each gallery key is both the painting id and the file-name stem, and its value is
            // the rating. For example, "42": "5" becomes PaintingData(42, "42.jpg", 5).
            paintingLibrary.Add(int.Parse(key), new PaintingData(int.Parse(key), key + ".jpg", int.Parse(gallery[key])));
        }   
    }

    /// <summary>
    /// Appends without checking for duplicates, then overwrites sub.bin with the whole list.
    /// </summary>
    public void AddArtAsSubmitted(string fileName) {
        _alreadySubmitted.Add(fileName);
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(_myCreationSubmittedPath);
        bf.Serialize(file, _alreadySubmitted);
        file.Close();
    }

    public bool IsArtAlreadySubmitted(string fileName) {
        return _alreadySubmitted.Contains(fileName);
    }

    /// <summary>
    /// Recursively deletes the whole Googenheim folder, including the player's creations and
    /// sub.bin. The folders come back only when a new model runs InitAllPaths.
    /// </summary>
    public static void ClearAllCacheFolders() {
        Debug.Log("[GoogenheimModel] ClearAllCacheFolders");
        string googenheimDirPath = Path.Combine(Application.persistentDataPath, "Googenheim");
        if (Directory.Exists(googenheimDirPath))
            Directory.Delete(googenheimDirPath, true);
    }

    public bool HasPickAlreadyBeenRated(int id) {
        return _ratingHistory.Contains(id);
    }

    /// <summary>
    /// Runs in this order: the local count, then the persisted history, then the remote count. The
    /// id must already be in paintingLibrary.
    /// </summary>
    public void AddRatingToPicture(int id) {
        paintingLibrary[id].IncreaseRating();
        SaveRatingHistory(id);
        UpdateRatingOnFirebase(id);
    }

    private void UpdateRatingOnFirebase(int id) {
        // Reads the current remote rating, then writes that value plus one in a second call.
        FirebaseUtil.FirebaseGoogenheimController.GetGoogenheimPaintingRating(id, (rating) => {
            Debug.LogWarning("[GoogenheimModel] GetGoogenheimPaintingRating  " + rating);
            FirebaseUtil.FirebaseGoogenheimController.UpdateGoogenheimPaintingRating(id, rating + 1);
        });
    }

    /// <summary>
    /// Rewrites the whole history each time. For example, [12, 7] plus 3 is stored as "12,7,3",
    /// which LoadRatingHistory splits back into numbers.
    /// </summary>
    private void SaveRatingHistory(int id) {
        Debug.Log("[GoogenheimModel] SaveRatingHistory " + id);
        _ratingHistory.Add(id);

        StringBuilder ratingHistoryString = new StringBuilder();
        for (int i = 0; i < _ratingHistory.Count; i++) {
            if (i > 0) {
                ratingHistoryString.Append(',');
            }
            ratingHistoryString.Append(_ratingHistory[i]);
        }

        PersistanceSystem.PersistData(PersistanceKey.GOOGENHEIM_RATING_HISTORY, ratingHistoryString.ToString());
    }
}

/*
 * A development test screen that starts a standalone game model, fills dropdowns and then shows
 * whichever moshling, glump or alphabet letter is picked. Start creates a StandAloneBootStrap.
 * When its setup completes, the audio listener is wired, the data is read, and the thumbnails and
 * glumps bundles are loaded one after the other. Only once the glumps bundle has loaded are the
 * dropdown and button listeners attached, so nothing reacts to picks before then. Each pick
 * destroys what is currently shown and requests a bundle, and the completion callback instantiates
 * the result. The callback learns what to build from fields such as _moshlingName and
 * _currentLetterName, which are set just before the request.
 */
using UnityEngine;
using UnityEngine.UI;
using GAF.Core;
using System;
using System.Collections.Generic;

/// <summary>
/// Start fetches this AudioSource with GetComponent, and PlayAnnouncementSound plays clips through
/// it, so the attribute ensures the component is present.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MoshlingTestView : MonoBehaviour
{
    /// <summary>
    /// Parent transforms for the instantiated glump, moshling and letter; each kind of object goes
    /// under its own target.
    /// </summary>
    [SerializeField] private Transform _glumpTarget = null;
	[SerializeField] private Transform _moshlingTarget = null;
    [SerializeField] private Transform _letterTarget = null;
	/// <summary>
	/// Shared by moshlings and glumps: whichever was loaded last sets its thumbnail sprite here.
	/// </summary>
	[SerializeField] private Image _moshlingThumbnailTarget = null;
	[SerializeField] private Button _announceButton = null;
	[Header("Animation Buttons")]
	[SerializeField] private Button _idleButton = null;
	[SerializeField] private Button _tapButton = null;
	[SerializeField] private Button _leftButton = null;
	[SerializeField] private Button _rightButton = null;
	[Header("Labels")]
	[SerializeField] private Text _nameLabel = null;
	[SerializeField] private Text _speciesLabel = null;
    [Header("Alt Colors")]
    [SerializeField] private Button _altColorBtn1 = null;
    [SerializeField] private Button _altColorBtn2 = null;
    [SerializeField] private Button _altColorBtn3 = null;
    [SerializeField] private Button _altColorBtn4 = null;
	[SerializeField] private Dropdown _dropDown = null;
	[SerializeField] private Dropdown _dropDownGlumps = null;
	[SerializeField] private Dropdown _dropDownGlumpAnim = null;
	[SerializeField] private Dropdown _dropDownAlphabet = null;

	/// <summary>
	/// The list keeps file order and feeds the dictionary, which is keyed by moshlingName; the
	/// bundle callback looks up the selected info there by name.
	/// </summary>
	private List<MoshlingInfo> _moshlingInfos = null;
	private Dictionary<string,MoshlingInfo> _moshlingInfosDic = null;
	private MoshlingView _currentMoshling = null;
	private AudioSource _audioSource = null;

	private GameModel _gameModel;
    private Dictionary<string,GlumpInfo> _glumpInfos = new Dictionary<string, GlumpInfo>();
    /// <summary>
    /// Maps each GlumpAnimation name back to its enum value, so the animation dropdown's option
    /// text can be turned into a value.
    /// </summary>
    private Dictionary<string,GlumpAnimation> _glumpGlumpAnimations = new Dictionary<string, GlumpAnimation>();

	private GlumpView _currentGlump = null;
    private GAFBakedMovieClip _currentLetter = null;
    /// <summary>
    /// Set when a letter is picked and read again in OnBundleLetterLoadSuccess, because the bundle
    /// callback takes no arguments.
    /// </summary>
    private string _currentLetterName;

	private StandAloneBootStrap _standAloneBootstrap;
	/// <summary>
	/// Holds the picked or recoloured name from the moment the bundle is requested until its load
	/// callback runs.
	/// </summary>
	private string _moshlingName;
	private MoshlingInfo _moshlingInfo;

	private void Start()
	{
		_audioSource = GetComponent<AudioSource>();
		UseStandAloneBootstrap();
	}

	/// <summary>
	/// The bootstrap lives on a new GameObject and calls OnStandAloneBootStrapSetupCompleted once
	/// the game model is ready.
	/// </summary>
	private void UseStandAloneBootstrap() {
		GameObject standAloneBootstrapGO = new GameObject("[StandAloneBootStrap]");
		_standAloneBootstrap = standAloneBootstrapGO.AddComponent<StandAloneBootStrap>();
		_standAloneBootstrap.Setup(OnStandAloneBootStrapSetupCompleted);
	}

	private void OnStandAloneBootStrapSetupCompleted() {
		_gameModel = _standAloneBootstrap.GameModel;

		// Setup Audio listener
		var _audioManager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
		var _audioEventListener = new AudioEventListener(_audioManager);
		_audioManager.LoadAudioSources();
		Singleton<EventManager>.Instance.AddListener(_audioEventListener,"PlayAudioEvent",EventListenerGroupEnums.None);

		Debug.Log("UseStandAloneBootstrap Finished !");
		// The glump and alphabet dropdowns are filled now, but their change handlers are attached
		// only in OnGlumpsLoadSuccess.
		LoadGlumpsData();
		LoadAlphabetsData();
		_moshlingInfos = LoadMoshlingsData();

		_moshlingInfosDic = new Dictionary<string, MoshlingInfo>();
		List<string> dropDownList = new List<string>();
		for(int i=0; i<_moshlingInfos.Count; i++) {
			dropDownList.Add(_moshlingInfos[i].moshlingName);
			// Dictionary.Add throws if two moshlings share a name.
			_moshlingInfosDic.Add(_moshlingInfos[i].moshlingName, _moshlingInfos[i]);
		}
		// Only the display list is sorted, so dropdown indices don't match _moshlingInfos;
		// selections are resolved by option text through the dictionary instead.
		dropDownList.Sort();
		_dropDown.ClearOptions();
		_dropDown.AddOptions(dropDownList);

		// Starts the bundle chain: thumbnails first, then glumps in OnThumnbailsLoadSuccess, then
		// the listeners in OnGlumpsLoadSuccess.
		_gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING,"thumbnails", OnThumnbailsLoadSuccess);
	}

	private void OnThumnbailsLoadSuccess() {
		Debug.Log("OnThumnbailsLoadSuccess ");
		_gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING,"glumps", OnGlumpsLoadSuccess);
	}

	private void OnGlumpsLoadSuccess() {
		Debug.Log("OnGlumpsLoadSuccess ");
		// Each delegate ignores the new index and rereads the selection from the dropdown itself.
		_dropDown.onValueChanged.AddListener(delegate {
			DropdownValueChanged(_dropDown);
		});

		_dropDownGlumps.onValueChanged.AddListener(delegate {
			DropdownGlumpValueChanged(_dropDownGlumps);
		});

		_dropDownGlumpAnim.onValueChanged.AddListener(delegate {
			DropdownGlumpAnimValueChanged(_dropDownGlumpAnim);
		});
        
		_dropDownAlphabet.onValueChanged.AddListener(delegate {
			DropdownAlphabetValueChanged(_dropDownAlphabet);
		});

		AddListeners();
	}

    private void DropdownAlphabetValueChanged(Dropdown target)
    {
		DestroyCurrentMoshling();
		// The option text doubles as the ALPHABET bundle name.
		_currentLetterName = _dropDownAlphabet.options[_dropDownAlphabet.value].text;
		_gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.ALPHABET,_currentLetterName, OnBundleLetterLoadSuccess);
    }

    private void OnBundleLetterLoadSuccess()
    {
        Debug.Log("OnBundleLetterLoadSuccess ");
		// The baked animation name is the bundle name plus "_baked", so "moshialphabeta" becomes
		// "moshialphabeta_baked".
		string animationName = _currentLetterName+"_baked";
		// Kept in _currentLetter so the next DestroyCurrentMoshling removes it.
		_currentLetter = Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.ALPHABET,_currentLetterName,animationName, _letterTarget, 0.5f, "Default", 0); 
    }

    private void DropdownValueChanged(Dropdown target) {
		DestroyCurrentMoshling();
		_moshlingName = _dropDown.options[_dropDown.value].text;
		// Spaces and dots are stripped to form the bundle name, so a name such as "A. B C"
		// requests the bundle "ABC".
		string bundleName = _moshlingName.Replace(" ", string.Empty);
		bundleName = bundleName.Replace(".",string.Empty);
		_gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING,bundleName,OnBundleLoadSuccess);
	}

	private void DropdownGlumpValueChanged(Dropdown target) {
		DestroyCurrentMoshling();
		string filename = _dropDownGlumps.options[_dropDownGlumps.value].text;
		// No bundle request is made here: GlumpLoader is called directly, and this handler only
		// exists after the glumps bundle has loaded.
		_moshlingThumbnailTarget.sprite = GlumpLoader.LoadGlumpThumbnail(filename);
        
        GameObject glumpInstance = GlumpLoader.LoadGlump(filename, _glumpTarget, 0.8f);
		_currentGlump = glumpInstance.GetComponent<GlumpView>();
        // Every newly loaded glump starts in IDLE, whatever the animation dropdown currently
        // shows.
        _currentGlump.ChangeAnimation(GlumpAnimation.IDLE);
	}

    private void DropdownGlumpAnimValueChanged(Dropdown target) {
        string position = _dropDownGlumpAnim.options[_dropDownGlumpAnim.value].text;
        // With no glump shown, an animation pick is ignored.
        if(_currentGlump != null) {
            _currentGlump.ChangeAnimation(_glumpGlumpAnimations[position]);
        }
	}

	private void OnBundleLoadSuccess() {
		Debug.Log("OnBundleLoadSuccess ");
		// _moshlingName is always an entry of the moshling dropdown here, since RecolourMoshling
		// routes its loads to OnChangeColorSuccess instead.
		LoadMoshling(_moshlingInfosDic[_moshlingName]);
	}

    /// <summary>
    /// A fixed list of 26 letter bundle names, in the order given; each name is also the prefix of
    /// that letter's baked animation.
    /// </summary>
    private void LoadAlphabetsData() {
        List<string> dropDownList = new List<string>();

        dropDownList.Add("moshialphabeta");
        dropDownList.Add("moshialphabetb");
        dropDownList.Add("moshialphabetc");
        dropDownList.Add("moshialphabetd");
        dropDownList.Add("moshialphabete");
        dropDownList.Add("moshialphabetf");
        dropDownList.Add("moshialphabetg");
        dropDownList.Add("moshialphabeth");
        dropDownList.Add("moshialphabeti");
        dropDownList.Add("moshialphabetj");
        dropDownList.Add("moshialphabetk");
        dropDownList.Add("moshialphabetl");
        dropDownList.Add("moshialphabetm");
        dropDownList.Add("moshialphabetn");
        dropDownList.Add("moshialphabeto");
        dropDownList.Add("moshialphabetp");
        dropDownList.Add("moshialphabetq");
        dropDownList.Add("moshialphabetr");
        dropDownList.Add("moshialphabets");
        dropDownList.Add("moshialphabett");
        dropDownList.Add("moshialphabetu");
        dropDownList.Add("moshialphabetv");
        dropDownList.Add("moshialphabetw");
        dropDownList.Add("moshialphabetx");
        dropDownList.Add("moshialphabety");
        dropDownList.Add("moshialphabetz");

        _dropDownAlphabet.ClearOptions();
        _dropDownAlphabet.AddOptions(dropDownList);
    }
	private void LoadGlumpsData() {
		Dictionary<int,GlumpInfo> glumpInfos = GlumpParser.Parse();
		List<string> dropDownList = new List<string>();
		foreach(KeyValuePair<int,GlumpInfo> ent in glumpInfos) {
			// Null parser entries are skipped; a repeated filename makes _glumpInfos.Add throw.
			if(ent.Value != null) {
				_glumpInfos.Add(ent.Value.filename,ent.Value);
				dropDownList.Add(ent.Value.filename);
			}
		}

		dropDownList.Sort();
		_dropDownGlumps.ClearOptions();
		_dropDownGlumps.AddOptions(dropDownList);
        
        List<string> glumpPositionDropDowns = new List<string>();
		// Options appear in the order Enum.GetValues returns them, and each enum name is used both
		// as option text and as the dictionary key.
		foreach(GlumpAnimation glumpPosition in Enum.GetValues(typeof(GlumpAnimation))) {
            glumpPositionDropDowns.Add(glumpPosition.ToString());
            _glumpGlumpAnimations.Add(glumpPosition.ToString(),glumpPosition);
        }

        _dropDownGlumpAnim.ClearOptions();
        _dropDownGlumpAnim.AddOptions(glumpPositionDropDowns);
	}

	private List<MoshlingInfo> LoadMoshlingsData() {
        // LoadAvailableMoshlings reads the same Config/Moshlings asset, so the file is read and
        // parsed twice per call.
        List<int> availableMoshlings = LoadAvailableMoshlings();
		List<MoshlingInfo> moshlingInfos = new List<MoshlingInfo>();
		// The TextAsset bytes are turned into text by MCCrypto.ReadBinaryXorEncryptedFile and then
		// parsed as JSON.
		string moshlingsRaw = MCCrypto.ReadBinaryXorEncryptedFile(Resources.Load<TextAsset>("Config/Moshlings").bytes);
		SimpleJSON.JSONNode moshlingsFile = SimpleJSON.JSON.Parse(moshlingsRaw);
		SimpleJSON.JSONArray moshlingSets = moshlingsFile["moshlingSets"].AsArray;

		for(int i=0; i<moshlingSets.Count; i++) {
			string setName = moshlingSets[i]["name"].Value;
			SimpleJSON.JSONArray moshlings = moshlingSets[i]["moshlings"].AsArray;
			for(int j=0; j<moshlings.Count; j++) {
                // A moshling is kept only when its "rank" appears among the available IDs; its
                // set's "name" becomes the info's set field.
                if (availableMoshlings.Contains(moshlings[j]["rank"].AsInt))
                {
                    moshlingInfos.Add(new MoshlingInfo(0,moshlings[j]["name"].Value,false,0,false,setName,moshlings[j]["species"].Value,"",""));
                }
			}
		}
        int semiCustomID = 1;
        // Appends 30 custom entries named "custom1-1" through "custom30-1"; for i = 7 the name is
        // "custom7-1" and the ID argument is 7.
        for (int i = semiCustomID; i <= 30; i++)
        {
            moshlingInfos.Add(new CustomMoshlingInfo(0, "custom" + i + "-1", false, 0, 0, 0, 0, i, 0, ""));
        }
		return moshlingInfos;
	}

    /// <summary>
    /// Concatenates the integer arrays under five category keys into one list; duplicates are kept,
    /// which doesn't affect the Contains checks.
    /// </summary>
    private List<int> LoadAvailableMoshlings()
    {
        List<int> availableMoshlings = new List<int>();
        string moshlingsRaw = MCCrypto.ReadBinaryXorEncryptedFile(Resources.Load<TextAsset>("Config/Moshlings").bytes);
        List<string> categories = new List<string>() { "eggs", "book-codes", "tv-codes", "other-codes", "super-moshlings" };
        SimpleJSON.JSONNode rawJson = SimpleJSON.JSON.Parse(moshlingsRaw);
        for (int i = 0; i < categories.Count; i++)
        {
            SimpleJSON.JSONArray jsonArray = rawJson[categories[i]].AsArray;
            for (int j = 0; j < jsonArray.Count; j++)
            {
                availableMoshlings.Add(jsonArray[j].AsInt);
            }
        }
        return availableMoshlings;
    }

	private void AddListeners() {
        _announceButton.onClick.AddListener(delegate {
			PlayAnnouncementSound();
		});
		_idleButton.onClick.AddListener(delegate {
			ChangeAnimation(MoshlingAnimation.IDLE);
		});
		_leftButton.onClick.AddListener(delegate {
			ChangeAnimation(MoshlingAnimation.LEFT);
		});
		_rightButton.onClick.AddListener(delegate {
			ChangeAnimation(MoshlingAnimation.RIGHT);
		});
		_tapButton.onClick.AddListener(delegate {
			// The tap button plays with an empty completion callback and a volume of 0.7.
			_currentMoshling.PlayTapAnimation(() => {},0.7f);
		});

        _altColorBtn1.onClick.AddListener(() =>
        {
            RecolourMoshling(1);
        });
        _altColorBtn2.onClick.AddListener(() =>
        {
            RecolourMoshling(2);
        });
        _altColorBtn3.onClick.AddListener(() =>
        {
            RecolourMoshling(3);
        });
        _altColorBtn4.onClick.AddListener(() =>
        {
            RecolourMoshling(4);
        });
	}

	/// <summary>
	/// Destroys whichever of the moshling, glump or letter exist. The fields aren't cleared, but
	/// Unity's == reports destroyed objects as null afterwards, so later checks skip them.
	/// </summary>
	private void DestroyCurrentMoshling() {
        if (_currentMoshling != null)
        {
            Destroy(_currentMoshling.gameObject);
        }
        if (_currentGlump != null)
        {
            Destroy(_currentGlump.gameObject);
        }
        if (_currentLetter != null)
        {
            Destroy(_currentLetter.gameObject);
        }
        // Frees assets that no longer have references once the destroyed objects are gone.
        Resources.UnloadUnusedAssets();
	}

	private void LoadMoshling(MoshlingInfo moshlingInfo) {
		_moshlingInfo = moshlingInfo;
		GameObject moshlingInstance = MoshlingLoader.Load(moshlingInfo, _moshlingTarget, 0.0125f);
		_currentMoshling = moshlingInstance.GetComponent<MoshlingView>();
		MoshlingLoader.LoadThumbnail(moshlingInfo,_moshlingThumbnailTarget);
		_nameLabel.text = moshlingInfo.moshlingName;
		_speciesLabel.text = moshlingInfo.species;

        // Alt colours are enabled exactly when the name starts with "custom", and the announce
        // button is enabled exactly when it doesn't.
        bool enableAltColors = moshlingInfo.moshlingName.StartsWith("custom");
        _announceButton.interactable = !enableAltColors;
        _altColorBtn1.interactable = enableAltColors;
        _altColorBtn2.interactable = enableAltColors;
        _altColorBtn3.interactable = enableAltColors;
        _altColorBtn4.interactable = enableAltColors;
	}

	private void ChangeAnimation(MoshlingAnimation animation) {
		_currentMoshling.ChangeAnimation(animation);
	}

	private void PlayAnnouncementSound() {
		// Uses _moshlingInfo as set by the last LoadMoshling; a recolour does not change it.
		AudioClip announcement_sound = MoshlingLoader.GetMoshlingIntro(_moshlingInfo);
		_audioSource.PlayOneShot(announcement_sound);
	}

    private void RecolourMoshling(int colourMapID)
    {
        DestroyCurrentMoshling();
        // Keeps the text before the first '-' and appends the colour ID, so "custom7-1" with ID 3
        // becomes "custom7-3". Because _moshlingInfo still holds the original name, repeated
        // recolours always start from that name.
        string name = _moshlingInfo.moshlingName.Split('-')[0];
        string recolouredName = string.Format("{0}-{1}",name,colourMapID);
        _moshlingName = recolouredName;
        _gameModel.AssetBundleManager.LoadIndividualBundle(AssetBundleType.MOSHLING, _moshlingName.Replace(" ", string.Empty), OnChangeColorSuccess);
    }

    private void OnChangeColorSuccess()
    {
        // Uses the name-based loader overloads. The name labels and _moshlingInfo keep the values
        // from the last LoadMoshling.
        _currentMoshling = MoshlingLoader.Load(_moshlingName, _moshlingTarget, 0.0125f);
        _moshlingThumbnailTarget.sprite = MoshlingLoader.GetThumbnail(_moshlingName);
    }
}

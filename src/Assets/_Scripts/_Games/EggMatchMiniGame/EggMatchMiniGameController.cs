/*
 * Prepares and runs the egg-matching mini-game and pays out its reward. SetupArea reads the reward
 * tables from the egg-match config, picks the moshlings (the favourite, some from distinct sets
 * and one full set) and queues a bundle download for each before the base setup. After loading, it
 * starts the music and shows mode selection. Each Start*Mode method attaches a game component to
 * the view's object and passes a moshling list and one of three reward callbacks. That callback
 * converts the mode's score into rox and shows the completion view; closing the view awards the
 * rox and loads the arcade area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class EggMatchMiniGameController : AbstractMinigameInterface
{

    [SerializeField] private EggMatchMiniGameView _eggMatchMiniGameView;
    [SerializeField] private ModeSelectionView _modeSelectionView;
    [SerializeField] private EggMatchCompleteView _completedGameView;
    [SerializeField] private UnityEngine.UI.Button _pauseButton;
    [SerializeField] private AudioClip _bgmSound;

    private EggMatchBaseMiniGame _eggMatchMiniGame;

    /// <summary>
    /// Keyed by total egg count, then by number of guesses, and gives the rox paid. It is filled
    /// from the moves-based-rewards array.
    /// </summary>
    private Dictionary<int, Dictionary<int,int>> _eggMatchRewardsPerMoves;
    private MoshlingInfo _favMoshlingInfo;
    /// <summary>
    /// Holds moshlings from distinct sets. One of them is moved out to define the set selection,
    /// and the rest stay here.
    /// </summary>
    private List<MoshlingInfo> _uniqueMoshlingInfo = new List<MoshlingInfo>();
    /// <summary>
    /// Every non-variant moshling of one randomly chosen set; set mode uses the whole list and
    /// other modes use it as filler.
    /// </summary>
    private List<MoshlingInfo> _setMoshlingInfo;
    private int _coinsEarned;

    private int _roxPerPairsRewards;
    private int _roxPerSecondsRewards;
    /// <summary>
    /// Egg count of the classic or set game, used as the outer key of the moves reward lookup.
    /// </summary>
    private int _numberOfEggs;

    public override void SetupArea()
    {
        Debug.Log("[EggMatchMiniGameController] SetupArea");
        _pauseButton.onClick.AddListener(HandlePausePressed);

        BackButtonManager.Instance.AddReceiver(HandlePausePressed);

        // Parsing and moshling choice must come first, because the download tasks below need the
        // chosen filenames.
        ParseJsonConfigFile(Singleton<AssetBundleLibrary>.Instance.GetConfigText("egg-match"));

        RandomMoshlingsPreSelection();

        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _favMoshlingInfo.filename)));

        for (int i = 0; i < _setMoshlingInfo.Count; i++)
        {
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _setMoshlingInfo[i].filename)));
        }
        for (int i = 0; i < _uniqueMoshlingInfo.Count; i++)
        {
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _uniqueMoshlingInfo[i].filename)));
        }
        base.SetupArea();
    }
    void ParseJsonConfigFile(string jsonEggMatchConfig)
    {
        JSONNode json = JSON.Parse(jsonEggMatchConfig);

        JSONArray gameRewards = json["moves-based-rewards"].AsArray;

        _eggMatchRewardsPerMoves = new Dictionary<int, Dictionary<int, int>>();

        // Each entry pairs a totalEggs count with parallel moves and rox arrays, and move value j
        // pays rox j. With totalEggs 6, moves [3,4] and rox [50,30], finishing 6 eggs in 3 guesses
        // pays 50.
        for (int i = 0; i < gameRewards.Count; i++)
        {
            int totalEggs = gameRewards[i]["totalEggs"].AsInt;
            JSONArray moves = gameRewards[i]["moves"].AsArray;
            JSONArray roxAmount = gameRewards[i]["rox"].AsArray;

            Dictionary<int, int> movesDictionary = new Dictionary<int, int>();

            for (int j = 0; j < moves.Count; j++)
            {
                // A repeated move value within an entry, or a repeated totalEggs across entries,
                // makes Add throw.
                movesDictionary.Add(moves[j].AsInt, roxAmount[j].AsInt);
            }
            _eggMatchRewardsPerMoves.Add(totalEggs, movesDictionary);
        }

        // Flat rates: rox per matched pair for survival mode and rox per second for time mode.
        _roxPerPairsRewards = json["pairs-based-rewards"]["rox-per-pairs"].AsInt;
        _roxPerSecondsRewards = json["time-based-rewards"]["rox-per-seconds"].AsInt;
    }
    void RandomMoshlingsPreSelection()
    {
        Debug.Log("[EggMatchMiniGameController] RandomMoshlingsPicker");
        GetFavMoshlingInfo();

        // Picks three moshlings from different sets, then chooses one of them at random. Its whole
        // set becomes the set selection and it leaves the unique list, so two unique moshlings
        // remain.
        PickRandomMoshlingFromDifferentSets(3);

        int index = UnityEngine.Random.Range(0, _uniqueMoshlingInfo.Count);
        _setMoshlingInfo = GetMoshlingsFromSet(_uniqueMoshlingInfo[index].setName);
        _uniqueMoshlingInfo.RemoveAt(index);
    }
    void GetFavMoshlingInfo()
    {

        int id = _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID;
        _favMoshlingInfo = _gameModel.MoshlingLibrary.GetMoshlingInfo(id);
    }
    void PickRandomMoshlingFromDifferentSets(int amount)
    {

        // Fallback sets are tried in order once no downloaded moshling remains. A set is dropped
        // from this list when a moshling from it is taken.
        List<string> moshlingSetNames = new List<string>();
        moshlingSetNames.Add("Arties");
        moshlingSetNames.Add("Luckies");
        moshlingSetNames.Add("Naughties");

        //Try to get from download library first, it might be empty if the user only has the default 4 from assigned sets
        List<int> downloadedMoshlings = _gameModel.MoshlingLibrary.GetDownloadedMoshlings();

        //Remove the favorite mosh from list
        downloadedMoshlings.Remove(_gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID);

        //Start with the friendlies already accounted for
        List<string> setNamesAccounted = new List<string>();
        setNamesAccounted.Add("Friendlies");

        int madeCount = 0;
        // Each pass tries one candidate: a random downloaded moshling while any remain, otherwise
        // the first non-variant of the first fallback set. A candidate is kept only if its set is
        // new and its id is below 1000, giving one moshling per set.
        while (madeCount != amount)
        {
            int pickedId = 0;
            MoshlingInfo info;

            if (downloadedMoshlings.Count > 0)
            {
                pickedId = downloadedMoshlings.RandomValue();
                info = _gameModel.MoshlingLibrary.GetMoshlingInfo(pickedId);
            }
            else
            {
                //Get a mosh from the first set not yet used
                info = GetMoshlingsFromSet(moshlingSetNames[0])[0];
            }

            //Only add if the set of that mosh isn't in the list of added sets yet, we want 1 mosh per set
            if (!setNamesAccounted.Contains(info.setName) && info.moshlingID < 1000)
            {
                _uniqueMoshlingInfo.Add(info);
                madeCount++;
                setNamesAccounted.Add(info.setName);

                if (moshlingSetNames.Contains(info.setName))
                {
                    moshlingSetNames.Remove(info.setName);
                }
            }
            // The tried id is removed whether or not it was kept, so each downloaded moshling is
            // tried at most once.
            if (downloadedMoshlings.Count > 0)
            {
                downloadedMoshlings.Remove(pickedId);
            }
        }
    }
    /// <summary>
    /// Returns the set's moshlings in library order and skips ids of 1000 and above.
    /// </summary>
    List<MoshlingInfo> GetMoshlingsFromSet(string setName)
    {
        MoshlingModel[] moshlings = _gameModel.MoshlingLibrary.MoshlingSets[setName].moshlings;

        List<MoshlingInfo> moshlingInfoList = new List<MoshlingInfo>();

        for (int i = 0; i < moshlings.Length; i++)
        {
            MoshlingInfo tmpInfo = moshlings[i].moshlingInfo;
            if (tmpInfo.moshlingID < 1000) //Only if it's not a variant
            {
                moshlingInfoList.Add(tmpInfo);
            }
        }
        return moshlingInfoList;
    }

    public override void HandleLoadComplete()
    {
        Debug.Log("[EggMatchMiniGameController] HandleLoadComplete");

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.2f));

        _modeSelectionView.init(this);
        _modeSelectionView.ShowModeSelection();
    }
    public override void StartArea()
    {
        Debug.Log("[EggMatchMiniGameController] StartArea");
    }
    public override void DisposeArea()
    {
        RemoveListeners(); //Also do extra check cleanup in case the user closes out of game from settings popup
        base.DisposeArea();
        GameObject.Destroy(gameObject);
    }
    public override void UpdateArea()
    {
        // Null until a mode starts.
        if (_eggMatchMiniGame != null)
        {
            _eggMatchMiniGame.UpdateRoundTime();
        }
    }
    private void HandlePausePressed()
    {
        ShowSettings();
    }
    void RemoveListeners()
    {
        _pauseButton.onClick.RemoveAllListeners();

        BackButtonManager.Instance.RemoveReceiver(HandlePausePressed);
    }
    /// <summary>
    /// Maps difficulty to pairs: easy 3, medium 4, hard 5, any other value 3. Medium gives 8 eggs,
    /// which later selects the totalEggs 8 reward row.
    /// </summary>
    public void StartClassicMode(ModeSelectionView.DifficultyMode difficultyLevel)
    {
        int totalPairs;
        switch (difficultyLevel)
        {
            case ModeSelectionView.DifficultyMode.EASY:
                totalPairs = 3;
                break;
            case ModeSelectionView.DifficultyMode.MEDIUM:
                totalPairs = 4;
                break;
            case ModeSelectionView.DifficultyMode.HARD:
                totalPairs = 5;
                break;
            default:
                totalPairs = 3;
                break;
        }

        _numberOfEggs = totalPairs * 2;
        // The game is a component on the view's GameObject, so it is destroyed along with that
        // object.
        _eggMatchMiniGame = _eggMatchMiniGameView.gameObject.AddComponent<EggMatchClassic>();
        _eggMatchMiniGame.Setup(_eggMatchMiniGameView, GetNeededMoshlingsList(totalPairs), RewardBasedOnTotalGuesses);
    }
    public void StartSetMode()
    {
        // Fixed at six to match the egg count EggMatchSet creates, so the reward lookup uses the
        // 6-egg row.
        _numberOfEggs = 6;
        _eggMatchMiniGame = _eggMatchMiniGameView.gameObject.AddComponent<EggMatchSet>();
        (_eggMatchMiniGame as EggMatchSet).Setup(_eggMatchMiniGameView, _setMoshlingInfo, _uniqueMoshlingInfo, RewardBasedOnTotalGuesses);
    }
    public void StartTimeMode()
    {
        _eggMatchMiniGame = _eggMatchMiniGameView.gameObject.AddComponent<EggMatchTime>();
        _eggMatchMiniGame.Setup(_eggMatchMiniGameView, GetNeededMoshlingsList(5), RewardBasedOnSecondsAccumulated);
    }
    public void StartSurvivalMode()
    {
        _eggMatchMiniGame = _eggMatchMiniGameView.gameObject.AddComponent<EggMatchSurvival>();
        // Four moshlings fill the largest survival grid of eight eggs.
        _eggMatchMiniGame.Setup(_eggMatchMiniGameView, GetNeededMoshlingsList(4), RewardBasedOnTotalMatchPairs);
    }
    /// <summary>
    /// Builds the list in priority order (favourite, then unique moshlings, then set moshlings)
    /// until amount is reached. For 5 with two uniques, it returns the favourite, both uniques and
    /// the first two set moshlings. If the sources run short, the list is shorter than amount.
    /// </summary>
    private List<MoshlingInfo> GetNeededMoshlingsList(int amount)
    {
        List<MoshlingInfo> list = new List<MoshlingInfo>();
        list.Add(_favMoshlingInfo);
        amount--;

        for (int i = 0; i < _uniqueMoshlingInfo.Count; i++)
        {
            if (amount > 0)
            {
                list.Add(_uniqueMoshlingInfo[i]);
                amount--;
            }
        }
        for (int i = 0; i < _setMoshlingInfo.Count; i++)
        {
            if (amount > 0)
            {
                list.Add(_setMoshlingInfo[i]);
                amount--;
            }
        }
        return list;
    }
    private void RewardBasedOnTotalGuesses(int totalGuesses)
    {
        Debug.Log("[EggMatchMiniGameController] RewardBasedOnTotalGuesses : " + totalGuesses);

        // Depends on _numberOfEggs, which only the classic and set starts assign.
        _coinsEarned = GetRoxAmountWonFromMoves(_numberOfEggs, totalGuesses);

        SetupCompleteView(_coinsEarned);
    }
    /// <summary>
    /// Returns the rox for an exact move count. A move count missing from the row falls back to the
    /// row's last value, and an egg count missing from the table gives 0.
    /// </summary>
    private int GetRoxAmountWonFromMoves(int totalEggs, int amountOfMoves)
    {
        int roxAmountToReturn = 0;

        if (_eggMatchRewardsPerMoves.ContainsKey(totalEggs))
        {
            if (_eggMatchRewardsPerMoves[totalEggs].ContainsKey(amountOfMoves))
            {
                roxAmountToReturn = _eggMatchRewardsPerMoves[totalEggs][amountOfMoves];
            }else{
                //Reward the least coins possible
                roxAmountToReturn = _eggMatchRewardsPerMoves[totalEggs].Values.Last();
            }
        }
        return roxAmountToReturn;
    }
    private void RewardBasedOnTotalMatchPairs(int totalMatchedPairs)
    {
        Debug.Log("[EggMatchMiniGameController] RewardBasedOnTotalMatchPairs : " + totalMatchedPairs);

        // For example, 7 pairs at a rate of 10 pay 70 rox.
        _coinsEarned = totalMatchedPairs * _roxPerPairsRewards;

        SetupCompleteView(_coinsEarned);
    }
    private void RewardBasedOnSecondsAccumulated(int secondsAccumulated)
    {
        Debug.Log("[EggMatchMiniGameController] RewardBasedOnSecondsAccumulated : " + secondsAccumulated);

        _coinsEarned = secondsAccumulated * _roxPerSecondsRewards;

        SetupCompleteView(_coinsEarned);
    }
    private void SetupCompleteView(int coinsEarned)
    {
        // While the completion view is shown, the back button also closes it;
        // HandleCompleteViewClosed unregisters that receiver.
        BackButtonManager.Instance.AddReceiver(HandleCompleteViewClosed);
        _completedGameView.Setup(coinsEarned, HandleCompleteViewClosed);
        Singleton<EventManager>.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Cheer));
    }
    private void HandleCompleteViewClosed()
    {
        BackButtonManager.Instance.RemoveReceiver(HandleCompleteViewClosed);
        _completedGameView.gameObject.SetActive(false);
        // Rox are awarded only after the view closes; the award's callback then lowers the music
        // and loads the arcade area.
        PlayCurrencyAnimation();

        _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE);
    }
    private void PlayCurrencyAnimation()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(_coinsEarned, "EggMatchMG", true, true, () =>
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.1f,0.5f));
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Arcade"));
        }));
    }
}

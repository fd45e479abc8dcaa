/*
 * Runs the shared turn loop of an egg-pairing mini-game. Setup stores the view, the moshling list
 * and the completion callback, CreateEggs spawns eggs across two rows, and CreateMoshlingViews
 * gives each moshling two eggs through a shuffled index map before it enables input. Each tap
 * opens an egg and adds it to _chosenEggs. Once enough eggs are chosen, input locks, the guess
 * count rises and a coroutine waits for the eggs to report open before it compares them. Matches
 * mark eggs toward grid completion and misses close them again, while virtual hooks let each mode
 * change scoring, completion and what follows a cleared grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EggMatchBaseMiniGame : MonoBehaviour
{
    protected EggMatchMiniGameView _eggMatchMiniGameView;
    /// <summary>
    /// Subclasses call this when a game ends, passing the score their mode reports.
    /// </summary>
    protected System.Action<int> _gameCompleted;
    private List<MoshlingInfo> _moshlings;
    /// <summary>
    /// Maps a logical slot (0 to egg count minus 1) to a position in _eggInstances. Every egg's
    /// click listener reads it, so it must stay intact while those eggs exist.
    /// </summary>
    private List<int> _moshlingOrder;
    protected List<EggMatchEgg> _eggInstances;
    /// <summary>
    /// Holds the eggs tapped in the current turn; it is emptied after each comparison and when a
    /// grid is cleared.
    /// </summary>
    protected List<EggMatchEgg> _chosenEggs = new List<EggMatchEgg>();

    protected int _numberOfEggs;
    protected bool _interactionEnabled;
    /// <summary>
    /// Counts the eggs marked matched in the current grid; IsGridCompleted checks it against the
    /// grid size.
    /// </summary>
    protected int _totalEggsOpenInGrid;
    /// <summary>
    /// The number of taps that form one guess: 2 here, lowered to 1 by the set mode.
    /// </summary>
    protected int _eggsToPickBeforeCompare;
    protected int _totalGuesses;
    protected int _currentGridLevel;
    protected bool _isGameOver;

    public virtual void Setup(EggMatchMiniGameView eggMatchMiniGameView, List<MoshlingInfo> moshlings, System.Action<int> gameCompleted)
    {
        _eggMatchMiniGameView = eggMatchMiniGameView;
        _moshlings = moshlings;
        _gameCompleted = gameCompleted;
        // Input stays off until the moshling view coroutine has assigned every egg.
        _interactionEnabled = false;

        _eggsToPickBeforeCompare = 2;
        _isGameOver = false;

        _totalGuesses = 0;
        _eggMatchMiniGameView.counterText.enabled = true;
        SetCounterText(_totalGuesses.ToString());
    }
    protected void SetCounterText(string value)
    {
        _eggMatchMiniGameView.counterText.text = value;
    }
    protected void TriggerAnalytics(string currentMode)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("MatchMode", currentMode);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.eventMinigameMatch, param));
    }
    protected virtual void ShowTutorial()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_minigame_match_classic"));
    }
    protected void ShowTimer(bool value)
    {
        _eggMatchMiniGameView.eggMatchTimerView.gameObject.SetActive(value);
        _eggMatchMiniGameView.counterText.gameObject.SetActive(!value);
    }
    /// <summary>
    /// _numberOfEggs must be set first. Eggs are added to the list alternately top then bottom, so
    /// 6 eggs give 3 per row. An odd count loses one egg to integer division.
    /// </summary>
    protected void CreateEggs()
    {
        EggMatchEgg prefabEgg = SeasonalEventManager.Instance.GetReplacementPrefab(_eggMatchMiniGameView.eggPrefab.gameObject).GetComponent<EggMatchEgg>();
        _eggInstances = new List<EggMatchEgg>();
        EggMatchEgg eggInstance;

        for (int i = 0; i < _numberOfEggs/2; i++)
        {
            //Top egg
            eggInstance = GameObject.Instantiate(prefabEgg);
            eggInstance.transform.SetParent(_eggMatchMiniGameView.topRow.transform, false);
            _eggInstances.Add(eggInstance);
            //Bottom egg
            eggInstance = GameObject.Instantiate(prefabEgg);
            eggInstance.transform.SetParent(_eggMatchMiniGameView.bottomRow.transform, false);
            _eggInstances.Add(eggInstance);
        }
    }
    /// <summary>
    /// Moshling i goes to logical slots 2i and 2i+1, so _moshlings needs at least half as many
    /// entries as there are eggs. With 4 eggs and order [2,0,3,1], moshling 0 lands on eggs 2 and
    /// 0, and moshling 1 on eggs 3 and 1.
    /// </summary>
    protected virtual IEnumerator CreateMoshlingViews()
    {
        ShuffleMoshlingEggIndices();

        int index = 0;
        for (int i = 0; i < _eggInstances.Count / 2; i++)
        {
            MoshlingInfo info = _moshlings[i];

            SetupEgg(info, index);
            SetupEgg(info, index + 1);
            index += 2;

            yield return new WaitForEndOfFrame();
        }
        Debug.Log("[EggMatchMiniGame] CreateMoshlingViews Finished !");
        _interactionEnabled = true;
    }
    protected void ShuffleMoshlingEggIndices()
    {
        _moshlingOrder = new List<int>();
        for (var i = 0; i < _eggInstances.Count; i++)
        {
            _moshlingOrder.Add(i);
        }
        _moshlingOrder.Shuffle();
    }
    /// <summary>
    /// The lambda captures index and resolves its egg through _moshlingOrder on every tap, so the
    /// map must not change while these eggs are live.
    /// </summary>
    protected void SetupEgg(MoshlingInfo info, int index)
    {
        _eggInstances[_moshlingOrder[index]].Setup(info, index);
        _eggInstances[_moshlingOrder[index]].onClick.AddListener(() =>
        {
            if (_interactionEnabled && !_isGameOver)
            {
                _eggInstances[_moshlingOrder[index]].selected = true;
                _eggInstances[_moshlingOrder[index]].OpenEgg();
                _chosenEggs.Add(_eggInstances[_moshlingOrder[index]]);
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggMatchMiniGameView.eggTapSound));
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggMatchMiniGameView.eggOpenSound));
                // Input switches off as soon as this count is reached, so further taps are ignored
                // until the comparison empties the list.
                if (_chosenEggs.Count == _eggsToPickBeforeCompare)
                {
                    ReadyToCompareEggs();
                }
            }
        });
    }
    void ReadyToCompareEggs()
    {
        // Blocks extra picks while the coroutine waits; the comparison turns input back on.
        _interactionEnabled = false;
        // A guess is counted when the pick completes, whether or not it matches.
        IncreaseTotalGuessesCounter();
        StartCoroutine(WaitForEggToOpen());
    }
    protected virtual void IncreaseTotalGuessesCounter()
    {
        _totalGuesses++;
    }
    protected virtual IEnumerator WaitForEggToOpen()
    {
        // Polls once per frame until both chosen eggs report open.
        while (!_chosenEggs[0].open || !_chosenEggs[1].open)
        {
            yield return null;
        }
        CompareChosenEggs();
    }
    protected virtual void CompareChosenEggs()
    {
        if (_chosenEggs[0] == _chosenEggs[1])
            EggsMatchedSuccess();
        else
            EggsMatchedFailed();

        // The list is cleared only after the success or failure handlers, because both loop over
        // it.
        _chosenEggs.Clear();

        _interactionEnabled = true;
    }
    protected void EggsMatchedSuccess()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggMatchMiniGameView.eggMatchedSound,0.7f));
        
        // Each matched egg adds one, so a pair adds two to the grid count.
        for (int i = 0; i < _chosenEggs.Count; i++)
        {
            _chosenEggs[i].SetMatched(true);
            _totalEggsOpenInGrid++;
        }

        // The hook runs before the completion check, so a mode can tally the final pair of a grid.
        AdditionalActionOnEggsMatchedSuccess();

        if (IsGridCompleted())
        {
            HandleGridClearedComplete();
        }
    }
    protected virtual void AdditionalActionOnEggsMatchedSuccess()
    {

    }
    protected virtual bool IsGridCompleted()
    {
        // With 6 eggs, this becomes true after the third matched pair.
        return _totalEggsOpenInGrid >= _eggInstances.Count;
    }
    protected virtual void EggsMatchedFailed()
    {
        for (int i = 0; i < _chosenEggs.Count; i++)
        {
            _chosenEggs[i].CloseEgg();
        }
    }
    /// <summary>
    /// Advances the level, resets the per-grid state and destroys every egg. CreateEggs and a new
    /// moshling pass must follow before play can resume.
    /// </summary>
    protected void ClearCurrentEggsGrid()
    {
        _currentGridLevel++;
        _totalEggsOpenInGrid = 0;
        _moshlingOrder.Clear();
        _chosenEggs.Clear();
        for (int i = 0; i < _eggInstances.Count; i++)
        {
            GameObject.Destroy(_eggInstances[i].gameObject);
        }
        _eggInstances.Clear();
    }
    /// <summary>
    /// The base version only stops input; each mode decides whether the game ends or a new grid
    /// starts.
    /// </summary>
    protected virtual void HandleGridClearedComplete()
    {
        Debug.Log("[EggMatchMiniGame] HandleGridClearedComplete");
        _interactionEnabled = false;
    }
    /// <summary>
    /// Per-tick hook, empty here; the controller calls it from UpdateArea while a mode is active.
    /// </summary>
    public virtual void UpdateRoundTime()
    {
        
    }
}

/*
 * Set mode puts each moshling on one egg and judges every single tap alone: a tap succeeds if the
 * egg's set equals the target set, which comes from the first set moshling. Four correct taps end
 * the game and report the guess total. A wrong tap closes every open egg and resets progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EggMatchSet : EggMatchBaseMiniGame
{
    private string _setNameToMatch;

    public void Setup(EggMatchMiniGameView eggMatchMiniGameView, List<MoshlingInfo> setMoshlingInfo, List<MoshlingInfo> uniqueMoshlingInfo, System.Action<int> gameCompleted)
    {
        Debug.Log("[EggMatchSet] Setup");

        // Calls the inherited base Setup with no moshling list, because the eggs here are filled
        // from the two lists given to CreateSetMoshlingViews.
        Setup(eggMatchMiniGameView, null, gameCompleted);

        TriggerAnalytics("set");

        
        ShowTimer(false);
        _setNameToMatch = setMoshlingInfo[0].setName;
        // One tap makes one guess, and WaitForEggToOpen below waits only on that single egg.
        _eggsToPickBeforeCompare = 1;

        _numberOfEggs = 6;
        CreateEggs();
        StartCoroutine(CreateSetMoshlingViews(setMoshlingInfo,uniqueMoshlingInfo));

        ShowTutorial();
    }
    protected override void ShowTutorial()
    {
        // The generator supplies the target set name to the tutorial when asked for parameters.
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_minigame_match_set", new Tutorials.TutorialParamsGenerator(() => 
        {
            return new object[]{_setNameToMatch};
        })));
    }
    /// <summary>
    /// Fills logical slots in sequence, set moshlings first, one egg each. The two lists together
    /// must not exceed the six eggs, because each slot indexes the shuffled map.
    /// </summary>
    private IEnumerator CreateSetMoshlingViews(List<MoshlingInfo> setMoshlingInfo, List<MoshlingInfo> uniqueMoshlingInfo)
    {
        ShuffleMoshlingEggIndices();

        int index = 0;
        for (int i = 0; i < setMoshlingInfo.Count; i++)
        {
            SetupEgg(setMoshlingInfo[i], index);
            index++;
            yield return new WaitForEndOfFrame();
        }
        for (int i = 0; i < uniqueMoshlingInfo.Count; i++)
        {
            SetupEgg(uniqueMoshlingInfo[i], index);
            index++;
            yield return new WaitForEndOfFrame();
        }
        Debug.Log("[EggMatchSet] CreateSetMoshlingViews Finished");
        _interactionEnabled = true;
    }
    protected override IEnumerator WaitForEggToOpen()
    {
        while (!_chosenEggs[0].open)
        {
            yield return null;
        }
        CompareChosenEggs();
    }
    protected override void CompareChosenEggs()
    {
        Debug.Log("[EggMatchSet] CompareChosenEggs : " + _chosenEggs[0].setName);
        if (_chosenEggs[0].setName == _setNameToMatch)
            EggsMatchedSuccess();
        else
            EggsMatchedFailed();

        _chosenEggs.Clear();

        _interactionEnabled = true;
    }
    protected override void EggsMatchedFailed()
    {
        Debug.Log("[EggMatchSet] EggsMatchedFailed");
        // Closes every open egg, including earlier correct picks, so four set eggs must be found
        // without a miss in between.
        for (int i = 0; i < _eggInstances.Count; i++)
        {
            if (_eggInstances[i].open)
            {
                _eggInstances[i].CloseEgg();
            }
        }
        _totalEggsOpenInGrid = 0;
    }
    protected override bool IsGridCompleted()
    {
        // Each correct tap counts one egg, so four correct taps complete the game.
        return _totalEggsOpenInGrid >= 4;
    }
    protected override void IncreaseTotalGuessesCounter()
    {
        base.IncreaseTotalGuessesCounter();
        SetCounterText(_totalGuesses.ToString());
    }
    protected override void HandleGridClearedComplete()
    {
        base.HandleGridClearedComplete();

        _isGameOver = true;
        _gameCompleted(_totalGuesses);
    }
}

/*
 * Time-attack mode of the egg-match mini game: a 30-second countdown that gains one second per
 * matched pair and three per cleared grid, where each new grid holds more eggs. Setup pauses the
 * timer, runs the base setup, shows the timer and tutorial, and builds the first grid.
 * UpdateRoundTime then counts down every frame while unpaused. When time runs out, the completion
 * callback receives the bonus seconds earned rather than the time played.
 */
using System.Collections.Generic;
using UnityEngine;

public class EggMatchTime : EggMatchBaseMiniGame
{
    private const float TOTAL_GAME_TIME = 30;

    private const float BONUS_TIME_FOR_PAIR_FOUND = 1;
    private const float BONUS_TIME_FOR_LEVEL_CLEARED = 3;
    
    private bool _isTimerPause;
    private float _roundTime;
    private float _secondsAccumulated;

    public override void Setup(EggMatchMiniGameView eggMatchMiniGameView, List<MoshlingInfo> moshlings,
        System.Action<int> gameCompleted)
    {
        Debug.Log("[EggMatchTime] Setup ");
        // Paused before base setup, so UpdateRoundTime does nothing until the first grid is built.
        _isTimerPause = true;
        
        base.Setup(eggMatchMiniGameView, moshlings, gameCompleted);
        
        TriggerAnalytics("time");
        
        ShowTimer(true);
        
        _roundTime = TOTAL_GAME_TIME;
        _secondsAccumulated = 0;
        
        InitTimeMode();
        ShowTutorial();
    }

    private void InitTimeMode()
    {
        // Grid levels 0, 1 and 2 get 4, 6 and 8 eggs, and any higher level gets 10.
        switch (_currentGridLevel)
        {
            case 0: _numberOfEggs = 4;
                break;
            
            case 1: _numberOfEggs = 6;
                break;
            
            case 2: _numberOfEggs = 8;
                break;
            
            default: _numberOfEggs = 10;
                break;
        }
        
        CreateEggs();
        
        StartCoroutine(CreateMoshlingViews());
        
        // Unpausing here restarts the countdown after every new grid.
        _isTimerPause = false;
    }

    /// <summary>
    /// The same bonus is shown in the view as whole seconds, extends the round and adds to the
    /// final score.
    /// </summary>
    private void AddExtraTime(bool isLevelCleared = false)
    {
        float pointsToAdd;
        if (isLevelCleared)
        {
            pointsToAdd = BONUS_TIME_FOR_LEVEL_CLEARED;
        }
        else
        {
            pointsToAdd = BONUS_TIME_FOR_PAIR_FOUND;
        }
        _eggMatchMiniGameView.eggMatchTimerView.AddSeconds((int) pointsToAdd);
        _secondsAccumulated += pointsToAdd;
        _roundTime += pointsToAdd;
    }

    public override void UpdateRoundTime()
    {
        if (_isTimerPause)
        {
            return;
        }
        
        _roundTime -= Time.deltaTime;
        // The bar shows time left as a fraction of 30 s, so 15 s left gives 0.5; bonuses can push
        // the fraction above 1.
        _eggMatchMiniGameView.eggMatchTimerView.UpdateTimer(_roundTime / TOTAL_GAME_TIME);

        if (_roundTime <= 0)
        {
            TimeModeGameEnd();
        }
    }
    
    private void TimeModeGameEnd()
    {
        _roundTime = 0;
        _interactionEnabled = false;
        _isTimerPause = true;
        _isGameOver = true;
        // The score is the bonus seconds alone: five pairs and one cleared grid give 5 + 3 = 8.
        _gameCompleted((int) _secondsAccumulated);
    }
    
    protected override void AdditionalActionOnEggsMatchedSuccess()
    {
        AddExtraTime();
    }

    protected override void HandleGridClearedComplete()
    {
        base.HandleGridClearedComplete();
        // The timer stays paused while the old grid is cleared and the next one is built, until
        // InitTimeMode unpauses it.
        _isTimerPause = true;
        ClearCurrentEggsGrid();
        AddExtraTime(true);
        InitTimeMode();
    }
}

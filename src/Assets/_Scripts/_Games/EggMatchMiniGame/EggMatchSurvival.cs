/*
 * Survival mode grows the grid from 4 to 6 to 8 eggs and replaces each cleared grid with a new
 * one. It ends when lives run out and reports the matched pairs counted across all grids.
 */
using System.Collections.Generic;
using UnityEngine;

public class EggMatchSurvival : EggMatchBaseMiniGame
{
    const int SURVIVAL_TOTAL_LIVES = 5;
    private int _totalLives;
    /// <summary>
    /// The first miss on each grid costs no life; InitSurvivalMode resets this flag for every new
    /// grid.
    /// </summary>
    private bool _isFreeGuess;
    private int _totalMatchedPairs;

    public override void Setup(EggMatchMiniGameView eggMatchMiniGameView, List<MoshlingInfo> moshlings, System.Action<int> gameCompleted)
    {
        Debug.Log("[EggMatchSurvival] Setup ");
        base.Setup(eggMatchMiniGameView, moshlings, gameCompleted);

        TriggerAnalytics("survival");

        
        _totalMatchedPairs = 0;
        ShowTimer(false);
        _totalLives = SURVIVAL_TOTAL_LIVES;
        // A lives display replaces the guess counter in this mode.
        _eggMatchMiniGameView.counterText.enabled = false;
        _eggMatchMiniGameView.livesView.Init(_totalLives);

        InitSurvivalMode();

        ShowTutorial();
    }
    private void InitSurvivalMode()
    {
        _isFreeGuess = true;

        switch (_currentGridLevel)
        {
            case 0:
                _numberOfEggs = 4;
                break;
            case 1:
                _numberOfEggs = 6;
                break;
            default:
                _numberOfEggs = 8;
                break;
        }

        CreateEggs();
        StartCoroutine(CreateMoshlingViews());
    }
    protected override void EggsMatchedFailed()
    {
        base.EggsMatchedFailed();
        LoseLife();
    }
    void LoseLife()
    {
        if (_isFreeGuess)
        {
            _isFreeGuess = false;
        }
        else
        {
            _totalLives--;
            _eggMatchMiniGameView.livesView.UpdateLifeCount(_totalLives);
        }

        // With 5 lives, the free miss followed by five further misses ends the game.
        if (_totalLives <= 0) //Game Over
        {
            _interactionEnabled = false;
            _isGameOver = true;
            _gameCompleted(_totalMatchedPairs);
        }
    }
    protected override void AdditionalActionOnEggsMatchedSuccess()
    {
        _totalMatchedPairs++;
    }
    protected override void HandleGridClearedComplete()
    {
        base.HandleGridClearedComplete();
                
        ClearCurrentEggsGrid();
        InitSurvivalMode();
    }
}

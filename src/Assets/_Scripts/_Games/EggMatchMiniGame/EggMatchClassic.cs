/*
 * Classic mode gives each moshling two eggs and shows the guess count; clearing the whole grid
 * ends the game and reports the guess total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EggMatchClassic : EggMatchBaseMiniGame {
	public override void Setup(EggMatchMiniGameView eggMatchMiniGameView, List<MoshlingInfo> moshlings, System.Action<int> gameCompleted)
    {
        Debug.Log("[EggMatchClassic] Setup");
        
        base.Setup(eggMatchMiniGameView, moshlings, gameCompleted);

        TriggerAnalytics("classic");

        ShowTimer(false);

        // Two eggs per moshling. This must be set before CreateEggs sizes the grid.
        _numberOfEggs = moshlings.Count * 2;
        CreateEggs();
        StartCoroutine(CreateMoshlingViews());

        ShowTutorial();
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

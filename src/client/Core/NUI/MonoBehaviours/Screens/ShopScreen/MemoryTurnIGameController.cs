/*
 * Sliding puzzle variant that counts player moves and reports failure when too many are used, with
 * the scramble speed set to 1.
 */
using System;
using UnityEngine;

public class MemoryPuzzleMinigame : SlidingPuzzleMinigame {
    private int _totalMovesMade;
    private int _maxMovesAllowed;

    private Action _onPuzzleFailed;

    public void Setup(int totalScrambleMoves, int gridSize, Action onPuzzleCompleted, Action onPuzzleFailed, Action onSetupCompleted) {
        // Allows two moves beyond the scramble count: 6 scramble moves give a limit of 8, so
        // failure fires after an unsolved 9th move.
        _maxMovesAllowed = totalScrambleMoves + 2;
        _onPuzzleFailed = onPuzzleFailed;
        AI_MOVE_SPEED = 1;
        base.Setup(totalScrambleMoves, gridSize, onPuzzleCompleted, onSetupCompleted);
    }

    public override void OnPlayerMoveTile(Tile tile) {
        MoveTiles(tile, _emptyTile, PLAYER_MOVE_SPEED, OnPlayerTilesMoveCompleted);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _slideSound, 1f));
        _totalMovesMade++;
    }

    private void OnPlayerTilesMoveCompleted() {
        if (IsPuzzleCompleted()) {
            _emptyTile.RevealHiddenTile();
            _onPuzzleCompleted();
        } else if (_totalMovesMade > _maxMovesAllowed) {
            _onPuzzleFailed();
        } else {
            _lockPlayerInput = false;
        }
    }
}

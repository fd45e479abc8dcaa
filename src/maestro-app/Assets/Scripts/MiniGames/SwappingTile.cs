/*
 * Handles input for one swap-puzzle tile. Releasing a tile while nothing is selected makes it the
 * target. With a target selected, pressing and releasing a tile swaps the two tiles' world
 * positions, unlocks input, notifies the puzzle and clears the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SwappingTile : Tile, IPointerDownHandler, IPointerUpHandler
{
    private SwapPuzzleMinigame _tileSwapGame = null;

    public void Setup(SwapPuzzleMinigame tileSwapGame, Vector2 gridPosition)
    {
        _tileSwapGame = tileSwapGame;
        Init(gridPosition);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_tileSwapGame.LockPlayerInput)
        {
            _positionBeforeMove = transform.position;
        }

        // Pressing while a target is selected takes the lock, and OnPointerUp needs that lock to
        // perform the swap.
        if (_tileSwapGame.TargetTile != null)
            _tileSwapGame.LockPlayerInput = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_tileSwapGame.TargetTile == null && !_tileSwapGame.LockPlayerInput)
        {
            _tileSwapGame.SetTargetTile(this);
        }
        else if (_tileSwapGame.LockPlayerInput && _tileSwapGame.TargetTile != null)
        {
            transform.position = _tileSwapGame.TargetTile.transform.position;
            _tileSwapGame.TargetTile.transform.position = _positionBeforeMove;
            // Input is unlocked before the puzzle is notified, because the puzzle's move-completed
            // handler does not unlock it.
            _tileSwapGame.LockPlayerInput = false;
            _tileSwapGame.OnPlayerMoveTile(this);
            _tileSwapGame.SetTargetTile(null);
        }
    }
}

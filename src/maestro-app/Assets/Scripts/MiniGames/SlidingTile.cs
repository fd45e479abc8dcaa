/*
 * Handles input on one tile of the sliding puzzle. Pointer down locks the puzzle's input and
 * records the start position, the empty tile's position as the target, and the direction from
 * CanTileMove. While the pointer is held and has moved a little, Update drags the tile along that
 * one axis, clamped between start and target. Pointer up either snaps the tile back, when the drag
 * covered less than 35% of the distance, or hands the move to the puzzle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class SlidingTile : Tile, IPointerDownHandler, IPointerUpHandler
{
    private SlidingPuzzleMinigame _slidingPuzzleMinigame = null;
    private bool _isEmpty;
    /// <summary>
    /// Direction from CanTileMove, or -1 when the tile has no empty neighbour.
    /// </summary>
    private int _moveDirection;
    private bool _dragging;
    private bool _mouseDown;
    private Vector3 _mouseStartPoint;

    public bool IsEmpty { get { return _isEmpty; } }

    public void Setup(SlidingPuzzleMinigame slidingPuzzleMinigame, Vector2 gridPosition, bool isEmpty = false)
    {
        _slidingPuzzleMinigame = slidingPuzzleMinigame;
        _isEmpty = isEmpty;

        if (_isEmpty)
        {
            // The empty tile keeps its image piece but is drawn fully transparent until
            // RevealHiddenTile.
            _rawImage.color = new Color(1, 1, 1, 0);
        }

        Init(gridPosition);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The empty tile never starts a move, and no second tile can start one while a move holds
        // the lock.
        if (!_slidingPuzzleMinigame.LockPlayerInput && !_isEmpty)
        {
            _slidingPuzzleMinigame.LockPlayerInput = true;
            _mouseDown = true;

            _mouseStartPoint = Input.mousePosition;

            _moveDirection = _slidingPuzzleMinigame.CanTileMove(this);
            // A tile with no empty neighbour still takes the lock here, and OnPointerUp releases
            // it in the -1 branch.
            _positionBeforeMove = transform.position;
            Tile emptyTile = _slidingPuzzleMinigame.EmptyTile;
            _targetMovePostion = emptyTile.transform.position;
        }
    }

    public void Update()
    {
        if (_mouseDown)
        {
            if (_dragging)
            {
                // ScreenToWorldPoint converts the pointer so it can be compared with the tile's
                // world positions. Only the axis of _moveDirection is applied, and with -1 no case
                // matches, so the tile stays put.
                Vector3 currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                switch (_moveDirection)
                {
                    case SlidingPuzzleMinigame.MOVE_LEFT:
                        DoDragLeft(currentPosition);
                        break;
                    case SlidingPuzzleMinigame.MOVE_RIGHT:
                        DoDragRight(currentPosition);
                        break;
                    case SlidingPuzzleMinigame.MOVE_UP:
                        DoDragUp(currentPosition);
                        break;
                    case SlidingPuzzleMinigame.MOVE_DOWN:
                        DoDragDown(currentPosition);
                        break;
                }
            }
            else if (IsPointerBeingDragged())
            {
                _dragging = true;
            }
        }
    }

    private bool IsPointerBeingDragged()
    {
        // Dragging starts once the pointer has moved more than 0.5 screen pixels from the press
        // point; any smaller movement counts as a tap.
        return (_mouseStartPoint - Input.mousePosition).magnitude > 0.5f;
    }

    private void DoDragLeft(Vector3 mousePosition)
    {
        Vector3 newPos = transform.position;
        newPos.x = mousePosition.x;

        // Clamps the tile so it never passes the empty cell or goes back beyond its starting cell.
        // The other three drag methods do the same on their own axis and sign.
        if (newPos.x <= _targetMovePostion.x)
        {
            transform.position = _targetMovePostion;
        }
        else if (newPos.x >= _positionBeforeMove.x)
        {
            transform.position = _positionBeforeMove;
        }
        else
        {
            transform.position = newPos;
        }
    }

    private void DoDragRight(Vector3 mousePosition)
    {
        Vector3 newPos = transform.position;
        newPos.x = mousePosition.x;

        if (newPos.x >= _targetMovePostion.x)
        {
            transform.position = _targetMovePostion;
        }
        else if (newPos.x <= _positionBeforeMove.x)
        {
            transform.position = _positionBeforeMove;
        }
        else
        {
            transform.position = newPos;
        }
    }

    private void DoDragUp(Vector3 mousePosition)
    {
        Vector3 newPos = transform.position;
        newPos.y = mousePosition.y;

        if (newPos.y >= _targetMovePostion.y)
        {
            transform.position = _targetMovePostion;
        }
        else if (newPos.y <= _positionBeforeMove.y)
        {
            transform.position = _positionBeforeMove;
        }
        else
        {
            transform.position = newPos;
        }
    }

    private void DoDragDown(Vector3 mousePosition)
    {
        Vector3 newPos = transform.position;
        newPos.y = mousePosition.y;

        if (newPos.y <= _targetMovePostion.y)
        {
            transform.position = _targetMovePostion;
        }
        else if (newPos.y >= _positionBeforeMove.y)
        {
            transform.position = _positionBeforeMove;
        }
        else
        {
            transform.position = newPos;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_mouseDown)
        {
            _mouseDown = false;

            if (_moveDirection != -1)
            {
                // A tap without dragging always counts as a move, while a drag is checked against
                // the 35% threshold.
                if (_dragging && WasMoveCanceled())
                {
                    // Snaps back over 0.25 seconds and unlocks only after the tween ends, so no
                    // other tile can be grabbed mid-snap.
                    gameObject.transform.DOMove(_positionBeforeMove, 0.25f)
                            .OnComplete(() => {
                                _slidingPuzzleMinigame.LockPlayerInput = false;
                            });
                }
                else
                {
                    _slidingPuzzleMinigame.OnPlayerMoveTile(this);
                }
            }
            else
            {
                _slidingPuzzleMinigame.LockPlayerInput = false;
            }

            // Reset here so the next press starts out as a tap.
            _dragging = false;
        }
    }

    private bool WasMoveCanceled()
    {
        bool cancelMove = true;
        float distance = 0;
        float totalDistanceToMove = 0;

        if (_moveDirection == SlidingPuzzleMinigame.MOVE_LEFT
         || _moveDirection == SlidingPuzzleMinigame.MOVE_RIGHT)
        {
            distance = System.Math.Abs(transform.position.x - _positionBeforeMove.x);
            totalDistanceToMove = System.Math.Abs(_positionBeforeMove.x - _targetMovePostion.x);
        }
        else if (_moveDirection == SlidingPuzzleMinigame.MOVE_DOWN
              || _moveDirection == SlidingPuzzleMinigame.MOVE_UP)
        {
            distance = System.Math.Abs(transform.position.y - _positionBeforeMove.y);
            totalDistanceToMove = System.Math.Abs(_positionBeforeMove.y - _targetMovePostion.y);
        }

        // For example, with cells 2 units apart the threshold is 0.7: a drag of 0.6 is cancelled
        // and a drag of 0.8 completes. If start and target coincide, both distances are 0 and the
        // move is not cancelled.
        if (distance >= (totalDistanceToMove * 0.35))
        {
            cancelMove = false;
        }

        return cancelMove;
    }

    public void RevealHiddenTile()
    {
        _rawImage.color = new Color(1, 1, 1, 1);
    }
}

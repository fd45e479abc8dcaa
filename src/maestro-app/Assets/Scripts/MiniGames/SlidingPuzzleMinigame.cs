/*
 * Sliding puzzle built on TilesMinigame. The tiles are laid out row by row into a grid, and one of
 * them becomes the invisible empty tile. Scrambling repeatedly slides a random neighbour of the
 * empty tile into it and never moves the empty tile straight back to where it just was.
 * SlidingTile asks CanTileMove for a direction and then calls OnPlayerMoveTile. After each player
 * move the puzzle either reports completion and reveals the empty tile, or unlocks input again.
 */
using DG.Tweening;
using UnityEngine;

public class SlidingPuzzleMinigame : TilesMinigame
{
    public const int MOVE_LEFT = 0;
    public const int MOVE_RIGHT = 1;
    public const int MOVE_UP = 2;
    public const int MOVE_DOWN = 3;

    protected const float PLAYER_MOVE_SPEED = 0.25f;
    /// <summary>
    /// Tween durations in seconds for DOMove; scramble moves run faster than player moves.
    /// </summary>
    protected float AI_MOVE_SPEED = 0.1f;

    /// <summary>
    /// Position of the empty tile before the last scramble move. It starts at (-1, -1), outside any
    /// grid, so it never rejects the first candidate.
    /// </summary>
    private Vector2 _previousScrambleTilePosition = new Vector2(-1, -1);

    protected SlidingTile _emptyTile;
    public Tile EmptyTile { get { return _emptyTile; } }

    private int[] _validStartIndex;

    public override void Setup(int totalScrambleMoves, int gridSize, System.Action onPuzzleCompleted, System.Action onSetupCompleted)
    {
        // This array has a single entry, so GetRandomStartIndex always returns _gameWidth - 1.
        // With the row-by-row fill in InitTiles, that tile sits at grid (_gameWidth - 1, 0). The
        // array is set before base.Setup runs.
        _validStartIndex = new int[] { _gameWidth - 1 };
        
        base.Setup(totalScrambleMoves, gridSize, onPuzzleCompleted, onSetupCompleted);
    }

    protected override void Init()
    {
        InitTiles();

        // Every tile has copied its piece of the rendered image by this point, so the renderer can
        // release its texture and destroy itself. The grid layout is switched off so it no longer
        // positions the tiles that are about to be tweened.
        _texturesTilesRenderer.Dispose();
        _gridLayoutGroup.enabled = false;
        _onSetupCompleted();
    }

    private void InitTiles()
    {
        // Tiles fill along x first, then y. On a 3-wide grid, index 4 goes to (1, 1) and index 5
        // goes to (2, 1).
        _tileGameDisplay = new Tile[_gameWidth, _gameHeight];
        int x = 0;
        int y = 0;

        bool isEmpty;
        int emptyIndex = GetRandomStartIndex();

        for (int i = 0; i < _tiles.Count; i++)
        {
            if (i == emptyIndex)
            {
                isEmpty = true;
                _emptyTile = _tiles[i] as SlidingTile;
            }
            else
            {
                isEmpty = false;
            }
            _tileGameDisplay[x, y] = _tiles[i];
            (_tileGameDisplay[x, y] as SlidingTile).Setup(this, new Vector2(x, y), isEmpty);
            // Reads this tile's 180-pixel block of the rendered image, so the renderer's texture
            // must still be active here.
            _texturesTilesRenderer.SplitTextureToTile(_tiles[i]);
            x++;

            if (x > _gameWidth - 1)
            {
                x = 0;
                y++;
            }
        }
    }

    private int GetRandomStartIndex()
    {
        if (_validStartIndex.Length == 1)
            return _validStartIndex[0];
        else
            return _validStartIndex[Random.Range(0, _validStartIndex.Length)];
    }

    protected override void GeneratePuzzle()
    {
        base.GeneratePuzzle();

        GetRandomTile();
    }

    private void GetRandomTile()
    {
        // Picks one random neighbour of the empty tile. If it is off the grid or is the previous
        // empty position, the method calls itself again until a usable neighbour comes up.
        Vector2 randGridPosition = GetRandomTileGridPosition();

        if (IsTileGridPositionValid(randGridPosition))
        {
            MoveRandomTile(randGridPosition);
        }
        else
        {
            GetRandomTile();
        }
    }

    private Vector2 GetRandomTileGridPosition()
    {
        Vector2 newPos;

        // Random.Range(0, 4) returns 0 to 3, so the default branch is never taken. Here the
        // direction constants only select an offset from the empty tile.
        switch (Random.Range(0, 4))
        {
            case (MOVE_LEFT):
                newPos = new Vector2(_emptyTile.GridPosition.x, _emptyTile.GridPosition.y + 1);
                break;

            case (MOVE_RIGHT):
                newPos = new Vector2(_emptyTile.GridPosition.x, _emptyTile.GridPosition.y - 1);
                break;

            case (MOVE_UP):
                newPos = new Vector2(_emptyTile.GridPosition.x + 1, _emptyTile.GridPosition.y);
                break;

            case (MOVE_DOWN):
                newPos = new Vector2(_emptyTile.GridPosition.x - 1, _emptyTile.GridPosition.y);
                break;

            default:
                newPos = new Vector2(-1, -1);
                break;
        }

        return newPos;
    }

    private bool IsTileGridPositionValid(Vector2 randGridPosition)
    {
        if (randGridPosition.x < 0 || randGridPosition.x >= _gameWidth)
        {
            return false;
        }
        if (randGridPosition.y < 0 || randGridPosition.y >= _gameHeight)
        {
            return false;
        }
        // Rejecting the last empty position keeps a scramble move from undoing the one before it.
        if (randGridPosition == _previousScrambleTilePosition)
        {
            return false;
        }

        return true;
    }

    protected virtual void MoveRandomTile(Vector2 randTileGridPosition)
    {
        // Stored before MoveTiles so that the next candidate is compared against where the empty
        // tile was before this move.
        _previousScrambleTilePosition = _emptyTile.GridPosition;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _slideSound, 1f));
        MoveTiles(_emptyTile, _tileGameDisplay[(int)randTileGridPosition.x, (int)randTileGridPosition.y], AI_MOVE_SPEED, RandomMoveCompleted);
    }

    public override void OnPlayerMoveTile(Tile tile)
    {
        base.OnPlayerMoveTile(tile);
        MoveTiles(tile, _emptyTile, PLAYER_MOVE_SPEED, OnPlayerTilesMoveCompleted);
    }

    /// <summary>
    /// Checks left, right, up and down in that order and returns the first direction whose
    /// neighbouring cell holds the empty tile, or -1 if no neighbour is empty. SlidingTile uses the
    /// result to pick the drag axis.
    /// </summary>
    public override int CanTileMove(Tile tile)
    {
        if (CheckMoveLeft(tile))
        {
            return MOVE_LEFT;
        }
        if (CheckMoveRight(tile))
        {
            return MOVE_RIGHT;
        }
        if (CheckMoveUp(tile))
        {
            return MOVE_UP;
        }
        if (CheckMoveDown(tile))
        {
            return MOVE_DOWN;
        }
        return -1;
    }

    private void OnPlayerTilesMoveCompleted()
    {
        // On completion, input stays locked and the hidden tile becomes visible to show the full
        // picture; otherwise input is unlocked for the next move.
        if (IsPuzzleCompleted())
        {
            _emptyTile.RevealHiddenTile();
            _onPuzzleCompleted();
        }
        else
        {
            _lockPlayerInput = false;
        }
    }

    private bool CheckMoveLeft(Tile tile)
    {
        // Bounds are checked before indexing, so edge tiles never read outside _tileGameDisplay.
        if ((tile.GridPosition.x - 1) >= 0)
        {
            if ((_tileGameDisplay[(int)tile.GridPosition.x - 1, (int)tile.GridPosition.y] as SlidingTile).IsEmpty)
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckMoveRight(Tile tile)
    {
        if ((tile.GridPosition.x + 1) < _gameWidth)
        {
            if ((_tileGameDisplay[(int)tile.GridPosition.x + 1, (int)tile.GridPosition.y] as SlidingTile).IsEmpty)
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckMoveUp(Tile tile)
    {
        if ((tile.GridPosition.y + 1) < _gameHeight)
        {
            if ((_tileGameDisplay[(int)tile.GridPosition.x, (int)tile.GridPosition.y + 1] as SlidingTile).IsEmpty)
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckMoveDown(Tile tile)
    {
        if ((tile.GridPosition.y - 1) >= 0)
        {
            if ((_tileGameDisplay[(int)tile.GridPosition.x, (int)tile.GridPosition.y - 1] as SlidingTile).IsEmpty)
            {
                return true;
            }
        }
        return false;
    }
}

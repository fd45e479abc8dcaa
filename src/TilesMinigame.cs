/*
 * Base for a sliding-tile puzzle on a square grid. Setup fills a GridLayoutGroup with tile
 * instances and asks the textures renderer to render, passing Init as the callback; player input
 * stays locked until EnableClicks. ScramblePuzzle starts a chain: GeneratePuzzle runs, each
 * finished move calls RandomMoveCompleted, and that calls GeneratePuzzle again until the scramble
 * count reaches the total. MoveTiles swaps two tiles both on screen and in the _tileGameDisplay
 * grid, and IsPuzzleCompleted checks every tile. Init, GeneratePuzzle and CanTileMove have empty
 * or minimal bodies here, so their behaviour comes from overrides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class TilesMinigame: MonoBehaviour
{
    [SerializeField]
    protected TexturesTilesRenderer _texturesTilesRenderer;

    [SerializeField]
    protected GridLayoutGroup _gridLayoutGroup;

    [SerializeField]
    protected Tile _tilePrefab;

    [SerializeField]
    protected AudioClip _slideSound;

    /// <summary>
    /// Indexed as [x, y] by a tile's GridPosition. MoveTiles keeps it in step with each swap.
    /// </summary>
    protected Tile[,] _tileGameDisplay;

    protected List<Tile> _tiles;

    protected int _totalScrambleMoves;

    /// <summary>
    /// Counts GeneratePuzzle calls. RandomMoveCompleted compares it with _totalScrambleMoves to
    /// decide whether scrambling goes on.
    /// </summary>
    protected int _scrambleCount;

    protected bool _lockPlayerInput = false;
    public bool LockPlayerInput
    {
        get { return _lockPlayerInput; }
        set { _lockPlayerInput = value; }
    }

    protected Action _onPuzzleCompleted;

    protected Action _onSetupCompleted;

    protected Action _onScrambleCompleted;

    protected int _gameWidth = 3;

    protected int _gameHeight = 3;

    public virtual void Setup(int totalScrambleMoves, int gridSize, Action onPuzzleCompleted, Action onSetupCompleted)
    {
        _gameWidth = gridSize;
        _gameHeight = gridSize;
        _onPuzzleCompleted = onPuzzleCompleted;
        _onSetupCompleted = onSetupCompleted;
        _totalScrambleMoves = totalScrambleMoves;
        // Input stays locked through tile creation and rendering. Only EnableClicks clears it.
        _lockPlayerInput = true;

        CreateTiles();

        _texturesTilesRenderer.RenderObjectToTexture(Init, _gameWidth, _gameHeight);
    }

    private void CreateTiles()
    {
        // This is integer division: with gridSize 3 it gives 185, and the remainder is dropped
        // before the value becomes a float.
        float cellSize = 556 / _gameWidth;
        _gridLayoutGroup.cellSize = new Vector2(cellSize, cellSize);
        _gridLayoutGroup.constraintCount = _gameWidth;

        _tiles = new List<Tile>();
        Tile tile;
        for (int i = 0; i < _gameWidth * _gameHeight; i++)
        {
            tile = Instantiate(_tilePrefab);
            tile.transform.SetParent(_gridLayoutGroup.transform, false);
            _tiles.Add(tile);
        }
    }

    protected virtual void Init()
    {}

    public void ScramblePuzzle(Action onScrambleCompleted)
    {
        _onScrambleCompleted = onScrambleCompleted;
        GeneratePuzzle();
    }

    protected virtual void GeneratePuzzle()
    {
        // The scramble loop in RandomMoveCompleted ends only when this count reaches
        // _totalScrambleMoves.
        _scrambleCount += 1;
    }

    public virtual int CanTileMove(Tile tile)
    {
        return 0;
    }

    public virtual void OnPlayerMoveTile(Tile tile)
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _slideSound, 1f));
    }

    public void EnableClicks()
    {
        _lockPlayerInput = false;
    }

    public void Dispose()
    {
        _tiles = null;
        _tileGameDisplay = null;
    }

    protected void MoveTiles(Tile currentTile, Tile destinationTile, float speed, TweenCallback onTilesMoveCompleted)
    {
        // The destination's grid position and pre-move position are copied into locals first. This
        // way currentTile is sent to where destinationTile stood, even though destinationTile is
        // moved before it. Only currentTile's move receives onTilesMoveCompleted, so the callback
        // follows that tween.
        Vector2 currentTileGridPosition = destinationTile.GridPosition;
        Vector3 currentTileOldPosition = destinationTile.PositionBeforeMove;
        destinationTile.MoveTo(currentTile.GridPosition, currentTile.PositionBeforeMove, speed, null);
        _tileGameDisplay[(int)currentTile.GridPosition.x, (int)currentTile.GridPosition.y] = destinationTile;

        currentTile.MoveTo(currentTileGridPosition, currentTileOldPosition, speed, onTilesMoveCompleted);
        _tileGameDisplay[(int)currentTileGridPosition.x, (int)currentTileGridPosition.y] = currentTile;
    }

    protected void RandomMoveCompleted()
    {
        // With _totalScrambleMoves set to 10, each finished move starts another GeneratePuzzle
        // until the count reaches 10. After that, _onScrambleCompleted runs once.
        if (_scrambleCount < _totalScrambleMoves)
        {
            GeneratePuzzle();
            return;
        }
        _onScrambleCompleted.Invoke();
    }

    protected bool IsPuzzleCompleted()
    {
        // An empty tile list counts as completed.
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (!_tiles[i].IsInCorrectPosition)
                return false;
        }
        return true;
    }
}

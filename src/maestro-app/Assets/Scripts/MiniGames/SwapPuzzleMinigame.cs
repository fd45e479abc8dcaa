/*
 * Swap version of the tile game. Tiles are laid out row by row, and scrambling exchanges two
 * random tiles at a time with zero-duration tweens. The player swaps tiles through SwappingTile by
 * selecting one tile, which is marked by an outline, and then another. After each player swap the
 * puzzle reports completion when IsPuzzleCompleted returns true.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class SwapPuzzleMinigame : TilesMinigame
{
    [SerializeField] private RectTransform _selectedOutline = null;

    private const float PLAYER_MOVE_SPEED = 0.0f;
    private const float AI_MOVE_SPEED = 0.0f;

    /// <summary>
    /// Pool of tile indices not yet used in a scramble swap. It is refilled with every index once
    /// one or none remain, so each swap takes two distinct indices. With 9 tiles, four swaps use
    /// eight indices and the fifth swap refills the pool first.
    /// </summary>
    private List<int> _possibleIndex = new List<int>();
    private SwappingTile _targetTile;
    public Tile TargetTile { get { return _targetTile; } }

    protected override void Init()
    {
        base.Init();
        InitTiles();

        _texturesTilesRenderer.Dispose();
        _gridLayoutGroup.enabled = false;
        _onSetupCompleted();
    }

    private void InitTiles()
    {
        _tileGameDisplay = new Tile[_gameWidth, _gameHeight];
        int x = 0;
        int y = 0;

        for (int i = 0; i < _tiles.Count; i++)
        {
            _tileGameDisplay[x, y] = _tiles[i];
            (_tileGameDisplay[x, y] as SwappingTile).Setup(this, new Vector2(x, y));
            _texturesTilesRenderer.SplitTextureToTile(_tiles[i]);
            x++;

            if (x > _gameWidth - 1)
            {
                x = 0;
                y++;
            }
        }
    }

    public void SetTargetTile(SwappingTile tile)
    {
        // A null tile clears the selection but leaves the outline where it was; OnPlayerMoveTile
        // hides the outline.
        if (tile != null)
        {
            PositionTileOutline(tile.GridPosition);
        }
        _targetTile = tile;
    }

    private void PositionTileOutline(Vector2 gridPosition)
    {
        // The outline moves 115 units per cell, so grid (2, 1) puts it at (230, 115).
        _selectedOutline.anchoredPosition = new Vector3(115f * gridPosition.x, 115f * gridPosition.y, 0);
        _selectedOutline.gameObject.SetActive(true);
    }

    protected override void GeneratePuzzle()
    {
        SwapTiles();

        base.GeneratePuzzle();
    }

    private void SwapTiles()
    {
        SwapRandomTiles();
    }

    private void SwapRandomTiles()
    {
        List<int> rand = new List<int>();
        if (_possibleIndex.Count <= 1)
        {
            _possibleIndex = new List<int>();
            for (int i = 0; i < _tiles.Count; i++)
            {
                _possibleIndex.Add(i);
            }
        }

        for (int i = 0; i < 2; i++)
        {
            int index = _possibleIndex[Random.Range(0, _possibleIndex.Count)];
            _possibleIndex.Remove(index);

            rand.Add(index);
        }

        MoveTiles(_tiles[rand[0]], _tiles[rand[1]], AI_MOVE_SPEED, RandomMoveCompleted);
    }

    public override void OnPlayerMoveTile(Tile tile)
    {
        base.OnPlayerMoveTile(tile);
        _selectedOutline.gameObject.SetActive(false);
        MoveTiles(tile, _targetTile, PLAYER_MOVE_SPEED, OnPlayerTilesMoveCompleted);
    }

    private void OnPlayerTilesMoveCompleted()
    {
        Debug.Log(IsPuzzleCompleted());
        if (IsPuzzleCompleted())
        {
            _onPuzzleCompleted();
        }
    }
}

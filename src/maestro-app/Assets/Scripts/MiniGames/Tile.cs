/*
 * Base for puzzle tiles. It holds the image piece, the tile's current and solved grid positions,
 * and the world position it last moved to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Tile : MonoBehaviour
{
    [SerializeField] protected RawImage _rawImage = null;
    [SerializeField] protected Button _button = null;

    protected Vector2 _correctGridPosition;
    public Vector2 GridPosition
    {
        get { return _gridPosition; }
    }
    protected Vector2 _gridPosition;

    public void SetTexture(Texture texture)
    {
        _rawImage.texture = texture;
    }

    protected Vector3 _positionBeforeMove;
    public Vector3 PositionBeforeMove { get {  return _positionBeforeMove; } }

    protected Vector3 _targetMovePostion;

    public bool IsInCorrectPosition
    {
        get { return _correctGridPosition == _gridPosition; }
    }

    protected void Init(Vector2 gridPosition)
    {
        // Both positions start equal, so each tile counts as correct where it was first laid out;
        // moves change only _gridPosition.
        _correctGridPosition = gridPosition;
        _gridPosition = gridPosition;

        _positionBeforeMove = transform.position;

        // The Button is made non-interactable, and the subclasses take input through their pointer
        // handlers.
        _button.interactable = false;
    }

    public void MoveTo(Vector2 newGridPosition, Vector3 objectPosition, float speed, TweenCallback OnMoveComplete)
    {
        gameObject.transform.DOMove(objectPosition, speed).OnComplete(OnMoveComplete);
        // The grid position and stored world position update as soon as the tween starts, not when
        // it completes.
        _gridPosition = newGridPosition;
        _positionBeforeMove = objectPosition;
    }
}

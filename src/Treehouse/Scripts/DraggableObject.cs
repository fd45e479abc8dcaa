using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Something the player presses and drags with a finger: an inventory icon, a piece of furniture in a room.
/// A press let go without moving is a tap; moving past a few pixels while pressed starts a drag, and the object then
/// follows the finger until it is lifted. globalDraggingEnabled stops every drag from starting (while a moshling is
/// dragged, or the inventory is locked), localDraggingEnabled this one's, and pointerEnabled stops it taking presses.
/// </summary>
public class DraggableObject : MonoBehaviour, IPointerDownHandler
{
    private const float DRAG_THRESHOLD = 10f;

    public static bool globalDraggingEnabled = true;

    public bool localDraggingEnabled { get; set; } = true;
    public bool pointerEnabled { get; set; } = true;

    protected bool dragging;

    public readonly UnityEvent onStartDrag = new UnityEvent();
    public readonly UnityEvent onUpdateDrag = new UnityEvent();
    public readonly UnityEvent onStopDrag = new UnityEvent();
    public readonly UnityEvent onTap = new UnityEvent();

    private bool _pressed;
    private Vector3 _pressPosition;
    private Vector3 _dragOffset;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (pointerEnabled)
        {
            _pressed = true;
            _pressPosition = Input.mousePosition;
        }
    }

    public virtual void Update()
    {
        if (dragging)
        {
            FollowPointer();
            onUpdateDrag.Invoke();

            if (!Input.GetMouseButton(0))
            {
                dragging = false;
                _pressed = false;
                onStopDrag.Invoke();
            }
        }
        else if (_pressed)
        {
            if (Input.GetMouseButtonUp(0))
            {
                _pressed = false;
                onTap.Invoke();
            }
            else if (!Input.GetMouseButton(0))
            {
                _pressed = false;
            }
            else if (globalDraggingEnabled && localDraggingEnabled
                     && Vector2.Distance(_pressPosition, Input.mousePosition) >= DRAG_THRESHOLD)
            {
                _dragOffset = transform.position - PointerWorldPosition();
                dragging = true;
                onStartDrag.Invoke();
            }
        }
    }

    private void FollowPointer()
    {
        Vector3 position = PointerWorldPosition() + _dragOffset;
        position.z = transform.position.z;
        transform.position = position;
    }

    private static Vector3 PointerWorldPosition()
    {
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
}

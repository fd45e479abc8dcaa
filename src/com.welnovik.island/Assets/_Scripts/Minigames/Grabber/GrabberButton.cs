/*
 * Image that also acts as a hold button, raising onPointerDown on press and onPointerUp on release
 * for any listeners.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class GrabberButton : Image, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent onPointerDown = new UnityEvent();

    public UnityEvent onPointerUp = new UnityEvent();

    public void OnPointerDown(PointerEventData eventData)
    {
        onPointerDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onPointerUp.Invoke();
    }
}

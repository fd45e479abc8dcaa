/*
 * Clicking this object's 2D collider sends a StartCleaningEvent.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class CleanBubbleView : MonoBehaviour
{
	private void OnMouseDown()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new StartCleaningEvent());
	}
}

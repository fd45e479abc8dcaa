/*
 * Shows a food sprite set through SetFoodImage, and a click on its 2D collider asks for the food
 * inventory through a ChangeInventoryEvent.
 */
using UnityEngine;


[RequireComponent( typeof(BoxCollider2D) )]
public class FeedBubbleView : MonoBehaviour
{
	[SerializeField] private SpriteRenderer _emoshiImage;
	[SerializeField] private SpriteRenderer _foodImage;

	public void SetFoodImage(Sprite sprite)
	{
		_foodImage.sprite = sprite;
	}

	private void OnMouseDown()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new ChangeInventoryEvent(InventoryType.FOOD));
	}
}

/*
 * Turns a bare GameObject into a food item by adding a sprite renderer, then a trigger box
 * collider sized and offset for flick hits. Setup must run only once, because it adds new
 * components.
 */
using UnityEngine;

public class FlickNMixFoodView : MonoBehaviour 
{
    private SpriteRenderer _spriteRenderer;
	private BoxCollider2D _collider;
	
	public void Setup(string spritePath) 
	{
		SetupSprite(spritePath);
		SetupCollider();
	}
	
	private void SetupSprite(string spritePath)
	{
        _spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        _spriteRenderer.sprite = ItemLoader.GetSprite(spritePath);
        // The renderer must exist before SetupCollider, which reads its gameObject.
        _spriteRenderer.sortingOrder = 7;
    } 

    private void SetupCollider()
    {
        BoxCollider2D collider = _spriteRenderer.gameObject.AddComponent<BoxCollider2D>();
        collider.isTrigger = true;
        collider.size = Vector2.one * 0.8f;
        collider.offset = new Vector2(0.15f, 0);
    }
}

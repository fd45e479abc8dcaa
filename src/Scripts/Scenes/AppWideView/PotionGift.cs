/*
 * Displays one potion in the gift reveal: it takes its sprite from the item model, plays the award
 * animation on request and can destroy itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PotionGift : MonoBehaviour
{
    [SerializeField] SpriteRenderer _spriteRenderer;
    [SerializeField] Animator _animator;
    public void InitPotionSprite(ItemModel itemModel)
    {
       _spriteRenderer.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());  
    }

    public void TriggerAnimReward()
    {
        _animator.SetTrigger("awardGift");
    }

    public void Dispose()
    {
        Destroy(gameObject);
    }
}

/*
 * Drives the chest in the selling minigame. It swaps which lid object is active and shows an item
 * sprite through the "fall" animator trigger. Sound effects are requested through the shared event
 * manager instead of being played here.
 */
using UnityEngine;
using UnityEngine.UI;

public class DodgyDealzChestView : MonoBehaviour
{
    [SerializeField]
    private GameObject _lidOpen;

    [SerializeField]
    private GameObject _lidClose;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Image _chestItemImg;

    [SerializeField]
    private AudioClip _chestClosed;

    [SerializeField]
    private AudioClip _itemDropped;

    public void Close()
    {
        _lidOpen.SetActive(false);
        _lidClose.SetActive(true);
        // Clearing the sprite means an item from a previous sale is not left visible once the lid
        // is shut.
        _chestItemImg.sprite = null;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _chestClosed));
    }
    
    public void Open()
    {
        _lidOpen.SetActive(true);
        _lidClose.SetActive(false);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _chestClosed));
    }

    public void PlayItemFallAnimation(Sprite itemSprite)
    {
        _chestItemImg.sprite = itemSprite;
        // The sprite is assigned before the trigger fires, so the animation runs with the new item
        // already in the image.
        _animator.SetTrigger("fall");
    }
    
    public void PlayItemDropSfx()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemDropped));
    }
}

/*
 * Marks one tree slot that can hold a single decoration. A placed decoration makes the collider
 * solid so launched balls bounce off it and play a hit sound and animation. Tapping the decoration
 * drops it, returns its item to the inventory and raises ItemClearedEvent so the mini-game deletes
 * the saved entry.
 */
using UnityEngine;
using DG.Tweening;

public class TwistmasTreeTarget : MonoBehaviour
{
    [SerializeField]
    private BaubleOnTree _baubleOnTree;
    [SerializeField]
    private Collider2D _collider;
    [SerializeField]
    private TwistmasTreeGameSoundController _twistmasTreeGameSoundController;

    //cache variables
    private Sprite _targetSprite;
    private ItemModel _itemModel;
    private bool _hasDecoration;

    void Awake()
    {
        _baubleOnTree.Setup(OnBaubleOnTreeTapped);
    }

    public void Setup(ItemModel itemModel, bool animate = true)
    {
        Debug.Log("[TwistmasTreeMiniGame] Setup");
        _itemModel = itemModel;

        SetDecorationSprite(ItemLoader.GetSprite(string.Format("Treehouse/furniture/{0}", _itemModel.sprite)));

        if (animate)
        {
            //launch floating animation on decoration when bauble is added to tree.
            _baubleOnTree.OnHookedRotationAnim();
        }
    }

    /// <summary>
    /// Unity only raises collision callbacks for non-trigger colliders, so this fires only after
    /// SetDecorationSprite has made the collider solid.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {
        if(_hasDecoration)
        {
            _twistmasTreeGameSoundController.playHitBaubleSound();
            _baubleOnTree.OnHitAnim();
        }
    }

    // PUBLIC METHODS
    //============================
    public void SetDecorationSprite(Sprite sprite)
    {
        _baubleOnTree.SetDecorationSprite(sprite);
        _hasDecoration = true;
        _collider.isTrigger = false;
    }

    //PRIVATE METHODS
    //============================
    private void OnBaubleOnTreeTapped()
    {
        // The flag stops a second tap from returning the same item twice.
        if (_hasDecoration)
        {
            _hasDecoration = false;
            _baubleOnTree.OnFallAnim();
            RemoveDecorationFromTarget();
        }
    }

    private void RemoveDecorationFromTarget()
    {
        // A new temporary GameObject carries the item model in the
        // ReturnFurnitureToInventoryEvent.
        var roomItem = new GameObject().AddComponent<TreehouseRoomItem>();
        roomItem.Setup(_itemModel, false);
        Singleton<EventManager>.Instance.TriggerEvent(new ReturnFurnitureToInventoryEvent(roomItem));
        _hasDecoration = false;
        // Switching back to a trigger stops balls from bouncing off the empty slot.
        _collider.isTrigger = true;
        Singleton<EventManager>.Instance.TriggerEvent(new ItemClearedEvent(this));
    }
}

/*
 * Visual for one ingredient as it travels into the cauldron. It is filled either from an
 * automatically chosen food, which only shows a sprite, or by taking over an inventory icon
 * object. Either way it keeps the food ID for GetFoodID. Two DOTween chains then move it: the
 * capture chain goes to the staff and then the cauldron, and the drop chain centres it, drops it
 * and destroys the view.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PotionIngredientView : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private GameObject _foodHolder;
    [SerializeField] private Image _autoPickedFood;

    private GameObject _foodObject;
    private int _foodID;

    public void Awake()
    {
        _animator.SetBool("magicOn", false);
    }

    public void InitFromAutoFood(ItemModel food)
    {
        // On this path _foodObject stays unset, so AttachSelectedFood is never reached from here.
        _autoPickedFood.sprite = ItemLoader.GetSprite(food.GetSpriteFilePath());
        _autoPickedFood.gameObject.SetActive(true);
        _foodID = food.itemID;
    }

    public void InitFromInventory(GameObject foodObject, int foodID)
    {
        _animator.SetBool("magicOn", false);
        _foodObject = foodObject;
        _foodID = foodID;

        AttachSelectedFood();
    }

    public int GetFoodID()
    {
        return _foodID;
    }

    private void AttachSelectedFood()
    {
        _autoPickedFood.gameObject.SetActive(false);

        // The view first jumps to where the icon is, and the icon is then centred in the holder,
        // so the food appears to stay where the player left it.
        gameObject.transform.position = _foodObject.transform.position;
        _foodObject.transform.SetParent(_foodHolder.transform);
        _foodObject.transform.localPosition = Vector3.zero;
        gameObject.transform.SetZ(0); // So its on top of bigbadbill

        // Only the inventory icon component is removed; the food object stays as a child of the
        // holder and is destroyed along with this view.
        Destroy(_foodObject.GetComponent<InventoryItemIconView>());
    }

    public void IngredientCapturedAnimation(Vector3 staffPosition, Vector3 cauldronPosition, Action onAnimFinishCallback)
    {
        _animator.SetBool("magicOn", true);
        // The callback fires once, after both legs finish: 2 s to the staff with InOutExpo, then
        // 1.5 s to the cauldron, about 3.5 s in total.
        transform.DOMove(staffPosition, 2f).SetEase(Ease.InOutExpo).OnComplete(() =>
        {
            transform.DOMove(cauldronPosition, 1.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                onAnimFinishCallback();
            });
        });
    }

    public void IngredientCauldronDropAnimation(float middlePositionX, Action onAnimFinishCallback)
    {
        transform.DOLocalMoveX(middlePositionX, 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            _animator.SetBool("magicOn", false);
            // Each ingredient gets its own random delay of 0 to 0.25 s before falling to local y
            // -15, so drops are staggered.
            transform.DOLocalMoveY(-15f, 0.5f).SetEase(Ease.InExpo).SetDelay(UnityEngine.Random.Range(0f, 0.25f)).OnComplete(() =>
            {
                // The callback runs before this view destroys itself.
                onAnimFinishCallback();
                Destroy(this.gameObject);
            });
        });
    }
}

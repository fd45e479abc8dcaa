/*
 * Gives the player one of every potion in the item library and plays the matching reveal.
 * AwardAllPotions spawns a PotionGift per potion, adds each potion to the inventory and saves it,
 * opens the gift, and starts a coroutine. The coroutine animates the potions one by one, hides the
 * gift and finally calls the stored completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class OldMembersPotionsGiftController : MonoBehaviour
{
    [SerializeField] private Animator _giftAnimator;
    [SerializeField] PotionGift _potionGiftPrefab;
    [SerializeField] GameObject _potionsSpawnContainer;

    Action _onComplete;
    public void AwardAllPotions(GameModel gameModel, Action onComplete)
    {
        Debug.Log("[OldMembersPotionsGiftController] AwardAllPotions");

        _onComplete = onComplete;

        var potionsList = new List<PotionGift>();
        var inventoryModel = gameModel.InventoryModel;
        var allPotionsList = gameModel.ItemLibrary.items[ItemType.POTION];

        for (int i = 0; i < allPotionsList.Count; i++)
        {
            var potionGift = Instantiate(_potionGiftPrefab, _potionsSpawnContainer.transform);
            potionGift.InitPotionSprite(allPotionsList[i]);
            potionsList.Add(potionGift);
            // Inventory is updated while spawning, so the items are granted and saved before any
            // animation plays.
            inventoryModel.AddItem(ItemType.POTION, allPotionsList[i].itemID);
        }
        inventoryModel.SaveInventory();
        _giftAnimator.SetTrigger("openGift");
        StartCoroutine(ShowRewarAnimation(potionsList));
    }

    IEnumerator ShowRewarAnimation(List<PotionGift> potionGiftList)
    {
        yield return new WaitForSeconds(0.35f);
        var clip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_miscellaneous", "Hooray");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f));
        // Reveals are staggered 0.15 s apart; with five potions, onComplete fires after 0.35 +
        // 0.75 + 0.5 + 1.2 = 2.8 s.
        for (int i = 0; i < potionGiftList.Count; i++)
        {
            potionGiftList[i].TriggerAnimReward();
            yield return new WaitForSeconds(0.15f);
        }

        // Clearing the list drops only the references; the spawned PotionGift objects stay in the
        // container.
        potionGiftList.Clear();
        yield return new WaitForSeconds(0.5f);
        _giftAnimator.SetTrigger("hideGift");
        yield return new WaitForSeconds(1.2f);
        // If this object is disabled or destroyed before this point, Unity stops the coroutine and
        // the callback never runs.
        _onComplete();
    }
}

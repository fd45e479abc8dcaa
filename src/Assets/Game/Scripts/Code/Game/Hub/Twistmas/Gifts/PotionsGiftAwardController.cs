/*
 * Opens the potion gift: AwardAllPotions spawns one potion visual per potion item in the library
 * and adds each to the inventory, saves once, then triggers the gift's open animation. A coroutine
 * then fires each potion's reward animation in turn, raises a tutorial event and hides the gift.
 */
using UnityEngine;
using System.Collections.Generic;

public class PotionsGiftAwardController : MonoBehaviour
{
	[SerializeField] private Animator _giftAnimator = null;
	[SerializeField] private PotionGift _potionGiftPrefab = null;
	[SerializeField] private GameObject _potionsSpawnContainer = null;

	public void SetGiftAsReady()
	{
		Debug.Log("[PotionsGiftAwardController] SetGiftAsReady");
		_giftAnimator.SetBool("isReady", true);
	}

	public void AwardAllPotions(GameModel gameModel)
	{
		Debug.Log("[PotionsGiftAwardController] AwardAllPotions");

		List<PotionGift> potionGiftList = new List<PotionGift>();
		InventoryModel inventoryModel = gameModel.InventoryModel;
		List<ItemModel> potionsModelList = gameModel.ItemLibrary.items[ItemType.POTION];
		for (int i = 0; i < potionsModelList.Count; i++) {
			PotionGift potionGift = Instantiate(_potionGiftPrefab, _potionsSpawnContainer.transform);
			potionGift.InitPotionSprite(potionsModelList[i]);
			potionGiftList.Add(potionGift);

			inventoryModel.AddItem(ItemType.POTION, potionsModelList[i].itemID);
		}

		// Saved once after the loop rather than after each AddItem.
		inventoryModel.SaveInventory();
		_giftAnimator.SetTrigger("openGift");
		StartCoroutine(ShowRewarAnimation(potionGiftList));
	}

	/// <summary>
	/// Staggered timing: with four potions the rewards fire at 0.35, 0.48, 0.61 and 0.74 s, the
	/// tutorial at 0.87 s and the hide trigger at 1.37 s.
	/// </summary>
	private System.Collections.IEnumerator ShowRewarAnimation(List<PotionGift> potionGiftList)
	{
		yield return new WaitForSeconds(0.35f);

		for (int i = 0; i < potionGiftList.Count; i++) {
			potionGiftList[i].TriggerAnimReward();
			yield return new WaitForSeconds(0.13f);
		}

		potionGiftList.Clear();

		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_home_potion_present", null, null, false, false, 5, true));

		yield return new WaitForSeconds (0.5f);
		_giftAnimator.SetTrigger("hideGift");
	}
}

/// <summary>
/// Reuses the food drag, auto-drop and release handling, but raises a PotionReleasedEvent instead
/// of a FoodReleasedEvent and reports consumption under the POTIONS analytic category.
/// </summary>
public class PotionInventoryItemHandler : FoodInventoryItemHandler
    {
        public PotionInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        protected override void TriggerHandlerEvent(InventoryItemIconView itemView)
        {
            PotionReleasedEvent potionReleasedEvent = new PotionReleasedEvent(itemView.itemModel.itemID, itemView.gameObject, _dragged, OnReleasedCallback);
            Singleton<EventManager>.Instance.TriggerEvent(potionReleasedEvent);
        }

        protected override void TriggerAnalytics(string itemName)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.POTIONS, itemName,  _dragged));
        }
    }

/// <summary>
/// Decoration handler for door items that, after the shared placement, sends a DOORS inventory-use
/// analytic recording whether the item was dragged or tapped.
/// </summary>
public class DoorsInventoryItemHandler : DecorationInventoryItemHandler
    {
        public DoorsInventoryItemHandler(InventoryModel itemInventory)
            : base(itemInventory)
        {
        }

        protected override void PlaceDecoration(InventoryItemIconView itemView)
        {
            base.PlaceDecoration(itemView);

            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.DOORS, itemView.itemModel.name, _dragged));
        }
    }

/// <summary>
/// Decoration handler for floor items that sends a FLOORS inventory-use analytic, with the
/// drag-or-tap flag, after the shared placement.
/// </summary>
public class FloorsInventoryItemHandler : DecorationInventoryItemHandler
    {
        public FloorsInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        protected override void PlaceDecoration(InventoryItemIconView itemView)
        {
            base.PlaceDecoration(itemView);

            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.FLOORS, itemView.itemModel.name, _dragged));
        }
    }

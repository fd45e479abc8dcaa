/// <summary>
/// Decoration handler for window items that sends a WINDOWS inventory-use analytic, with the
/// drag-or-tap flag, after the shared placement.
/// </summary>
public class WindowsInventoryItemHandler : DecorationInventoryItemHandler
    {
        public WindowsInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        protected override void PlaceDecoration(InventoryItemIconView itemView)
        {
            base.PlaceDecoration(itemView);

            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.WINDOWS, itemView.itemModel.name, _dragged));
        }
    }

/// <summary>
/// Decoration handler for wallpaper items that sends a WALLPAPERS inventory-use analytic, with the
/// drag-or-tap flag, after the shared placement.
/// </summary>
public class WallpapersInventoryItemHandler : DecorationInventoryItemHandler
    {
        public WallpapersInventoryItemHandler(InventoryModel itemInventory) : base(itemInventory)
        {
        }

        protected override void PlaceDecoration(InventoryItemIconView itemView)
        {
            base.PlaceDecoration(itemView);

            Singleton<EventManager>.Instance.TriggerEvent(new InventoryItemUsedAnalyticEvent(InventoryType.WALLPAPERS, itemView.itemModel.name, _dragged));
        }
    }

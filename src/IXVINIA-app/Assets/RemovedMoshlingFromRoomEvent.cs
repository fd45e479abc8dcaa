/// <summary>
/// Carries the item of a moshling removed from the room; its name is the runtime type name.
/// </summary>
public class RemovedMoshlingFromRoomEvent : IEvent {
    public readonly ItemModel itemModel;
    
    public RemovedMoshlingFromRoomEvent(ItemModel itemModel) {
        this.itemModel = itemModel;
    }

    public string GetName() {
        return GetType().ToString();
    }
}

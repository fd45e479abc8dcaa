/// <summary>
/// Carries a room item being returned to the inventory; its name is the runtime type name.
/// </summary>
public class ReturnFurnitureToInventoryEvent : IEvent {
    public readonly TreehouseRoomItem roomItem;
    
    public ReturnFurnitureToInventoryEvent(TreehouseRoomItem roomItem) {
        this.roomItem = roomItem;
    }

    public string GetName() {
        return GetType().ToString();
    }
}

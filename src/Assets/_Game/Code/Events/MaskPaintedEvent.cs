/// <summary>
/// Data-free event whose name is its runtime type name, MaskPaintedEvent.
/// </summary>
class MaskPaintedEvent : IEvent
{
    public string GetName()
    {
        return this.GetType().ToString();
    }
}

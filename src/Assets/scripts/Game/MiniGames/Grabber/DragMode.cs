/// <summary>
/// What the grabber's claw follows while the player holds a finger down: nothing, the slider button on the bar
/// (the claw follows the bar position), or the finger itself on the play field (the slider follows the claw).
/// </summary>
public enum DragMode
{
    NONE,
    BUTTON,
    POINTER
}

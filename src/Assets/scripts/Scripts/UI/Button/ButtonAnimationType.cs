/*
 * Names the animation styles a button can use; the members take the values 0 to 3 in declaration
 * order.
 */
namespace UnityEngine.UI
{
    public enum ButtonAnimationType
    {
        EXPAND,
        SHRINK,
        NONE,
        PUNCH
    }
}

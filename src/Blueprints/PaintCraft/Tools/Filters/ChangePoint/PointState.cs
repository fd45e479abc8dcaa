/*
 * The flag values 1, 2 and 4 let one value mark a point as first, middle, last, or several of
 * these.
 */
namespace PaintCraft.Tools.Filters.ChangePoint
{
    [System.Flags]
    public enum PointState
    {
        FirstPoint = 1,
        MiddlePoints = 2,
        LastPoint = 4,
    }
}

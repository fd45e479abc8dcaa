/*
 * Bit flags for a point's progress. NotCopiedToCanvas is 14, the union of PositionSet, Temporary
 * and ReadyToApply.
 */
using UnityEngine;

namespace PaintCraft.Tools
{
    [System.Flags]
    public enum PointStatus
    {
        NotSet = 0,
        PositionSet = 2,
        Temporary = 4,
        ReadyToApply = 8,
        CopiedToCanvas = 16,
        NotCopiedToCanvas = PositionSet | Temporary | ReadyToApply
    }
}

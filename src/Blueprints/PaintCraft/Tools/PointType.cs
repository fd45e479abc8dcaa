/*
 * The flags 1 and 2 tell a base point from an interpolated one.
 */
using UnityEngine;

namespace PaintCraft.Tools
{
    [System.Flags]
    public enum PointType
    {
        BasePoint = 1,
        InterpolatedPoint = 2,
    }
}

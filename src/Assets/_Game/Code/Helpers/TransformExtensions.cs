/*
 * Sets one axis of a transform's world or local position while keeping the other two axes.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void SetX(this Transform transform, float newX)
    {
        // position returns a Vector3 copy, so one axis is changed by building a new vector and
        // assigning it back.
        Vector3 newPos = new Vector3(newX, transform.position.y, transform.position.z);
        transform.position = newPos;
    }

    public static void SetY(this Transform transform, float newY)
    {
        Vector3 newPos = new Vector3(transform.position.x, newY, transform.position.z);
        transform.position = newPos;
    }

    public static void SetZ(this Transform transform, float newZ)
    {
        Vector3 newPos = new Vector3(transform.position.x, transform.position.y, newZ);
        transform.position = newPos;
    }

    public static void SetLocalX(this Transform transform, float newX)
    {
        // Local variants work in the parent's space: under an unscaled, unrotated parent at world
        // x 2, SetLocalX(1) leaves the child at world x 3.
        Vector3 newPos = new Vector3(newX, transform.localPosition.y, transform.localPosition.z);
        transform.localPosition = newPos;
    }

    public static void SetLocalY(this Transform transform, float newY)
    {
        Vector3 newPos = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);
        transform.localPosition = newPos;
    }

    public static void SetLocalZ(this Transform transform, float newZ)
    {
        Vector3 newPos = new Vector3(transform.localPosition.x, transform.localPosition.y, newZ);
        transform.localPosition = newPos;
    }
}

using System;
using DG.Tweening;
using UnityEngine;

public class AppUtils
{
    private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// A press feedback: the target shrinks to the given scale and grows back to its own scale.
    /// </summary>
    public static Sequence CreateShrinkAnim(Transform target, float duration = 0.2f, float from = 0.8f)
    {
        Vector3 startScale = target.localScale;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(target.DOScale(startScale * from, duration * 0.5f));
        sequence.Append(target.DOScale(startScale, duration * 0.5f));
        return sequence;
    }

    /// <summary>
    /// Whether the screen position lands on the target: on one of its 2D colliders seen through the main camera,
    /// or inside its rect when it is a UI element.
    /// </summary>
    public static bool IsPositionOverTarget(Vector3 screenPosition, GameObject target)
    {
        if (target == null || !target.activeInHierarchy)
        {
            return false;
        }

        Collider2D[] colliders = target.GetComponentsInChildren<Collider2D>();
        if (colliders.Length > 0 && Camera.main != null)
        {
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(screenPosition);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].enabled && colliders[i].OverlapPoint(worldPosition))
                {
                    return true;
                }
            }
            return false;
        }

        RectTransform rectTransform = target.transform as RectTransform;
        if (rectTransform != null)
        {
            Canvas canvas = target.GetComponentInParent<Canvas>();
            Camera eventCamera = null;
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                eventCamera = canvas.worldCamera;
            }
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPosition, eventCamera);
        }

        return false;
    }

    /// <summary>
    /// Escapes the text for an url (a mailto subject or body).
    /// </summary>
    public static string EscapeString(string text)
    {
        return Uri.EscapeDataString(text);
    }

    /// <summary>
    /// The UTC time as yyyyMMddHHmmssfff: sorts in time order, unique to the millisecond.
    /// </summary>
    public static string GenerateTimestamp()
    {
        return DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static double GetTimeInSeconds()
    {
        return (DateTime.UtcNow - EPOCH).TotalSeconds;
    }
}

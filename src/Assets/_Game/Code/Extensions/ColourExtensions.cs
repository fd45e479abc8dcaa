/*
 * Replaces only the alpha of an image, sprite or text colour, keeping its red, green and blue.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ColourExtensions
{
    public static void SetAlpha(this Image image, float newAlpha)
    {
        // Color is a struct returned by copy, so the alpha is changed by building a new colour and
        // assigning it back.
        Color newColor = new Color(image.color.r, image.color.g, image.color.b, newAlpha);
        image.color = newColor;
    }

    public static void SetAlpha(this SpriteRenderer spriteRenderer, float newAlpha)
    {
        Color newColor = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newAlpha);
        spriteRenderer.color = newColor;
    }

    public static void SetAlpha(this Text text, float newAlpha)
    {
        Color newColor = new Color(text.color.r, text.color.g, text.color.b, newAlpha);
        text.color = newColor;
    }
}

using UnityEngine;

public static class Texture2DExtensions
{
    /// <summary>
    /// Returns a new Texture2D made from a rectangle of the source.
    /// </summary>
    /// <param name="pSource">The source to crop</param>
    /// <param name="left">The top left x coordinate of the rectangle of the source to crop</param>
    /// <param name="top">The top left y coordinate of the rectangle of the source to crop</param>
    /// <param name="width">The width of the rectangle of the source to crop</param>
    /// <param name="height">The height of the rectangle of the source to crop</param>
    public static Texture2D CropTexture(this Texture2D pSource, int left, int top, int width, int height)
    {
        // A negative offset shrinks the size by the overflow. Example: left -3 with width 10
        // becomes left 0 with width 7.
        if (left < 0)
        {
            width += left;
            left = 0;
        }

        if (top < 0)
        {
            height += top;
            top = 0;
        }

        // The size is clipped to the source. Example: width 100, left 95, requested width 10 gives
        // width 5.
        if (left + width > pSource.width)
        {
            width = pSource.width - left;
        }

        if (top + height > pSource.height)
        {
            height = pSource.height - top;
        }

        // Returns null when the rectangle doesn't overlap the source.
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        // Reads mip level 0, which requires a readable texture. GetPixels orders rows from the
        // bottom up, so top counts rows from the bottom edge.
        Color[] aSourceColors = pSource.GetPixels(0);
        Texture2D newTex = new Texture2D(width, height, TextureFormat.RGBA32, false);

        Color[] aColors = new Color[width*height];
        int pixelCount = 0;
        for (int y = 0; y < height; y++)
        {
            // Row-major index. Example: source width 100, top 2, left 5, y 0 gives index 205.
            int sourcePixelIndex = ((y + top)*pSource.width) + left;
            for (int x = 0; x < width; x++)
            {
                aColors[pixelCount++] = aSourceColors[sourcePixelIndex++];
            }
        }

        newTex.SetPixels(aColors);
        // Apply uploads the pixels. The new texture is RGBA32 with no mipmaps.
        newTex.Apply();
        return newTex;
    }
}

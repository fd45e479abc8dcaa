/*
 * Reads every pixel, fills a new array of the target size by sampling at pixel centres, then
 * resizes the texture and writes and uploads that array.
 */
using UnityEngine;

/// <summary>
/// Resizes a texture in place, each new pixel blended from the four source pixels around it.
/// </summary>
public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] scaled = new Color[newWidth * newHeight];
        float ratioX = (float)width / newWidth;
        float ratioY = (float)height / newHeight;

        for (int y = 0; y < newHeight; y++)
        {
            // Maps this row's centre into source rows: shrinking 4 rows to 2, row 1 gives 1.5 * 2
            // - 0.5 = 2.5, blending rows 2 and 3 equally; the clamp keeps edge rows in range.
            float v = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, height - 1);
            int y0 = (int)v;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float u = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, width - 1);
                int x0 = (int)u;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], u - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], u - x0);
                scaled[y * newWidth + x] = Color.Lerp(bottom, top, v - y0);
            }
        }

        // Resize leaves the texture's contents undefined, which is why the pixels were copied out
        // first.
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(scaled);
        tex.Apply();
    }
}

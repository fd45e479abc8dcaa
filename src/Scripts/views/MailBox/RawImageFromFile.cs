/*
 * Loads an image file from disk into a RawImage. It clears the current texture and unloads unused
 * assets first, so the previous image can be freed. If the file is missing or cannot be decoded,
 * the texture stays null and IsImageLoaded returns false.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class RawImageFromFile : MonoBehaviour
{
    [SerializeField] private RawImage _rawImage;

    public void LoadImageFileFromDisk(string imagePath)
    {
        _rawImage.texture = null;
        Resources.UnloadUnusedAssets();

        if (File.Exists(imagePath))
        {
            // The 2×2 size is only a start; LoadImage resizes the texture to the decoded image.
            Texture2D tex = new Texture2D(2, 2);

            byte[] fileData = File.ReadAllBytes(imagePath);
            if (tex.LoadImage(fileData))
            {
                _rawImage.texture = tex;
            }
        }
    }

    public bool IsImageLoaded()
    {
        return _rawImage.texture != null;
    }

    public void ClearImage()
    {
        _rawImage.texture = null;
    }
}

using System.IO;
using System.Text;

/// <summary>
/// Text kept in an image file after the image itself (after a JPEG's end marker, or a PNG's IEND chunk), where image
/// readers don't look: an art icon carries its name, moshling and frame this way ("timestamp_code_name_frame").
/// </summary>
public static class ImageMetadata
{
    public static void SaveImageWithData(string path, byte[] imageData, string data)
    {
        byte[] text = Encoding.UTF8.GetBytes(data);
        using (FileStream file = File.Create(path))
        {
            file.Write(imageData, 0, imageData.Length);
            file.Write(text, 0, text.Length);
        }
    }

    /// <summary>The text after the image's own data; empty when there is none.</summary>
    public static string ReadDataAfterImage(byte[] fileData)
    {
        int end = GetImageEnd(fileData);
        if (end < 0 || end >= fileData.Length)
        {
            return "";
        }
        return Encoding.UTF8.GetString(fileData, end, fileData.Length - end);
    }

    private static int GetImageEnd(byte[] data)
    {
        if (data.Length > 8 && data[0] == 137 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
        {
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                int next = pos + 12 + length;
                if (Encoding.ASCII.GetString(data, pos + 4, 4) == "IEND")
                {
                    return next;
                }
                pos = next;
            }
            return -1;
        }

        if (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8)
        {
            for (int i = data.Length - 2; i >= 2; i--)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD9)
                {
                    return i + 2;
                }
            }
        }
        return -1;
    }
}

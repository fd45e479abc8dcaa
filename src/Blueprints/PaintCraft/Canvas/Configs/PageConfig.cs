using System.IO;
using UnityEngine;

namespace PaintCraft.Canvas.Configs
{
    /// <summary>
    /// A page the canvas paints: its picture and the picture's icon (IconSize) are saved under the app's data folder in
    /// SaveFolder/img/ and SaveFolder/icons/, named after UniqueId.
    /// </summary>
    [CreateAssetMenu(fileName = "PageConfig", menuName = "PaintCraft/PageConfig")]
    public class PageConfig : ScriptableObject
    {
        public string UniqueId = "page";
        public string SaveFolder = "PaintCraft";
        public Vector2 IconSize = new Vector2(300f, 225f);

        public string GetImageSavePath()
        {
            return Path.Combine(Application.persistentDataPath, SaveFolder, "img", UniqueId + ".jpg");
        }

        public string GetIconSavePath()
        {
            return Path.Combine(Application.persistentDataPath, SaveFolder, "icons", UniqueId + ".jpg");
        }
    }
}

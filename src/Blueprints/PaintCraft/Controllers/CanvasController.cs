/*
 * Holds the drawing texture and turns pointer input into line steps that can be undone. GetTexture
 * creates the texture on first use, so the UndoManager.Reinit call in Awake already fixes the
 * canvas size. SetActivePageConfig may replace the texture with one sized to the loaded picture,
 * and then reinitialises the undo history to that size. A line runs BeginLine, any number of
 * ContinueLine calls, then EndLine. A LineCommand over the texture runs BeforeCommand, and its
 * Before is handed to the LineLayer that paints the points. SaveChangesToDisk encodes the texture
 * and a scaled copy of it as JPG files.
 */
using PaintCraft.Canvas;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using PaintCraft.Canvas.Commands;
using PaintCraft.Canvas.Configs;
using PaintCraft.Tools.Layers;

namespace PaintCraft.Controllers
{
    public enum CanvasSizeType
    {
        ScreenSize,
        FixedSize,
        OutlineImageSize,
    }

    /// <summary>
    /// The canvas: a texture that lines are painted into (BeginLine, ContinueLine, EndLine; each line a step of the
    /// UndoManager), cleared to BackgroundColor, or opened from its page's saved picture (SetActivePageConfig);
    /// SaveChangesToDisk writes the picture and its icon where the page keeps them. The canvas lies centred on this
    /// object, one world unit a pixel. Its size: the screen's, FixedSize, or (OutlineImageSize) that of the page picture
    /// opened (the screen's until one is).
    /// </summary>
    public class CanvasController : MonoBehaviour
    {
        /// <summary>
        /// Quality for EncodeToJPG, on Unity's scale of 1 to 100, used for both the picture and its
        /// icon.
        /// </summary>
        const int JPG_QUALITY = 95;

        public CanvasSizeType CanvasSize = CanvasSizeType.ScreenSize;
        public Vector2 FixedSize = new Vector2(1024f, 768f);
        public Color BackgroundColor = Color.white;
        public PageConfig PageConfig;
        /// <summary>
        /// Read only once, in Awake, when the UndoManager is built, so a change made later does not
        /// reach that manager.
        /// </summary>
        [Tooltip("Pixels of canvas the undo steps may keep")]
        public int UndoMemoryPixels = 16 * 1024 * 1024;

        /// <summary>
        /// Created by GetTexture when first needed; SetActivePageConfig may destroy and replace it.
        /// </summary>
        Texture2D _texture;
        /// <summary>
        /// BeginLine sets both of these fields and EndLine clears them. While _lineLayer is null,
        /// ContinueLine does nothing.
        /// </summary>
        LineCommand _lineCommand;
        LineLayer _lineLayer;

        public UndoManager UndoManager { get; private set; }

        /// <summary>
        /// Reading this property goes through GetTexture, so it creates the texture if none exists
        /// yet.
        /// </summary>
        public Vector2 RenderTextureSize
        {
            get
            {
                Texture2D texture = GetTexture();
                return new Vector2(texture.width, texture.height);
            }
        }

        void Awake()
        {
            UndoManager = new UndoManager(UndoMemoryPixels);
            UndoManager.Reinit(RenderTextureSize);
        }

        /// <summary>
        /// ScreenSize and OutlineImageSize both start at the screen size, so a 1920x1080 screen
        /// gives a 1920x1080 canvas filled with BackgroundColor. FixedSize values are cast to int,
        /// which drops any fraction.
        /// </summary>
        Texture2D GetTexture()
        {
            if (_texture == null)
            {
                Vector2 size = CanvasSize == CanvasSizeType.FixedSize ? FixedSize : new Vector2(Screen.width, Screen.height);
                _texture = new Texture2D((int)size.x, (int)size.y);
                Fill(BackgroundColor);
            }
            return _texture;
        }

        /// <summary>
        /// Sets every pixel in one SetPixels call, and Apply uploads the result. The method expects
        /// _texture to exist, so callers go through GetTexture first.
        /// </summary>
        void Fill(Color color)
        {
            Color[] pixels = new Color[_texture.width * _texture.height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
            _texture.SetPixels(pixels);
            _texture.Apply();
        }

        public void ClearCanvas()
        {
            GetTexture();
            // Dropping the layer ends any line in progress without recording it, and later
            // ContinueLine calls are ignored.
            _lineLayer = null;
            Fill(BackgroundColor);
        }

        /// <summary>Opens a page: the canvas shows its saved picture (or is cleared when it has none), with no steps to undo.</summary>
        public void SetActivePageConfig(PageConfig pageConfig)
        {
            PageConfig = pageConfig;
            // LoadImage replaces the 2x2 placeholder with the decoded file's size and pixels. A
            // missing or undecodable file leaves picture null.
            Texture2D picture = new Texture2D(2, 2);
            string path = pageConfig.GetImageSavePath();
            if (!File.Exists(path) || !picture.LoadImage(File.ReadAllBytes(path)))
            {
                Destroy(picture);
                picture = null;
            }

            // Only OutlineImageSize takes the picture's size, and the old texture is destroyed
            // before it is replaced.
            if (picture != null && CanvasSize == CanvasSizeType.OutlineImageSize)
            {
                if (_texture != null)
                {
                    Destroy(_texture);
                }
                _texture = new Texture2D(picture.width, picture.height);
            }
            ClearCanvas();
            if (picture != null)
            {
                if (picture.width != _texture.width || picture.height != _texture.height)
                {
                    // In the other size modes the picture is scaled to the canvas, because
                    // SetPixels needs a matching pixel count. For example, an 800x600 save is
                    // scaled into a 1024x768 FixedSize canvas.
                    TextureScale.Bilinear(picture, _texture.width, _texture.height);
                }
                _texture.SetPixels(picture.GetPixels());
                _texture.Apply();
                Destroy(picture);
            }

            // This guard is needed because the method can run before Awake has built the
            // UndoManager.
            if (UndoManager != null)
            {
                UndoManager.Reinit(RenderTextureSize);
            }
        }

        /// <summary>The canvas pixel under a world point.</summary>
        public Vector2 WorldToCanvasPoint(Vector3 worldPoint)
        {
            Vector2 size = RenderTextureSize;
            Vector3 local = worldPoint - transform.position;
            // The canvas is centred on the transform. With a 1024x768 canvas at the origin, world
            // point (0,0) maps to pixel (512,384), and (-512,-384) maps to (0,0). The transform's
            // rotation and scale are ignored.
            return new Vector2(local.x + size.x / 2f, local.y + size.y / 2f);
        }

        public void BeginLine(LineConfig lineConfig, Vector2 canvasPoint)
        {
            // A new command is made for each line, and one left unfinished is replaced without
            // being recorded.
            _lineCommand = new LineCommand(GetTexture());
            _lineCommand.BeforeCommand();
            _lineLayer = new LineLayer(_texture, _lineCommand.Before, lineConfig);
            _lineLayer.AddPoint(canvasPoint);
        }

        public void ContinueLine(Vector2 canvasPoint)
        {
            if (_lineLayer != null)
            {
                _lineLayer.AddPoint(canvasPoint);
            }
        }

        public void EndLine()
        {
            // A line that painted nothing leaves no undo step.
            if (_lineLayer != null && _lineLayer.HasPainted)
            {
                _lineCommand.AfterCommand();
                UndoManager.AddCommand(_lineCommand);
            }
            _lineLayer = null;
            _lineCommand = null;
        }

        public void Undo()
        {
            UndoManager.Undo();
        }

        public void Redo()
        {
            UndoManager.Redo();
        }

        public void SaveChangesToDisk()
        {
            Texture2D texture = GetTexture();
            WriteFile(PageConfig.GetImageSavePath(), texture.EncodeToJPG(JPG_QUALITY));

            // Scaling a copy to PageConfig.IconSize, with each value cast to int, leaves the
            // canvas itself at full size.
            Texture2D icon = new Texture2D(texture.width, texture.height);
            icon.SetPixels(texture.GetPixels());
            TextureScale.Bilinear(icon, (int)PageConfig.IconSize.x, (int)PageConfig.IconSize.y);
            WriteFile(PageConfig.GetIconSavePath(), icon.EncodeToJPG(JPG_QUALITY));
            Destroy(icon);
        }

        static void WriteFile(string path, byte[] data)
        {
            // The folder is created first, so the first save into a new page directory does not
            // fail.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }
    }
}
